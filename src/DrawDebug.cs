/*
 * Debug drawing component. Each drag adds screen positions, scaled to screen fractions, to the
 * current stroke. Every frame that stroke is smoothed and Catmull-Rom interpolated, handed to a
 * UILineRenderer and stamped as brush textures into a RenderTexture. A GUI button renders
 * camDelete, and a slider sets catmullPoints.
 */
using UnityEngine;
using System.Collections.Generic;
using Lorsavo.MagicLens.Experience.UI;
using Lorsavo.MagicLens.Experience;
using Lorsavo.MagicLens.Core.InputController;
public class DrawDebug : MonoBehaviour, IDragGestureHandler
{
    List<Vector2> current;
    List<List<Vector2>> strokes = new List<List<Vector2>>(); 
    public UILineRenderer lr;

    [Range (0.3f,1f)]
    public float alpha = 1;

    public RenderTexture rt;

    public Texture textureBrush;
    public Material matBrush;

    [Range(0, 20)]
    public int catmullPoints;

    public Camera camDelete;

    public void OnDrag(DragEventData eventData)
    {
        if(eventData.State==GestureState.Start)
        {
            if (current != null)
            {
                strokes.Add(current);
            }
            current = new List<Vector2>();
            strokes.Add(current);
        }
        else
        {
            this.AddPoint(eventData.PointerEvent.position);
        }
    }

    void AddPoint(Vector2 p)
    {
        // Dividing by the screen size makes points fractions: (960, 540) on a 1920×1080 screen
        // becomes (0.5, 0.5).
        current.Add(Vector2.Scale(p, new Vector2(1f/Screen.width, 1f/Screen.height)));
    }

    void Update()
    {
        // This runs every frame on the whole current stroke, so its points are stamped into rt
        // again on each frame.
        List<Vector2> smoothed = Smoothing.SmoothDoubleExponential(current, alpha);
        List<Vector2> interp = Interpolation.InterpolateCatmullRom(smoothed, catmullPoints);

        lr.Points = interp;
        lr.SetAllDirty();

        UpdateRT(lr.Points);
    }

    void UpdateRT(IList<Vector2> points)
    { 
        Graphics.SetRenderTarget(rt);

        foreach (var p in points)
        {
            // Turns fractions back into pixels with y flipped. For (0.5, 0.5) at 1920×1080 with
            // aspect 16/9, this gives a 10×10 rect at (955, 535).
            Graphics.DrawTexture(new Rect(p.x * Screen.height * Camera.main.aspect - 5, (1.0f - p.y) * Screen.height - 5,10,10),
                textureBrush,matBrush); 
        }
    }

    void OnGUI()
    {
        if(GUI.Button(new Rect(0,0, 100,40), "New"))
        {
            camDelete.Render();
        }

        catmullPoints = (int)GUI.HorizontalSlider(new Rect(0, 50, 100, 40), catmullPoints, 0, 20);
    }

    void Start()
    {
        // Created here so that Update has a list before the first drag starts.
        current = new List<Vector2>();
        camDelete.Render();
    }

}
