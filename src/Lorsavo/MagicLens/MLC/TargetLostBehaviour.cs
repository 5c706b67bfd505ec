/*
 * Shows a target-lost screen rendered by its own camera and fades it in and out. Awake fills the
 * injected tracker. Initalize must run before ShowTargetLost or HideTargetLost because it creates
 * the Fader. InitTargetLostImage picks the picture: a sprite loaded from the repository path, else
 * an image the tracker supplies, else the default screen. Fader events become start, progress and
 * end calls on the listed GraphicColorTransitions, and the camera is enabled when showing and
 * disabled when the fade-out ends.
 */
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.Tracker;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.ObjectFader;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Logger = Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.MLC
{
    public class TargetLostBehaviour : MonoBehaviourWithLogger, ITargetLostBehaviour
    {
        [SerializeField] private Camera targetLostCamera;
        [SerializeField] private Image targetLostCustom;
        [SerializeField] private RectTransform targetLostDefault;
        [SerializeField] private List<GraphicColorTransition> transitions;
        /// <summary>
        /// Fade length passed to the Fader for both FadeIn and FadeOut.
        /// </summary>
        [SerializeField] private float duration = 1f;

        private Fader fader;

        private IRepository repository;
        /// <summary>
        /// Resolved from the container on first use and cached, so the lookup happens only when a
        /// path is given.
        /// </summary>
        private IRepository Repository
        {
            get
            {
                if (repository == null)
                {
                    repository = IoCContainer.Instance.Resolve<IRepository>();
                }
                return repository;
            }
        }

        [Inject] protected ITracker tracker;

        public Camera TargetLostCamera
        {
            get
            {
                return targetLostCamera;
            }
        }

        public GameObject GameObject
        {
            get
            {
                return gameObject;
            }
        }

        public void Awake()
        {
            IoCContainer.Instance.BuildUp(this);
        }

        public void Initalize()
        {
            fader = Fader.Create(this);
            fader.SetFaderValue(FadeState.FadedIn, 0f);
            // Removing before adding keeps one subscription per handler on this fader.
            fader.FadeInEvent -= HandleFadeInEvent;
            fader.FadeOutEvent -= HandleFadeOutEvent;
            fader.FadeInEvent += HandleFadeInEvent;
            fader.FadeOutEvent += HandleFadeOutEvent;
            targetLostCamera.enabled = false;
        }

        public void InitTargetLostImage(string targetLostPath)
        {
            var metaTracker = tracker as MetaTracker;

            bool emptyPath = string.IsNullOrEmpty(targetLostPath);

            // The default screen is shown first so something is visible while the sprite loads
            // asynchronously or if loading fails.
            EnableDefaultTargetLostScreen();

            if (!emptyPath)
            {
                IPromise<Sprite> promise = Repository.LoadSprite(targetLostPath, false, true);
                promise.OnResolved(sprite =>
                {
                    EnableCustomTargetLostScreen(sprite);
                });
                promise.Catch(ex =>
                {
                    EnableDefaultTargetLostScreen();
                    Log.Error("Faild to load target lost image", ex);
                });
            }
            else
            {
                // A null or empty path falls back to whatever image the tracker can provide.
                GetTargetLostScreenFromTracker();
            }
        }

        public void ShowTargetLost()
        {
            // The camera is enabled before the fade starts so the fade is rendered;
            // HandleFadeOutEvent turns it off again.
            targetLostCamera.enabled = true;
            fader.FadeIn(duration, null);
        }

        public void HideTargetLost()
        {
            fader.FadeOut(duration, null);
        }

        private void GetTargetLostScreenFromTracker()
        {
            Texture2D targetLostImage;

            if (tracker.TryGetTargetLostImage(out targetLostImage))
            {
                // The sprite spans the whole texture with its pivot at the bottom-left corner and
                // is shown flipped on the Y axis.
                EnableCustomTargetLostScreen(Sprite.Create(targetLostImage, new Rect(0f, 0f, targetLostImage.width, targetLostImage.height), Vector2.zero), true);
            }
            else
            {
                EnableDefaultTargetLostScreen();
            }
        }

        private void EnableCustomTargetLostScreen(Sprite s, bool flipUpsideDown = false)
        {
            targetLostCustom.gameObject.SetActive(true);
            targetLostDefault.gameObject.SetActive(false);
            targetLostCustom.sprite = s;
            targetLostCustom.preserveAspect = true;
            // Sizes the image to the sprite's pixel size, so a 512 by 256 sprite gives a sizeDelta
            // of 512 by 256.
            targetLostCustom.rectTransform.sizeDelta = s.rect.size;

            if (flipUpsideDown)
            {
                targetLostCustom.rectTransform.localScale = new Vector3(1, -1, 1);                
            }
            else
            {
                // Resets the scale so a flip from an earlier tracker image does not carry over to
                // a repository sprite.
                targetLostCustom.rectTransform.localScale = new Vector3(1, 1, 1);
            }
        }

        private void EnableDefaultTargetLostScreen()
        {
            targetLostCustom.gameObject.SetActive(false);
            targetLostDefault.gameObject.SetActive(true);
        }

        /// <summary>
        /// FadedIn starts the transitions, FadedOut ends them, and any other state passes the
        /// current fade value as progress, all with isFadingIn true.
        /// </summary>
        private void HandleFadeInEvent(object sender, FadeEventArgs e)
        {
            if (e.FadeState == FadeState.FadedIn)
            {
                foreach (GraphicColorTransition transition in transitions)
                {
                    transition.TransitionStart(true);
                }
            }
            else if (e.FadeState == FadeState.FadedOut)
            {
                foreach (GraphicColorTransition transition in transitions)
                {
                    transition.TransitionEnd(true);
                }
            }
            else
            {
                UpdateFadeFactor(e.FadeValue, true);
            }
        }

        /// <summary>
        /// Same mapping with isFadingIn false and the two states swapped; the branch that ends the
        /// transitions also disables the camera so it stops rendering after the fade-out.
        /// </summary>
        private void HandleFadeOutEvent(object sender, FadeEventArgs e)
        {
            if (e.FadeState == FadeState.FadedOut)
            {
                foreach (GraphicColorTransition transition in transitions)
                {
                    transition.TransitionStart(false);
                }
            }
            else if (e.FadeState == FadeState.FadedIn)
            {
                foreach (GraphicColorTransition transition in transitions)
                {
                    transition.TransitionEnd(false);
                }
                targetLostCamera.enabled = false;
            }
            else
            {
                UpdateFadeFactor(e.FadeValue, false);
            }
        }

        private void UpdateFadeFactor(float fadeValue, bool isFadingIn)
        {
            foreach (GraphicColorTransition transition in transitions)
            {
                transition.UpdateTransition(fadeValue, isFadingIn);
            }
        }
    }
}
