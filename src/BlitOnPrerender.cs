using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A class which takes screenshots after the prerendering and before frame presenting and does different things with this screenshots.
/// The aim is that walk in a loop will not cause trouble (screenshot, user draws something, screenshot) because of any side effect.
/// Instead the user draws past the drawing and creates a loop (screenshoting the draw).
/// </summary>
public class BlitOnPrerender : MonoBehaviour
{
    /// <summary>
    /// A wait item for a list which will be hold a screenshot callback connected with a texture.
    /// only one family (before or after) will be needed. cause the texture ist not null the data will be copied if it in the chosen list (after or before).
    /// </summary>
    private class WaitItem
    {
        /// <summary>
        /// The callback.
        /// </summary>
        public readonly ScreenshotReadyDelegate handler;

        /// <summary>
        /// The texture which will be connected with the callback.
        /// </summary>
        public readonly Texture2D texture;

        /// <summary>
        /// Initializes a new instance of the <see cref="WaitItem"/> class.
        /// </summary>
        /// <param name="handler">
        /// The callback.
        /// </param>
        /// <param name="texture">
        /// The texture.
        /// </param>
        public WaitItem(ScreenshotReadyDelegate handler, Texture2D texture)
        {
            this.handler = handler;
            this.texture = texture;
        }
    }

    /// <summary>
    /// The camera.
    /// </summary>
    private Camera cam;
    
    /// <summary>
    /// The texture before.
    /// </summary>
    private Texture2D textureBefore;

    /// <summary>
    /// The texture after.
    /// </summary>
    private Texture2D textureAfter;

    /// <summary>
    /// The list before.
    /// </summary>
    private List<WaitItem> listBefore = new List<WaitItem>();

    /// <summary>
    /// The list after.
    /// </summary>
    private List<WaitItem> listAfter = new List<WaitItem>();

    /// <summary>
    /// When the object is created.
    /// </summary>
    private void Awake()
    {
        // The camera on this GameObject supplies the target texture that is read; Unity calls
        // OnPreRender and OnPostRender only on components attached to a camera.
        this.cam = this.GetComponent<Camera>();
    }

    /// <summary>
    /// prerenders the particular stages of the frame (so all renders).
    /// </summary>
    private void OnPreRender()
    {
        // "Before" requests are captured before this camera draws, so the pixels are what earlier
        // cameras left in the target.
        if (this.listBefore.Count > 0)
        {
            // ReadPixels reads from the active render texture; a null targetTexture means the
            // screen is read.
            RenderTexture.active = this.cam.targetTexture;
            for (int i = 0; i < this.listBefore.Count; i++)
            {
                if (this.listBefore[i].texture != null)
                {
                    this.textureBefore = this.listBefore[i].texture;
                }
                else
                {
                    // Each request without a destination gets a new screen-sized RGB24 texture.
                    // Every such request is later handed whatever textureBefore holds after this
                    // loop.
                    this.textureBefore = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
                }

                // Copies the full screen rect to (0,0), so a supplied destination must be at least
                // Screen.width by Screen.height.
                this.textureBefore.ReadPixels(new Rect(0.0f, 0.0f, Screen.width, Screen.height), 0, 0, false);
                // Uploads the read pixels to the GPU without mipmaps and keeps the texture
                // readable.
                this.textureBefore.Apply(false, false);
            }
        }
    }

    /// <summary>
    /// copies the data to the destination textures.
    /// </summary>
    private void OnPostRender()
    {
        // "After" requests are captured once this camera has drawn, so its own output is included.
        if (this.listAfter.Count > 0)
        {
            RenderTexture.active = this.cam.targetTexture;
            for (int i = 0; i < this.listAfter.Count; i++)
            {
                if (this.listAfter[i].texture != null)
                {
                    this.textureAfter = this.listAfter[i].texture;
                }
                else
                {
                    this.textureAfter = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
                }

                this.textureAfter.ReadPixels(new Rect(0.0f, 0.0f, Screen.width, Screen.height), 0, 0, false);
                this.textureAfter.Apply(false, false);
            }
        }

        // Disabling stops further render callbacks until TakeScreenshot enables the component
        // again.
        this.enabled = false;
        for (int i = 0; i < this.listBefore.Count; i++)
        {
            // Both families of callbacks run only here, after the frame is rendered. Each gets its
            // own destination, or else the shared texture captured above.
            this.listBefore[i].handler(this.listBefore[i].texture != null ? this.listBefore[i].texture : this.textureBefore);
        }

        for (int i = 0; i < this.listAfter.Count; i++)
        {
            this.listAfter[i].handler(this.listAfter[i].texture != null ? this.listAfter[i].texture : this.textureAfter);
        }

        // Requests are served once. The shared textures are dropped so the next request allocates
        // again.
        this.listBefore.Clear();
        this.listAfter.Clear();
        this.textureBefore = null;
        this.textureAfter = null;
    }

    /// <summary>
    /// Takes a screenshot.
    /// </summary>
    /// <param name="cb_before">
    /// The callback before.
    /// </param>
    /// <param name="cb_after">
    /// The callback after.
    /// </param>
    public void TakeScreenshot(ScreenshotReadyDelegate cb_before, ScreenshotReadyDelegate cb_after)
    {
        this.TakeScreenshot(cb_before, null, cb_after, null);
    }

    /// <summary>
    /// Takes a screenshot.
    /// </summary>
    /// <param name="cb_before">
    /// The callback before.
    /// </param>
    /// <param name="destbefore">
    /// The destbefore.
    /// </param>
    /// <param name="cb_after">
    /// The callback after.
    /// </param>
    /// <param name="destAfter">
    /// The destAfter.
    /// </param>
    public void TakeScreenshot(ScreenshotReadyDelegate cb_before, Texture2D destbefore, ScreenshotReadyDelegate cb_after, Texture2D destAfter)
    {
        // A null callback queues nothing, so a caller can request only the before or only the
        // after capture.
        if (cb_before != null)
        {
            this.listBefore.Add(new WaitItem(cb_before, destbefore));
        }

        if (cb_after != null)
        {
            this.listAfter.Add(new WaitItem(cb_after, destAfter));
        }

        // The capture happens on the next render of this camera.
        this.enabled = true;
    }

    /// <summary>
    /// The <see cref="ScreenshotReadyDelegate"/>.
    /// </summary>
    /// <param name="texture">
    /// The texture.
    /// </param>
    public delegate void ScreenshotReadyDelegate(Texture2D texture);
}
