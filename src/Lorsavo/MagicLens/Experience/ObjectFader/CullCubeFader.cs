using UnityEngine;

namespace Lorsavo.MagicLens.Experience.ObjectFader
{
    /// <summary>
    /// Fades the cull cube (this object's transform, which bounds what stays visible) in by growing it from nothing
    /// to its size in the scene, and out by shrinking it back.
    /// </summary>
    public class CullCubeFader : MonoBehaviour
    {
        [SerializeField]
        private float duration = 1f;

        private Fader fader;
        private Vector3 fullScale;

        public void FadeIn()
        {
            GetFader().FadeIn(duration);
        }

        public void FadeOut()
        {
            GetFader().FadeOut(duration);
        }

        private Fader GetFader()
        {
            if (fader == null)
            {
                fullScale = transform.localScale;
                fader = Fader.Create(this);
                fader.FadeInEvent += HandleFade;
                fader.FadeOutEvent += HandleFade;
            }
            return fader;
        }

        private void HandleFade(object sender, FadeEventArgs e)
        {
            transform.localScale = fullScale * e.FadeValue;
        }
    }
}
