using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.MLC.Annotation;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Session
{
    /// <summary>
    /// The data file of a session annotation: the ids of its two screenshots and its lines and text boxes.
    /// The screenshots themselves are image files beside it.
    /// </summary>
    [Serializable]
    public class SessionAnnotationData
    {
        [SerializeField] private string id;
        [SerializeField] private string screenshotId;
        [SerializeField] private string annotatedScreenId;
        [SerializeField] private List<Line> lines = new List<Line>();
        [SerializeField] private List<TextBoxManager.TextBoxData> textBoxes = new List<TextBoxManager.TextBoxData>();

        public SessionAnnotationData(string id)
        {
            this.id = id;
        }

        public string ScreenshotId
        {
            get { return screenshotId; }
            set { screenshotId = value; }
        }

        public string AnnotatedScreenId
        {
            get { return annotatedScreenId; }
            set { annotatedScreenId = value; }
        }

        /// <summary>
        /// The lines and text boxes; the screenshots are not part of it (null when read).
        /// </summary>
        public AnnotationData AnnotationData
        {
            get
            {
                AnnotationData data = new AnnotationData();
                data.Lines = lines.ConvertAll(line => new AnnotationLine(new List<Vector2>(line.points), line.color));
                data.TextBoxes = new List<TextBoxManager.TextBoxData>(textBoxes);
                return data;
            }
            set
            {
                lines = value.Lines == null ? new List<Line>() : value.Lines.ConvertAll(line => new Line { points = new List<Vector2>(line.points), color = line.color });
                textBoxes = value.TextBoxes == null ? new List<TextBoxManager.TextBoxData>() : new List<TextBoxManager.TextBoxData>(value.TextBoxes);
            }
        }

        [Serializable]
        private class Line
        {
            public List<Vector2> points;
            public Color color;
        }
    }
}
