namespace Lorsavo.MagicLens.MLC.Annotation
{
    using System.Collections.Generic;

    using UnityEngine;

    /// <summary>
    /// The annotation line.
    /// </summary>
    public class AnnotationLine
    {
        /// <summary>
        /// The points.
        /// </summary>
        public List<Vector2> points;

        /// <summary>
        /// The color.
        /// </summary>
        public Color color;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnnotationLine"/> class.
        /// </summary>
        public AnnotationLine()
        {
            // A new line starts empty and black; AnnotationManager sets the color right after.
            this.points = new List<Vector2>();
            this.color = Color.black;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnnotationLine"/> class.
        /// </summary>
        /// <param name="points">
        /// The points.
        /// </param>
        /// <param name="color">
        /// The color.
        /// </param>
        public AnnotationLine(List<Vector2> points, Color color)
        {
            // The list is stored by reference, and the points are in screen pixels, not
            // normalized.
            this.points = points;
            this.color = color;
        }
    }
}
