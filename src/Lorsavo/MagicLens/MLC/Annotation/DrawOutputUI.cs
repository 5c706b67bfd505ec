/*
 * Shows drawn lines as UILineRenderer objects. Each line is cloned from LRTemplate and has its own
 * point list and smoother. Incoming points are smoothed and added to the newest line, and the line
 * is drawn from a chordal Catmull-Rom interpolation of its points. A sharp turn starts a new line.
 * Lines are addressed by their index in listLines for hit tests and removal.
 */
using System.Collections.Generic;
using UnityEngine;
using Lorsavo.MagicLens.Experience.UI;
using Lorsavo.MagicLens.Experience;

namespace Lorsavo.MagicLens.MLC.Annotation
{
    /// <summary>
    /// This class handles the visualization of drawn lines as UI line renderers.
    /// </summary>
    public class DrawOutputUI : DrawOutput
    {
        public GameObject LRTemplate;
        /// <summary>
        /// Read only when a line is created, so SetColor affects later lines only.
        /// </summary>
        public Color colorCurrent;

        readonly List<Line> listLines = new List<Line>();

        [Range(0.3f, 1)]
        public float alpha = 0.5f;

        [Range(0, 5)]
        public int catmullPoints = 2;

        /// <summary>
        /// A turn sharper than this angle, in degrees, between the last segment and the new one
        /// splits the stroke into a new line.
        /// </summary>
        [Range(10, 170)]
        public float newLineOnDregrees = 90;

        public override void AddLine()
        {
            var go = Instantiate(LRTemplate);
            // Passing false keeps the template's local layout under this transform.
            go.transform.SetParent(transform, false);
            go.layer = gameObject.layer;
            var l = go.GetComponent<UILineRenderer>();
            l.color = colorCurrent;

            var line = new Line(alpha, l.GetComponent<UILineRenderer>());
            listLines.Add(line);
        }

        public override void AddLine(IList<Vector2> points)
        {
            AddLine();
            var last = listLines[listLines.Count - 1];
            // The whole batch is smoothed at once here, not through the line's own smoother.
            last.points.AddRange(Smoothing.SmoothDoubleExponential(points, alpha));
            var inter = Interpolation.InterpolateCatmullParameterized(last.points, catmullPoints,
                Interpolation.CatmullRomType.chordal);
            last.lr.Points = inter;
        }

        public override void AddPointToCurrentLine(Vector2 p)
        {
            // With no line yet, the point is dropped.
            if (listLines.Count > 0)
            {
                var current = listLines[listLines.Count - 1];
                current.de.AddValue(p);
                var np = p;
                if (current.de.HasPrediction())
                {
                    // Without a prediction yet, the raw point is used.
                    np = current.de.GetPredictedValue();
                }

                if (current.points.Count > 1)
                {
                    var vec = (current.points[current.points.Count - 1] - current.points[current.points.Count - 2]);
                    var vecNew = (np - current.points[current.points.Count - 1]);
                    var angle = Vector2.Angle(vecNew, vec);
                    // Example: with a last segment (1, 0) and a new one (-1, 0.1), the angle is
                    // about 174°, which is above 90, so the stroke is split.
                    if (angle > newLineOnDregrees)
                    {
                        // The new line starts at the previous end point so the stroke stays
                        // joined. Both calls below run while the new line has fewer than two
                        // points, so the angle test cannot split again. Each point also passes
                        // through the new line's own smoother.
                        var lastValue = current.points[current.points.Count - 1];
                        AddLine();
                        AddPointToCurrentLine(lastValue);
                        AddPointToCurrentLine(np);
                        return;
                    }
                }

                current.points.Add(np);

                // The whole line is interpolated again on every point.
                var interp = Interpolation.InterpolateCatmullParameterized(current.points, catmullPoints,
                    Interpolation.CatmullRomType.chordal);
                current.lr.Points = interp;
                current.lr.SetVerticesDirty();
            }
        }

        public override void SetColor(Color colorCurrent)
        {
            this.colorCurrent = colorCurrent;
        }

        public override List<int> GetLinesAtPosition(Vector2 pos)
        {
            var list = new List<int>();

            for (int i = 0; i < listLines.Count; i++)
            {
                var l = listLines[i];
                // Returned values are list indices in creation order.
                if (l.lr.ContainsPosition(pos))
                {
                    list.Add(i);
                }
            }

            return list;
        }

        public override List<int> GetLinesInArea(Rect rect)
        {
            var list = new List<int>();

            for (int i = 0; i < listLines.Count; i++)
            {
                var l = listLines[i];
                if (l.lr.OverlapsRect(rect))
                {
                    list.Add(i);
                }
            }

            return list;
        }

        public void DeleteLineAtPosition(Vector2 pos)
        {
            var lines = GetLinesAtPosition(pos);
            if (lines.Count > 0)
            {
                // Only the first, and so the oldest, match is removed.
                RemoveLine(lines[0]);
            }
        }

        public override void RemoveLine(int lineID)
        {
            listLines[lineID].DestroyLine();
            // Removing an entry shifts the indices of all later lines, so indices obtained before
            // a removal may refer to other lines. An index out of range throws.
            listLines.RemoveAt(lineID);
        }

        public override void Clear()
        {
            while (listLines.Count > 0)
            {
                var line = listLines[0];
                line.DestroyLine();
                listLines.RemoveAt(0);
            }
        }

        class Line
        {
            public readonly UILineRenderer lr;
            public readonly List<Vector2> points;
            public readonly DoubleExponentialV3 de;

            public Line(float alpha, UILineRenderer lr)
            {
                points = new List<Vector2>();
                de = new DoubleExponentialV3(alpha);
                this.lr = lr;
            }

            public void DestroyLine()
            {
                // Unity reports an already destroyed renderer as null, so this check skips lines
                // whose object is gone.
                if (lr != null)
                    Destroy(lr.gameObject);
            }
        }
    }
}
