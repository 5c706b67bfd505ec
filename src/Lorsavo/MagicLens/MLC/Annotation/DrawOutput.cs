/*
 * Base drawing sink whose members all do nothing. The two query methods return null, so callers
 * must handle null from any subclass that does not override them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Annotation
{
    public class DrawOutput : MonoBehaviour
    {
        public virtual void AddLine () {}

        public virtual void AddLine(IList<Vector2> points) {}

        public virtual void AddPointToCurrentLine (Vector2 p) {}

        public virtual void Clear () {}

        public virtual List<int> GetLinesAtPosition (Vector2 pos) {return null;}

        public virtual List<int> GetLinesInArea(Rect rect)  {return null;}

        public virtual void SetColor(Color colorCurrent) {}

        public virtual void RemoveLine(int lineID){}
    }
}
