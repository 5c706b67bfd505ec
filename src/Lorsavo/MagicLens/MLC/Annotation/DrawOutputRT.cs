/*
 * Draws the current line into a RenderTexture. Input points go through a DoubleExponentialV3
 * smoother, and only its predicted values are kept. After each kept point the whole line is
 * Catmull-Rom interpolated and stamped again as brush textures. Clear only renders camDelete.
 */
using System.Collections.Generic;
using UnityEngine;
using Lorsavo.MagicLens.Experience;

namespace Lorsavo.MagicLens.MLC.Annotation
{
    public class DrawOutputRT : DrawOutput
    {
        DoubleExponentialV3 de;

        readonly List<Vector2> current = new List<Vector2>();

        [Range(0.3f, 1)]
        public float alpha = 0.5f;

        [Range(0, 20)]
        public int catmullPoints = 10;

        public RenderTexture rt;

        public Texture textureBrush;
        public Material matBrush;

        public Camera camDelete;
        public float brushSize = 10;

        void DrawPoints(IList<Vector2> points)
        {
            // The active render target and the GL matrix are saved here and restored at the end,
            // so later rendering is not redirected into rt.
            RenderTexture previous = RenderTexture.active;
            Graphics.SetRenderTarget(rt);
            GL.PushMatrix();
            // Sets a pixel space with its origin at the top left, so y grows downward; this is why
            // y is flipped below.
            GL.LoadPixelMatrix(0, Screen.width, Screen.height, 0);

            foreach (var p in points)
            {
                // Points are expected as screen fractions. Each stamp is brushSize square and
                // centered: with brushSize 10, (0.5, 0.5) at 1080 pixels of height lands at y 535.
                Graphics.DrawTexture(
                    new Rect(p.x*Screen.height*Camera.main.aspect - brushSize/2,
                        (1.0f - p.y)*Screen.height - brushSize/2,
                        brushSize, brushSize),
                    textureBrush, matBrush);
            }

            GL.PopMatrix();
            RenderTexture.active = previous;
        }

        void UpdateCurrent()
        {
            List<Vector2> interp = Interpolation.InterpolateCatmullRom(current, catmullPoints);
            DrawPoints(interp.ToArray());
        }

        void Start()
        {
            de = new DoubleExponentialV3(alpha);
            Clear();
        }

        public override void AddLine()
        {
            current.Clear();
            // A fresh smoother keeps the new line from being predicted from the last values of the
            // previous line.
            de = new DoubleExponentialV3(alpha);
        }

        public override void AddLine(IList<Vector2> points)
        {
        }

        public override void AddPointToCurrentLine(Vector2 p)
        {
            if (de == null)
                de = new DoubleExponentialV3(alpha);
            de.AddValue(p);
            // Until the smoother has a prediction, incoming points are absorbed and nothing is
            // drawn.
            if (de.HasPrediction())
            {
                current.Add(de.GetPredictedValue());
                UpdateCurrent();
            }
        }

        public override void Clear()
        {
            camDelete.Render();
        }
    }
}
