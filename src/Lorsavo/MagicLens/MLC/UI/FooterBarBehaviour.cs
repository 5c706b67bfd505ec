/*
 * Drives a footer bar of numbered page icons with a video bar that slides open between them.
 * FooterBarController keeps a copy of every state it is asked to show (icon count, current icon,
 * visibility, video bar, play state, progress). It forwards a call to FooterBarBehaviour only
 * while that behaviour's Controller property refers to it, and RestoreState replays the stored
 * copy. FooterBarBehaviour builds icons and bookmarks from template objects and animates the video
 * bar through a Fader whose fade events reposition the icons and resize the containers. Button
 * clicks travel back from the behaviour through the controller's Raise methods to the controller's
 * event subscribers.
 */
using Lorsavo.MagicLens.Core.UI;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.ObjectFader;
using Lorsavo.MagicLens.Experience.UI;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using Lorsavo.MagicLens.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.UI
{
    /// <summary>
    /// A controller that is not the behaviour's current Controller still records every state change
    /// but leaves the screen untouched, so RestoreState can later put its own state back.
    /// </summary>
    internal class FooterBarController : IFooterBarController
    {
        /// <summary>
        /// These events fire only through the Raise methods below, which FooterBarBehaviour calls
        /// from its click and slider handlers; the sender is always this controller.
        /// </summary>
        public event System.EventHandler<IconEventArgs> IconClickedEvent;
        public event System.EventHandler FirstPageClickedEvent;
        public event System.EventHandler LastPageClickedEvent;
        public event System.EventHandler PlayVideoClickedEvent;
        public event System.EventHandler FullscreenClickedEvent;
        public event System.EventHandler<SliderEventArgs> VideoSliderChangedEvent;
        public event System.EventHandler<VideoBookmarkEventArgs> VideoBookmarkEvent;
        
        public FooterBarController(FooterBarBehaviour footerBehaviour)
        {
            this.footerBehaviour = footerBehaviour;
            // Starting hidden means a RestoreState issued before any Show call hides the bar.
            isVisible = false;
        }
        
        /// <summary>
        /// The replay order matters: Initialize rebuilds the icons, resets the highlight to icon 0
        /// and collapses the video bar, so it must run before SetIcon and the video bar step. The
        /// video bar is set with duration 0 so it jumps instead of animating; these two calls go
        /// straight to the behaviour without the IsControllerValid check. Bookmarks are not stored,
        /// so they are not replayed.
        /// </summary>
        public void RestoreState()
        {
            Initialize(iconCount);
            SetIcon(iconIndex);
            if (isVideoBarVisible)
            {
                footerBehaviour.ShowVideoBar(0f);
            }
            else
            {
                footerBehaviour.HideVideoBar(0f);
            }
            if (isVisible)
            {
                Show();
            }
            else
            {
                Hide();
            }
            SetVideoSlider(progress);
            SetVideoPlayIcon(isPlaying);
        }
        
        /// <summary>
        /// The flag is stored before the validity check so a later RestoreState still knows the bar
        /// should be visible.
        /// </summary>
        public void Show()
        {
            Log.Debug("FooterBarController: Show()");
            isVisible = true;
            if (!IsControllerValid) return;
            
            footerBehaviour.Show();
        }
        
        public void Hide()
        {
            Log.Debug("FooterBarController: Hide()");
            isVisible = false;
            if (!IsControllerValid) return;
            
            footerBehaviour.Hide();
        }
        
        /// <summary>
        /// The video bar is collapsed at once, before the icon set is rebuilt for the new count.
        /// </summary>
        public void Initialize(int iconCount)
        {
            this.iconCount = iconCount;
            if (!IsControllerValid) return;
            
            footerBehaviour.HideVideoBar(0f);
            footerBehaviour.Initialize(iconCount);
        }
        
        public void SetIcon(int iconIndex)
        {
            this.iconIndex = iconIndex;
            if (!IsControllerValid) return;
            
            footerBehaviour.SetIcon(iconIndex);
        }
        
        /// <summary>
        /// Stores the same iconIndex as SetIcon; the difference lies in the behaviour, which calls
        /// ScrollToPage here and SetPage(index, true) in SetIcon.
        /// </summary>
        public void ScrollToIcon(int index)
        {
            iconIndex = index;
            if (!IsControllerValid) return;
            
            footerBehaviour.ScrollToIcon(index);
        }
        
        public void ShowVideoBar()
        {
            isVideoBarVisible = true;
            if (!IsControllerValid) return;
            
            // Uses an animated duration of 0.6, whereas RestoreState and the icon methods pass 0
            // to jump straight to the end state.
            footerBehaviour.ShowVideoBar(0.6f);
        }
        
        public void HideVideoBar()
        {
            isVideoBarVisible = false;
            if (!IsControllerValid) return;
            
            footerBehaviour.HideVideoBar(0.6f);
        }
        
        public void SetVideoPlayIcon(bool isPlaying)
        {
            this.isPlaying = isPlaying;
            if (!IsControllerValid) return;
            
            footerBehaviour.SetVideoPlayIcon(isPlaying);
        }
        
        public void SetVideoSlider(float progress)
        {
            this.progress = progress;
            if (!IsControllerValid) return;
            
            footerBehaviour.SetVideoSlider(progress);
        }
        
        /// <summary>
        /// Neither stored nor guarded by IsControllerValid, so it always reaches the behaviour and
        /// is not part of RestoreState.
        /// </summary>
        public void SetVideoBookmarks(float videoDuration, List<float> bookmarkTimes)
        {
            footerBehaviour.SetVideoBookmarks(videoDuration, bookmarkTimes);
        }
        
        public void RaiseIconClickedEvent(IconEventArgs iconArgs)
        {
            // The null check skips the call when there are no subscribers; the same pattern
            // repeats in each Raise method.
            if (IconClickedEvent != null) IconClickedEvent(this, iconArgs);
        }
        
        public void RaiseFirstPageClickedEvent()
        {
            if (FirstPageClickedEvent != null) FirstPageClickedEvent(this, System.EventArgs.Empty);
        }
        
        public void RaiseLastPageClickedEvent()
        {
            if (LastPageClickedEvent != null) LastPageClickedEvent(this, System.EventArgs.Empty);
        }
        
        public void RaisePlayVideoClickedEvent()
        {
            if (PlayVideoClickedEvent != null) PlayVideoClickedEvent(this, System.EventArgs.Empty);
        }
        
        public void RaiseFullscreenClickedEvent()
        {
            if (FullscreenClickedEvent != null) FullscreenClickedEvent(this, System.EventArgs.Empty);
        }
        
        public void RaiseVideoSliderChangedEvent(SliderEventArgs sliderArgs)
        {
            if (VideoSliderChangedEvent != null) VideoSliderChangedEvent(this, sliderArgs);
        }
        
        public void RaiseVideoBookmarkEvent(VideoBookmarkEventArgs bookmarkArgs)
        {
            if (VideoBookmarkEvent != null) VideoBookmarkEvent(this, bookmarkArgs);
        }
        
        private bool IsControllerValid
        {
            // Reference comparison against the behaviour's Controller property; it decides whether
            // the setters above touch the view.
            get { return this == footerBehaviour.Controller; }
        }
        
        private FooterBarBehaviour footerBehaviour;
        private int iconCount;
        private int iconIndex;
        private bool isVisible;
        private bool isVideoBarVisible;
        private bool isPlaying;
        private float progress;
        
        private static readonly Lorsavo.MagicLens.Core.Logger.ILogger Log = LoggerFactory.GetLoggerForClass();
    }

    /// <summary>
    /// Unity component behind the footer bar. Its serialized references are wired in the scene, it
    /// builds icons in Awake, and it reports clicks to the Controller when one is assigned.
    /// </summary>
    public class FooterBarBehaviour : MonoBehaviourWithLogger
    {
        /// <summary>
        /// Number of icons that fit side by side. With fewer icons no scrolling is done, and Awake
        /// starts with this many icons.
        /// </summary>
        private const int VisibleIconsCount = 5;
        
        public int IconCount
        {
            get;
            set;
        }
        
        /// <summary>
        /// Target of all click forwarding; while it is null, clicks are only logged.
        /// </summary>
        internal FooterBarController Controller
        {
            get;
            set;
        }
        
        public void SetBackground(Texture background)
        {
            backgroundImage.texture = background;
        }

        /// <summary>
        /// The video bar layout is rebuilt first so its size is current. Any running tween on this
        /// object is stopped, then value is tweened to 1 over time by calling SetValue by name.
        /// guiSlider is shown only when the tween finishes, so it never appears if CreateTimed
        /// returns null.
        /// </summary>
        public void Show()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(videoBarTransform);

            AnimationHelper.Stop(gameObject, null);
            AnimationHelper transition = AnimationHelper.CreateTimed(gameObject, value, 1f, time, "SetValue");
            if (transition != null)
            {
                transition.SetHandlerFinished(() =>
                {
                    guiSlider.Show();
                });
            }
        }

        /// <summary>
        /// Tweens value back to 0 after a 0.5 delay, while guiSlider is hidden immediately rather
        /// than at the end.
        /// </summary>
        public void Hide()
        {
            AnimationHelper.Stop(gameObject, null);
          AnimationHelper transition=       AnimationHelper.CreateTimed(gameObject, value, 0f, time, "SetValue");
            if (transition != null) { 
            transition.SetDelay(0.5f);
            }
            guiSlider.Hide();
        }
        /// <summary>
        /// Reached only through the name string "SetValue" passed to AnimationHelper.CreateTimed,
        /// so renaming it breaks the fade.
        /// </summary>
        private void SetValue(float value)
        {
            this.value = value;
            UpdateOutput();
        }
        private void UpdateOutput()
        {
            // The tweened value becomes the background alpha: 0 is transparent, 1 is opaque.
            canvasGroupBackground.alpha = value;
        }

        [SerializeField]
        private float time = 0.5f;

        public void Initialize(int iconCount)
        {
            InitializeIcons(iconCount);
        }

        /// <summary>
        /// The highlight always moves, but with fewer than VisibleIconsCount icons there is no
        /// scrolling and the video bar is left as it is. Otherwise the page keeps the active icon
        /// third of five, clamped at both ends. With IconCount 10 and index 9: min(9, 10-3)=7, then
        /// max(7-2, 0)=5, so page 5 shows icons 5 to 9. With index 1: min(1, 7)=1, then max(-1,
        /// 0)=0.
        /// </summary>
        public void ScrollToIcon(int index)
        {
            Log.Debug("ScrollToIcon: " + index);

            SetActiveIconIndex(index);

            if (IconCount < VisibleIconsCount) return;
            index = Mathf.Min(index, IconCount - (VisibleIconsCount - 2));
            index = Mathf.Max(index - 2, 0);
            snapScrollRect.ScrollToPage(index);

            HideVideoBar(0f);
        }

        /// <summary>
        /// Same page maths as ScrollToIcon; only the SnapScrollRect call differs.
        /// </summary>
        public void SetIcon(int index)
        {
            Log.Debug("SetIcon: " + index);

            SetActiveIconIndex(index);

            if (IconCount < VisibleIconsCount) return;
            index = Mathf.Min(index, IconCount - (VisibleIconsCount - 2));
            index = Mathf.Max(index - 2, 0);
            snapScrollRect.SetPage(index, true);

            HideVideoBar(0f);
        }

        /// <summary>
        /// The split and distance values are computed only from the fully faded-out state. A bar
        /// that is fading out is faded back in from where it is, reusing the values from its last
        /// opening.
        /// </summary>
        public void ShowVideoBar(float duration)
        {
            if (fader.FadeState == FadeState.FadedIn || fader.FadeState == FadeState.FadingIn)
            {
                // Already shown
                return;
            }

            if (fader.FadeState == FadeState.FadedOut)
            {
                // Disable scrolling
                iconGroupTransform.GetComponent<ContentSizeFitter>().enabled = false;
                iconGroupTransform.GetComponent<HorizontalLayoutGroup>().enabled = false;
                snapScrollRect.enabled = false;

                // Prepare animation values
                int splitIndex;
                // splitIndex is the first icon that moves right; icons before it move left. With
                // fewer than 5 icons it is the rounded-up half: 3 gives 2, 4 gives 2, 1 gives 1.
                // Otherwise it is the icon after the active one, kept between 2 and IconCount-2:
                // with 10 icons, active 0 gives 2 and active 9 gives 8.
                if (IconCount < VisibleIconsCount)
                {
                    splitIndex = (IconCount + 1)/2;
                }
                else
                {
                    splitIndex = Mathf.Clamp(activeIconIndex + 1, 2, IconCount - 2);
                }

                RectTransform icon = icons[0].RectTransform;
                var halfIconSize = icon.sizeDelta.x * 0.5f;
                // The video bar's bounds are worked out relative to the first icon so they can be
                // compared with the anchored x of the last icon left of the split.
                Bounds videoBarBounds = videoBarTransform.TransformTo(icon);
                var splitPosition = icons[splitIndex - 1].RectTransform.anchoredPosition.x;

                videoAnimation.SplitIndex = splitIndex;
                videoAnimation.IconPosition = icon.localPosition.x;
                // Full offsets reached at the end of the fade: the left group is shifted by the
                // bar's left edge minus the split position, the right group by its right edge
                // minus the split position and one spacing.
                videoAnimation.DistanceLeft = videoBarBounds.min.x - splitPosition;
                videoAnimation.DistanceRight = videoBarBounds.max.x - splitPosition - iconSpacing;
                // The container grows by the bar width, then by count: under 2 icons add one icon
                // width plus spacing, 3 icons add one and a half widths plus spacing, 5 or more
                // subtract one width, and 2 or 4 icons add nothing.
                videoAnimation.ContentLength = videoBarTransform.sizeDelta.x;
                // Adjust the length of the icon container, so icons are aligned centered
                if (IconCount < 2)
                {
                    videoAnimation.ContentLength += halfIconSize * 2f + iconSpacing;
                }
                else if (IconCount == 3)
                {
                    videoAnimation.ContentLength += halfIconSize * 3f + iconSpacing;
                }
                else if (IconCount > 2 && IconCount != 4)
                {
                    videoAnimation.ContentLength -= halfIconSize * 2f;
                }
                // Start sizes are taken here so the animation adds to the sizes the bar had when
                // it opened.
                videoAnimation.ContentStart = iconsContainerTransform.sizeDelta.x;
                videoAnimation.VideoStart = videoBarMask.sizeDelta.x;
            }

            fader.FadeIn(duration);
        }

        public void HideVideoBar(float duration)
        {
            // Returns early when the bar is already faded out or fading out, so repeated hides do
            // not restart the fade.
            if (fader.FadeState == FadeState.FadedOut || fader.FadeState == FadeState.FadingOut)
            {
                // Already hidden
                return;
            }
            fader.FadeOut(duration);
        }

        public void SetVideoPlayIcon(bool isPlaying)
        {
            // While the video plays the pause icon is shown, otherwise the play icon.
            if (isPlaying)
            {
                videoBarPlayIcon.gameObject.SetActive(false);
                videoBarPauseIcon.gameObject.SetActive(true);
            }
            else
            {
                videoBarPlayIcon.gameObject.SetActive(true);
                videoBarPauseIcon.gameObject.SetActive(false);
            }
        }

        public void SetVideoSlider(float progress)
        {
            videoProgressSlider.SetProgress(progress);
        }

        public void SetVideoBookmarks(float videoDuration, List<float> bookmarkTimes)
        {
            // A null list leaves the current bookmarks unchanged.
            if (bookmarkTimes == null)
                return;

            // Create new VideoBookmarks
            GameObject bookmarkTemplate = videoBookmarksTransform.GetChild(0).gameObject;
            // The first child of the bookmark container acts as template and is reused as bookmark
            // 0; further bookmarks are cloned from it and appended.
            if (videoBookmarks == null)
            {
                videoBookmarks = new List<VideoBookmark>();
                AddVideoBookmark(0, bookmarkTemplate);
            }

            int bookmarkCount = bookmarkTimes.Count;
            float barWidth = videoBookmarksTransform.sizeDelta.x;

            int prevCount = videoBookmarks.Count;
            // Bookmark objects are only ever added; when fewer are needed, the loop further down
            // deactivates the surplus instead of destroying it.
            for (int i = prevCount; i < bookmarkCount; i++)
            {
                GameObject bookmarkObject = Instantiate(bookmarkTemplate);
                AddVideoBookmark(i, bookmarkObject);
            }

            // Reposition VideoBookmarks
            for (int i = 0; i < bookmarkCount; i++)
            {
                VideoBookmark bookmark = videoBookmarks[i];
                
                bookmark.RectTransform.gameObject.SetActive(true);

                bookmark.Time = bookmarkTimes[i];
                // Time is turned into a fraction of the video length and then into an x position
                // across the bar. With width 400, duration 120 and time 30: 30/120 = 0.25, giving
                // x = 100.
                bookmark.NormalizedTime = bookmark.Time / videoDuration;

                Vector2 position = bookmark.RectTransform.anchoredPosition;
                position.x = barWidth * bookmark.NormalizedTime;
                bookmark.RectTransform.anchoredPosition = position;
            }
            for (int i = bookmarkCount; i < videoBookmarks.Count; i++)
            {
                videoBookmarks[i].RectTransform.gameObject.SetActive(false);
            }
            // The container is switched on here and switched off again by InitializeIcons.
            videoBookmarksTransform.gameObject.SetActive(true);
        }

        private void Awake()
        {
            // The container width set in the editor becomes the upper limit for the width
            // InitializeIcons gives it.
            containerMaxSize = iconsContainerTransform.sizeDelta.x;

            icons = new List<Icon>();
            // The scene's icon template becomes icon 0, so icons[0] exists from here on; the fade
            // handler and ShowVideoBar read its size.
            AddIcon(0, iconTemplate);

            fader = Fader.Create(this);
            // Fading in and fading out share one handler, which lays everything out from FadeValue
            // and FadeState alone.
            fader.FadeInEvent += HandleVideoBarFade;
            fader.FadeOutEvent += HandleVideoBarFade;

            videoAnimation = new VideoAnimation();

            videoProgressSlider.SliderChangedEvent += HandleVideoSliderChanged;

            // Starts with VisibleIconsCount icons until Initialize gives the real count.
            InitializeIcons(VisibleIconsCount);
        }
        
        private void OnDestroy()
        {
            videoProgressSlider.SliderChangedEvent -= HandleVideoSliderChanged;
        }

        /// <summary>
        /// The first and last buttons and the spacing dots are shown only when there is more than
        /// one icon. Missing icons are cloned from the template, surplus ones are deactivated, and
        /// each active icon gets its PageIndex and the inactive colour.
        /// </summary>
        private void InitializeIcons(int iconCount)
        {
            Log.Info("Initialize icons. Number of icons: " + iconCount);

            IconCount = iconCount;
            bool hasMultipleIcons = iconCount > 1;

            firstIconButton.gameObject.SetActive(hasMultipleIcons);
            lastIconButton.gameObject.SetActive(hasMultipleIcons);
            videoSpacingDotLeft.gameObject.SetActive(hasMultipleIcons);
            videoSpacingDotRight.gameObject.SetActive(hasMultipleIcons);

            var prevCount = icons.Count;
            for (int i = prevCount; i < iconCount; i++)
            {
                var iconObject = Instantiate(iconTemplate);
                AddIcon(i, iconObject);
            }
            for (int i = 0; i < iconCount; i++)
            {
                var icon = icons[i];
                icon.PageIndex = i;

                icon.Image.color = Constants.BackgroundColorInActive;

                icon.RectTransform.gameObject.SetActive(true);
            }
            for (int i = iconCount; i < icons.Count; i++)
            {
                icons[i].RectTransform.gameObject.SetActive(false);
            }

            videoBookmarksTransform.gameObject.SetActive(false);

            // The layout is rebuilt at once so iconGroupTransform.rect.width reflects the new icon
            // count before the container width is capped.
            LayoutRebuilder.ForceRebuildLayoutImmediate(iconGroupTransform);

            Vector2 containerSize = iconsContainerTransform.sizeDelta;
            containerSize.x = Mathf.Min(containerMaxSize, iconGroupTransform.rect.width);
            iconsContainerTransform.sizeDelta = containerSize;

            snapScrollRect.Initialize(iconCount, 0);

            // With a single icon SetActiveIconIndex would hide it, so it is skipped here; later
            // SetIcon or ScrollToIcon calls with one icon do hide it.
            if (IconCount != 1)
            {
                SetActiveIconIndex(0);
            }
        }

        private void AddIcon(int index, GameObject iconObject)
        {
            iconObject.name = "Icon_" + index;
            // Passing false keeps the template's local size and position instead of preserving its
            // world placement.
            iconObject.transform.SetParent(iconGroupTransform, false);

            var icon = new Icon(spriteIconActive, spriteIconInActive);
            icon.FooterMenuBehaviour = this;
            icon.RectTransform = iconObject.GetComponent<RectTransform>();
            icon.Image = iconObject.GetComponent<Image>();
            icon.Label = iconObject.GetComponentInChildren<Text>(true);
            // Labels are numbered from 1, e.g. index 0 shows "1".
            icon.Label.text = string.Format("{0}", index + 1);

            var button = iconObject.GetComponent<Button>();
            // The listener captures the Icon object, so a click reports whatever PageIndex
            // InitializeIcons last gave it.
            button.onClick.AddListener(icon.HandleIconClicked);

            icon.SetActive(false);
            icons.Add(icon);
        }

        /// <summary>
        /// index must be within icons; it is not checked. The old highlight is cleared before the
        /// new one is set, and activeIconIndex can point at a deactivated icon after the count
        /// shrinks.
        /// </summary>
        private void SetActiveIconIndex(int index)
        {
            Log.Info("SetActiveIconIndex IconCount = " + IconCount);

            if (IconCount == 1)
            {
                icons[index].RectTransform.gameObject.SetActive(false);
                return;
            }

            icons[activeIconIndex].SetActive(false);
            activeIconIndex = index;
            icons[activeIconIndex].SetActive(true);
        }

        /// <summary>
        /// Labels count from 1 like icons, and the click listener captures the bookmark, which
        /// reports its BookmarkIndex.
        /// </summary>
        private void AddVideoBookmark(int index, GameObject bookmarkObject)
        {
            bookmarkObject.name = "Bookmark_" + index;
            bookmarkObject.transform.SetParent(videoBookmarksTransform, false);

            var bookmark = new VideoBookmark();
            bookmark.FooterMenuBehaviour = this;
            bookmark.BookmarkIndex = index;
            bookmark.RectTransform = bookmarkObject.GetComponent<RectTransform>();
            bookmark.Image = bookmarkObject.GetComponent<Image>();
            bookmark.Label = bookmarkObject.GetComponentInChildren<Text>(true);
            bookmark.Label.text = string.Format("{0}", index + 1);

            var button = bookmarkObject.GetComponent<Button>();
            button.onClick.AddListener(bookmark.HandleBookmarkClicked);

            videoBookmarks.Add(bookmark);
        }

        /// <summary>
        /// Every position is computed from scratch from the stored start values times FadeValue, so
        /// repeated events never add up. At FadeValue 0 every offset is zero. For icon 3 with size
        /// 40 and spacing 10, x = IconPosition + 150 + the left or right distance scaled by
        /// FadeValue.
        /// </summary>
        private void HandleVideoBarFade(object sender, FadeEventArgs e)
        {
            // Animate icons
            float iconSize = icons[0].RectTransform.sizeDelta.x;
            float distanceLeft = videoAnimation.DistanceLeft * e.FadeValue;
            for (int i = 0; i < videoAnimation.SplitIndex; i++)
            {
                RectTransform icon = icons[i].RectTransform;
                
                Vector3 position = icon.localPosition;
                position.x = videoAnimation.IconPosition + (iconSize + iconSpacing) * i + distanceLeft;
                icon.localPosition = position;
            }

            float distanceRight = videoAnimation.DistanceRight * e.FadeValue;
            for (int i = videoAnimation.SplitIndex; i < IconCount; i++)
            {
                RectTransform icon = icons[i].RectTransform;
                
                Vector3 position = icon.localPosition;
                position.x = videoAnimation.IconPosition + (iconSize + iconSpacing) * i + distanceRight;
                icon.localPosition = position;
            }

            // Animate icons container
            float contentLength = videoAnimation.ContentLength * e.FadeValue;
            Vector2 size = iconsContainerTransform.sizeDelta;
            size.x = videoAnimation.ContentStart + contentLength;
            iconsContainerTransform.sizeDelta = size;

            // Animate video bar
            float barWidth = videoBarTransform.sizeDelta.x * e.FadeValue;
            size = videoBarMask.sizeDelta;
            size.x = videoAnimation.VideoStart + barWidth;
            videoBarMask.sizeDelta = size;
            // The video bar fades in step with its mask widening.
            videoBarGroup.alpha = e.FadeValue;

            // Layout and snapping come back only once the fade is fully out, because until then
            // icon positions are still written by hand.
            if (e.FadeState == FadeState.FadedOut)
            {
                // Restore scrolling
                iconGroupTransform.GetComponent<ContentSizeFitter>().enabled = true;
                iconGroupTransform.GetComponent<HorizontalLayoutGroup>().enabled = true;
                snapScrollRect.enabled = true;
            }
        }

        /// <summary>
        /// Private, but reachable from the nested Icon class, which passes its PageIndex.
        /// </summary>
        private void OnIconClicked(int pageIndex)
        {
            Log.Debug("OnIconClicked: " + pageIndex);

            if (Controller != null)
            {
                var args = new IconEventArgs();
                args.IconIndex = pageIndex;
                Controller.RaiseIconClickedEvent(args);
            }
        }

        public void OnFirstPageClicked()
        {
            Log.Debug("OnFirstPageClicked");

            if (Controller != null)
            {
                Controller.RaiseFirstPageClickedEvent();
            }
        }

        public void OnLastPageClicked()
        {
            Log.Debug("OnLastPageClicked");

            if (Controller != null)
            {
                Controller.RaiseLastPageClickedEvent();
            }
        }

        public void OnPlayVideoClicked()
        {
            Log.Debug("OnPlayVideoClicked");

            if (Controller != null)
            {
                Controller.RaisePlayVideoClickedEvent();
            }
        }

        public void OnFullscreenClicked()
        {
            Log.Debug("OnFullscreenClicked");

            if (Controller != null)
            {
                Controller.RaiseFullscreenClickedEvent();
            }
        }

        private void OnVideoBookmarkClicked(int bookmarkIndex)
        {
            Log.Debug("OnVideoBookmarkClicked: " + bookmarkIndex);

            if (Controller != null)
            {
                // bookmarkIndex indexes videoBookmarks directly; the event carries the time values
                // last set by SetVideoBookmarks.
                VideoBookmark bookmark = videoBookmarks[bookmarkIndex];

                var args = new VideoBookmarkEventArgs();
                args.BookmarkIndex = bookmark.BookmarkIndex;
                args.Time = bookmark.Time;
                args.NormalizedTime = bookmark.NormalizedTime;
                Controller.RaiseVideoBookmarkEvent(args);
            }
        }

        /// <summary>
        /// The slider's own event arguments are passed on unchanged.
        /// </summary>
        private void HandleVideoSliderChanged(object sender, SliderEventArgs e)
        {
            Log.Debug("HandleVideoSliderChanged");

            if (Controller != null)
            {
                Controller.RaiseVideoSliderChangedEvent(e);
            }
        }

        [SerializeField]
        private Sprite spriteIconActive;

        [SerializeField]
        private Sprite spriteIconInActive;

        [SerializeField]
        private RectTransform iconsContainerTransform;

        [SerializeField]
        private RectTransform iconGroupTransform;

        [SerializeField]
        private SnapScrollRect snapScrollRect;

        [SerializeField]
        private GameObject iconTemplate;

        [SerializeField]
        private float iconSpacing;

        [SerializeField]
        private RectTransform firstIconButton;

        [SerializeField]
        private RectTransform lastIconButton;

        [SerializeField]
        private RectTransform videoSpacingDotLeft;

        [SerializeField]
        private RectTransform videoSpacingDotRight;

        [SerializeField]
        private RectTransform videoBarMask;

        [SerializeField]
        private RectTransform videoBarTransform;

        [SerializeField]
        private CanvasGroup videoBarGroup;

        [SerializeField]
        private ProgressSlider videoProgressSlider;

        [SerializeField]
        private Image videoBarPlayIcon;

        [SerializeField]
        private Image videoBarPauseIcon;

        [SerializeField]
        private RectTransform videoBookmarksTransform;

        [SerializeField]
        private RawImage backgroundImage;

        [SerializeField]
        private CanvasGroup canvasGroupBackground;

        [SerializeField]
        private GuiSlider guiSlider;
        
        private List<Icon> icons;
        /// <summary>
        /// Starts at 0 and always names a position inside icons, active or not.
        /// </summary>
        private int activeIconIndex;
        private Fader fader;
        private VideoAnimation videoAnimation;
        /// <summary>
        /// Container width from the editor, taken in Awake.
        /// </summary>
        private float containerMaxSize;
        private List<VideoBookmark> videoBookmarks;
        /// <summary>
        /// Current tweened background alpha, driven by Show and Hide through SetValue.
        /// </summary>
        private float value;

        /// <summary>
        /// Per-icon view data. Its click handler reports PageIndex back to the owning behaviour.
        /// </summary>
        private class Icon
        {
            public Icon(Sprite active, Sprite inactive)
            {
                this.active = active;
                this.inactive = inactive;
            }

            public int PageIndex
            {
                get;
                set;
            }

            public RectTransform RectTransform
            {
                get;
                set;
            }

            public Image Image
            {
                get;
                set;
            }

            public Text Label
            {
                get;
                set;
            }

            public FooterBarBehaviour FooterMenuBehaviour
            {
                get;
                set;
            }

            public void HandleIconClicked()
            {
                FooterMenuBehaviour.OnIconClicked(PageIndex);
            }

            /// <summary>
            /// The background colour is reset to the inactive colour in both states; only the
            /// sprite and label colour differ. The label is dark on the active sprite and white
            /// otherwise.
            /// </summary>
            public void SetActive(bool b)
            {
                Image.color = Constants.BackgroundColorInActive;
                Image.sprite = b ? active : inactive;
                Label.color = b ? new Color(0.1f, 0.1f, 0.1f) : Color.white;
            }
            
            private Sprite inactive;
            private Sprite active;
        }

        /// <summary>
        /// Values taken when the video bar starts opening from fully closed; HandleVideoBarFade
        /// scales them by the fade value.
        /// </summary>
        private class VideoAnimation
        {
            public int SplitIndex
            {
                get;
                set;
            }

            public float IconPosition
            {
                get;
                set;
            }
            
            public float DistanceLeft
            {
                get;
                set;
            }
            
            public float DistanceRight
            {
                get;
                set;
            }
            
            public float ContentStart
            {
                get;
                set;
            }

            public float VideoStart
            {
                get;
                set;
            }

            public float ContentLength
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Per-bookmark view data. Time and NormalizedTime are refreshed on each SetVideoBookmarks
        /// call and sent with the click event.
        /// </summary>
        private class VideoBookmark
        {
            public int BookmarkIndex
            {
                get;
                set;
            }

            public RectTransform RectTransform
            {
                get;
                set;
            }

            public Image Image
            {
                get;
                set;
            }

            public Text Label
            {
                get;
                set;
            }

            public float Time
            {
                get;
                set;
            }

            public float NormalizedTime
            {
                get;
                set;
            }

            public FooterBarBehaviour FooterMenuBehaviour
            {
                get;
                set;
            }

            public void HandleBookmarkClicked()
            {
                FooterMenuBehaviour.OnVideoBookmarkClicked(BookmarkIndex);
            }
        }
    }
}
