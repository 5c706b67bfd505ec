namespace Lorsavo.MagicLens.MLC.Annotation
{
    using System;
    using System.Collections.Generic;

    using Lorsavo.MagicLens.Core.InputController;
    using Lorsavo.MagicLens.Core.MLLayerStack;
    using Lorsavo.MagicLens.MLC.Annotation;

    using UnityEngine;

    /// <summary>
    /// The annotation manager managnes the layer, converts raw data to save format and does manage anything else connected to the annotation stuff.
    /// </summary>
    public class AnnotationManager
    {
        /// <summary>
        /// The annotation Mode.
        /// </summary>
        public enum AnnotationMode
        {
            Paint,
            Delete,
            Text
        }

        /// <summary>
        /// The annotation mode.
        /// </summary>
        public AnnotationMode annotationMode;

        /// <summary>
        /// The current color.
        /// </summary>
        public Color colorCurrent;

        /// <summary>
        /// The list of annotation lines.
        /// </summary>
        private List<AnnotationLine> annotationLines = new List<AnnotationLine>();

        /// <summary>
        /// the current line.
        /// </summary>
        private AnnotationLine current;

        /// <summary>
        /// Gets if the input is canceled.
        /// </summary>
        private bool inputCanceled;

        /// <summary>
        /// The annotation layer.
        /// </summary>
        private AnnotationLayer annotationLayer;

        /// <summary>
        /// The layer stack manager.
        /// </summary>
        private LayerStackManager layerStackManager;

        /// <summary>
        /// The full screenshot.
        /// </summary>
        private Texture2D textureScreenshotFull;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnnotationManager"/> class.
        /// </summary>
        /// <param name="layerStackManager">
        /// The layer stack manager.
        /// </param>
        public AnnotationManager(LayerStackManager layerStackManager)
        {
            this.layerStackManager = layerStackManager;
            // This reacts to the fade-out start of any layer on the stack, not only the annotation
            // layer.
            this.layerStackManager.LayerStack.LayerFadeOutStartEvent += this.HandleLayerStack_LayerFadeOutStartEvent;
        }

        /// <summary>
        /// Sets the start values for the mode.
        /// </summary>
        private void SetStartValues()
        {
            // Needs annotationLayer to be set, so it may only run after Show has acquired the
            // layer.
            this.SetColor(Constants.AnnotationColorRed);
            this.SetMode(AnnotationMode.Paint);
        }

        public event EventHandler AnnotationModeClosedEvent;

        private void OnAnnotationModeClosed()
        {
            // Copying to a local keeps the null check valid if a handler unsubscribes before the
            // call.
            EventHandler handler = this.AnnotationModeClosedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler AnnotationStateChangedEvent;

        private void OnAnnotationStateChanged()
        {
            EventHandler handler = this.AnnotationStateChangedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the current annotation data <see cref="AnnotationData"/>.
        /// </summary>
        public AnnotationData CurrentAnnotation
        {
            get
            {
                // Builds a new AnnotationData on every read. The list is a copy, but the lines and
                // textures in it are shared.
                Texture2D originalScreenshot, fullScreenshot;
                List<AnnotationLine> lines;
                List<TextBoxManager.TextBoxData> textboxes;
                this.GetRawData(out lines, out originalScreenshot, out fullScreenshot, out textboxes);
                return new AnnotationData()
                                          {
                                              OriginalScreenshot =
                                                  originalScreenshot,
                                              AnnotatedScreenshot =
                                                  fullScreenshot,
                                              Lines = lines,
                                              TextBoxes = textboxes
                                          };
            }
        }

        /// <summary>
        /// Sets the annotation modes. The annotation mode decides what is drawn overlay and how the input events are processed.
        /// </summary>
        /// <param name="mode">
        /// The mode <see cref="AnnotationMode"/>.
        /// </param>
        public void SetMode(AnnotationMode mode)
        {
            this.annotationMode = mode;
            // Text boxes take input only in Text mode.
            this.annotationLayer.TextBoxes.SetActive(mode == AnnotationMode.Text);
            this.OnAnnotationStateChanged();
        }

        /// <summary>
        /// Sets the current color.
        /// </summary>
        /// <param name="color">
        /// The color.
        /// </param>
        public void SetColor(Color color)
        {
            this.colorCurrent = color;
            // The color applies to text that is typed next and to new lines; existing lines keep
            // their colors.
            this.annotationLayer.TextBoxes.SetTextColor(this.colorCurrent);
            this.annotationLayer.Output.SetColor(this.colorCurrent);
            this.OnAnnotationStateChanged();
        }

        /// <summary>
        /// shows the annotation ui.
        /// </summary>
        /// <param name="createNewAnnotation">
        /// The create new annotation.
        /// </param>
        public void Show(bool createNewAnnotation)
        {
            this.inputCanceled = false;
            // The layer is acquired once, so the event subscriptions below are made once.
            if (this.annotationLayer == null)
            {
                this.annotationLayer = this.layerStackManager.AcquireLayer<AnnotationLayer>();
                this.annotationLayer.FadeOutNoReturnEvent += this.HandleAnnotationLayerClosed;
                this.annotationLayer.Input.InputEvent += this.HandleInputEvent;
                this.annotationLayer.TextBoxes.TextBoxClickedEvent += this.HandleTextBoxClickedEvent;
                this.annotationLayer.TextBoxes.TextBoxInputFinishedEvent +=
                    this.HandleTextBoxes_TextBoxInputFinishedEvent;
            }

            // Each Show resets to red Paint, removes lines and boxes, and drops the full
            // screenshot. GetRawData then falls back to the background until the next
            // UpdateScreenshot.
            this.SetStartValues();
            this.Clear();
            this.textureScreenshotFull = null;
            this.annotationLayer.Show(createNewAnnotation);
        }

        /// <summary>
        /// Hides the annotation ui.
        /// </summary>
        public void Hide()
        {
            this.annotationLayer.Hide();
        }

        /// <summary>
        /// Adds a new line.
        /// </summary>
        public void AddLine()
        {
            if (this.current != null)
            {
                this.annotationLines.Add(this.current);
            }

            // The output color is set before Output.AddLine, so the drawn line matches the stored
            // one.
            this.current = new AnnotationLine();
            this.current.color = this.colorCurrent;
            this.annotationLines.Add(this.current);
            this.annotationLayer.Output.SetColor(this.colorCurrent);
            this.annotationLayer.Output.AddLine();
        }

        /// <summary>
        /// Adds a new point to the current line.
        /// </summary>
        /// <param name="p">
        /// The position.
        /// </param>
        public void AddPoint(Vector2 p)
        {
            // Requires AddLine first, because current must not be null. Points closer than 5 px to
            // the previous one are dropped; for example (100,100) to (103,103) is about 4.24 px.
            if (this.current.points.Count > 0 && Vector2.Distance(this.current.points[this.current.points.Count - 1], p) < 5f)
            {
                return;
            }

            this.current.points.Add(p);
            // The output takes coordinates in 0..1; for example (540,960) on a 1080x1920 screen
            // becomes (0.5,0.5).
            Vector2 normP = Vector2.Scale(p, new Vector2(1f / Screen.width, 1f / Screen.height));
            this.annotationLayer.Output.AddPointToCurrentLine(normP);
        }

        /// <summary>
        /// Clears the manager (all lines and textboxes are removed).
        /// </summary>
        public void Clear()
        {
            // current is not reset here.
            this.annotationLines.Clear();
            this.annotationLayer.Output.Clear();
            this.annotationLayer.TextBoxes.Clear();
        }

        /// <summary>
        /// gets the raw data.
        /// </summary>
        /// <param name="lines">
        /// The lines.
        /// </param>
        /// <param name="originalScreenshot">
        /// The original screenshot.
        /// </param>
        /// <param name="fullScreenshot">
        /// The full screenshot.
        /// </param>
        /// <param name="textboxes">
        /// The textboxes.
        /// </param>
        public void GetRawData(
            out List<AnnotationLine> lines,
            out Texture2D originalScreenshot,
            out Texture2D fullScreenshot,
            out List<TextBoxManager.TextBoxData> textboxes)
        {
            // A copy of the list; the AnnotationLine objects in it are shared.
            lines = new List<AnnotationLine>(this.annotationLines);

            originalScreenshot = this.annotationLayer.GetBackground();

            // normally the original screenshot is taken for both.
            if (this.textureScreenshotFull == null)
            {
                // Without a capture of the drawn state, both outputs are the same texture.
                fullScreenshot = originalScreenshot;
            }
            else
            {
                fullScreenshot = this.textureScreenshotFull;
            }

            textboxes = this.annotationLayer.TextBoxes.GetRawData();
        }

        /// <summary>
        /// Sets the raw data.
        /// </summary>
        /// <param name="lines">
        /// The lines.
        /// </param>
        /// <param name="originalScreenshot">
        /// The original screenshot.
        /// </param>
        /// <param name="textboxes">
        /// The textboxes.
        /// </param>
        public void SetRawData(List<AnnotationLine> lines, Texture originalScreenshot, List<TextBoxManager.TextBoxData> textboxes)
        {
            this.Clear();
            // Stored points are divided by the current screen size, so they are taken as pixels at
            // the current resolution.
            this.annotationLines = new List<AnnotationLine>(lines);

            // A non-null texture that is not a Texture2D throws InvalidCastException.
            this.annotationLayer.SetBackground((Texture2D)originalScreenshot);
            foreach (AnnotationLine line in lines)
            {
                // The color is set before each AddLine, because the output uses the current color
                // for a new line.
                this.annotationLayer.Output.SetColor(line.color);
                this.annotationLayer.Output.AddLine(this.GetNormalizedPoints(line.points));
            }

            this.annotationLayer.TextBoxes.SetRawData(textboxes);
        }

        /// <summary>
        /// Gets the normalized line points, so that they fit the size of the screen.
        /// </summary>
        /// <param name="points">
        /// The points.
        /// </param>
        /// <returns>
        /// The normalized <see cref="List"/>.
        /// </returns>
        private List<Vector2> GetNormalizedPoints(List<Vector2> points)
        {
            List<Vector2> result = new List<Vector2>();
            for (int i = 0; i < points.Count; i++)
            {
                Vector2 point = Vector2.Scale(points[i], new Vector2(1f / Screen.width, 1f / Screen.height));
                result.Add(point);
            }

            return result;
        }

        /// <summary>
        /// Removes the line at a specific point.
        /// </summary>
        /// <param name="pos">
        /// The position.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool RemoveLineAtPoint(Vector2 pos)
        {
            // Hit box of 20x20 px centered on pos, then normalized; for example pos (100,200) on
            // 1000x1000 gives min (0.09,0.19) and max (0.11,0.21).
            Vector2 size = Vector2.one * 20;
            Vector2 min = Vector2.Scale(pos - (size / 2), new Vector2(1f / Screen.width, 1f / Screen.height));
            Vector2 max = Vector2.Scale(pos + (size / 2), new Vector2(1f / Screen.width, 1f / Screen.height));
            List<int> result = this.annotationLayer.Output.GetLinesInArea(new Rect(min.x, min.y, max.x - min.x, max.y - min.y));
            if (result.Count > 0)
            {
                // Only the first hit is removed. The same index is used in the output and in
                // annotationLines, so both must keep lines in the same order.
                this.annotationLayer.Output.RemoveLine(result[0]);
                this.annotationLines.RemoveAt(result[0]);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the data from the backend.
        /// </summary>
        /// <param name="data">
        /// The data <see cref="AnnotationData"/>.
        /// </param>
        public void SetAnnotationData(AnnotationData data)
        {
            this.SetRawData(data.Lines, data.OriginalScreenshot, data.TextBoxes);
            // The annotated screenshot becomes the destination texture for the next
            // UpdateScreenshot.
            this.textureScreenshotFull = data.AnnotatedScreenshot;
        }

        private void UpdateScreenshot()
        {
            // An after-render capture into the existing full screenshot (a new texture if null);
            // the callback keeps the result.
            this.annotationLayer.CreateScreenshot(
                this.textureScreenshotFull,
                (Texture2D tex) =>
                {
                     this.textureScreenshotFull = tex;
                });
        }

        /// <summary>
        /// The handle input event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments <see cref="DrawInput.InputEventArgs"/>.
        /// </param>
        private void HandleInputEvent(object sender, DrawInput.InputEventArgs e)
        {
            // Once canceled, events are ignored until the next gesture start, so the rest of an
            // interrupted stroke is not drawn.
            if (this.inputCanceled && e.state == GestureState.Start)
            {
                this.inputCanceled = false;
            }

            if (!this.inputCanceled)
            {
                if (this.annotationMode == AnnotationMode.Paint)
                {
                    if (e.state == GestureState.Start)
                    {
                        this.AddLine();
                        this.AddPoint(e.position);
                    }
                    else if (e.state == GestureState.Move)
                    {
                        this.AddPoint(e.position);
                    }
                    else if (e.state == GestureState.End)
                    {
                        // The annotated screenshot is refreshed once per finished stroke, not per
                        // point.
                        this.UpdateScreenshot();
                        this.current = null;
                    }
                }
                else if (this.annotationMode == AnnotationMode.Delete)
                {
                    // Delete reacts to every gesture state. A text box is tried only when no line
                    // was hit, so at most one item is removed per event.
                    if (this.RemoveLineAtPoint(e.position) || this.annotationLayer.TextBoxes.RemoveTextBoxAtPoint(e.position))
                    {
                        // Update the screenshot only if something is removed.
                        this.UpdateScreenshot();
                    }
                }
                else if (this.annotationMode == AnnotationMode.Text)
                {
                    if (e.state == GestureState.Start)
                    {
                        // Only a gesture start creates a text box.
                        this.annotationLayer.TextBoxes.AddTextBox(e.position);
                    }
                }
            }
        }

        /// <summary>
        /// cancels the input.
        /// </summary>
        private void CancelInput()
        {
            // Inputs stay ignored until a new gesture starts; the unfinished line is taken out of
            // the saved lines.
            this.inputCanceled = true;
            if (this.current != null)
            {
                this.annotationLines.Remove(this.current);
            }

            this.current = null;
        }

        /// <summary>
        /// Cancels all inputs when the layer closes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="MLLayerStack.LayerStackArgs"/>.
        /// </param>
        private void HandleLayerStack_LayerFadeOutStartEvent(object sender, MLLayerStack.LayerStackArgs e)
        {
            this.CancelInput();
        }

        /// <summary>
        /// When a textbox was clicked do different things corrensponding to the modes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments <see cref="TextBoxManager.TextBoxClickedArgs"/>.
        /// </param>
        private void HandleTextBoxClickedEvent(object sender, TextBoxManager.TextBoxClickedArgs e)
        {
            if (this.annotationMode == AnnotationMode.Paint)
            {
                this.annotationLayer.TextBoxes.SetTextColor(e.Id, this.colorCurrent);
            }
            else if (this.annotationMode == AnnotationMode.Delete)
            {
                this.annotationLayer.TextBoxes.RemoveTextBoxById(e.Id);
            }
            else if (this.annotationMode == AnnotationMode.Text)
            {
                this.annotationLayer.TextBoxes.Edit(e.Id);
            }
        }

        /// <summary>
        /// Raises the closed event when the annotation layer is closed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="MLLayerStack.LayerStackArgs"/>.
        /// </param>
        private void HandleAnnotationLayerClosed(object sender, MLLayerStack.LayerStackArgs e)
        {
            this.OnAnnotationModeClosed();
        }

        /// <summary>
        /// When a textbox input is finished, remove the empty textbox.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args <see cref="TextBoxManager.TextBoxClickedArgs"/>.
        /// </param>
        private void HandleTextBoxes_TextBoxInputFinishedEvent(object sender, TextBoxManager.TextBoxClickedArgs e)
        {
            string text = this.annotationLayer.TextBoxes.GetText(e.Id);
            // A box left empty is removed. The screenshot is refreshed in either case.
            if (text == null || text == string.Empty)
            {
                this.annotationLayer.TextBoxes.RemoveTextBoxById(e.Id);
            }

            this.UpdateScreenshot();
        }
    }
}
