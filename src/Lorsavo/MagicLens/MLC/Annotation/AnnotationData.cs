/*
 * Holds one annotation: the plain and annotated screenshots with the drawn lines and text boxes,
 * as settable properties.
 */
namespace Lorsavo.MagicLens.MLC.Annotation
{
    using System.Collections.Generic;

    using UnityEngine;

    public class AnnotationData
    {
        public Texture2D OriginalScreenshot { get; set; }

        public Texture2D AnnotatedScreenshot { get; set; }

        public List<AnnotationLine> Lines { get; set; }

        public List<TextBoxManager.TextBoxData> TextBoxes { get; set; }
    }
}
