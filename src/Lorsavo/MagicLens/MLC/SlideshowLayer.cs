/*
 * Shows a slideshow as a horizontally scrolled row of pages inside a layer stack, and owns the
 * footer, header and view-menu controllers while it is visible. Show subscribes to transition,
 * zoom and click events, pushes the layer, builds the pages with SetContent, pushes the bar
 * controllers and then selects a page with SetPage. Swipes, footer buttons and arrow keys all
 * change pages through SetPage, which raises PageVisibilityChangedEvent for the old page and the
 * new one. The handler for that event starts or stops the page's video. Teardown runs in two
 * stages: OnFadeOutNoReturn releases the bar controllers, and OnFadeOutEnd destroys the pages and
 * removes the subscriptions made in Show. The camera projection is rebuilt from transitionMatrix
 * and zoomMatrix.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Experience.ObjectFader;
using Lorsavo.MagicLens.Experience.UI;
using Lorsavo.MagicLens.MLC.UI;
using UnityEngine;
using UnityEngine.UI;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;
using LoggerFactory = Lorsavo.MagicLens.Core.Logger.LoggerFactory;
using Lorsavo.MagicLens.Core.MLLayerStack;
using UnityEngine.Video;
using Lorsavo.MagicLens.Core.UI.VideoPlayer;

namespace Lorsavo.MagicLens.MLC
{
	public class SlideshowLayer : MLLayerBase
	{
		protected SlideshowBehaviour slideShowBehaviour;
		/// <summary>
		/// Index into pages, or -1 when no page is selected, as before the first SetPage or after
		/// Clear. Every handler that indexes pages checks it against the list bounds first.
		/// </summary>
		private int pageCurrent = -1;
		/// <summary>
		/// True while the header and footer are shown. ToggleFullscreen flips it, and Show resets
		/// it to true.
		/// </summary>
		private bool headerVisible = true;
		/// <summary>
		/// Holds the built pages in the same order as currentSlideshow.SlideshowPages after
		/// SetContent, so pageCurrent indexes both.
		/// </summary>
		private readonly List<SlideshowPage> pages = new List<SlideshowPage>();
		private Material backgroundMaterial;
		private IFooterBarController footerController;
		private IHeaderBarController headerController;
		private IViewMenuController viewMenuController;
		[Inject]
		protected IMagicLensSetup setup;
		[Inject]
		protected LayerStackManager layerStackManager;
		[Inject]
		protected IUnityProvider unityProvider;
		/// <summary>
		/// UpdateProjectionMatrices multiplies these into the camera projection; identity leaves
		/// the default projection unchanged.
		/// </summary>
		private Matrix4x4 transitionMatrix = Matrix4x4.identity;
		private Matrix4x4 zoomMatrix = Matrix4x4.identity;
		/// <summary>
		/// Keeps the last zoom from the zoom behaviour, so HandleFadingOutUpdate can interpolate
		/// between it and identity while zoomMatrix changes.
		/// </summary>
		private Matrix4x4 prevZoomMatrix = Matrix4x4.identity;
		private Slideshow currentSlideshow;
		/// <summary>
		/// Its fade-in and fade-out events drive FullscreenColorTransition step by step.
		/// </summary>
		private Fader fullscreenFader;

		public event Action<object, int, bool> PageVisibilityChangedEvent;

		/// <summary>
		/// Both CurrentPage and PageNo return pageCurrent, so either one reads -1 when no page is
		/// selected.
		/// </summary>
		public int CurrentPage
		{
			get { return pageCurrent; }
		}

		public override void InitializeLayer(Core.MLLayerStack.MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
		{
			// The cast comes before the base call, so slideShowBehaviour is already set if the
			// base calls the overrides SetupTransition or SetupUnityLayers, which read it. It
			// throws if baseBehaviour is not a SlideshowBehaviour.
			slideShowBehaviour = (SlideshowBehaviour)baseBehaviour;
			base.InitializeLayer(layerStack, baseBehaviour);
			// The [Inject] fields are not assigned anywhere else in this class. BuildUp must
			// therefore run before unityProvider is used just below.
			IoCContainer.Instance.BuildUp(this);

			slideShowBehaviour.SnapScrollRect.PageChangedWithGestureEvent += HandleSnapScrollRect_PageChangedEvent;
			slideShowBehaviour.ZoomGestureDispatcher.AddGestureReceiver((int)GestureDispatcher.GestureType.SingleTap, slideShowBehaviour.CameraZoomBehaviour);
			SlideshowPageItemVideoBuilder.VideoMask = slideShowBehaviour.SpriteMaskVideo;

			fullscreenFader = Fader.Create(unityProvider);
			fullscreenFader.FadeInEvent -= HandleFullscreenFadeIn;
			fullscreenFader.FadeInEvent += HandleFullscreenFadeIn;
			fullscreenFader.FadeOutEvent -= HandleFullscreenFadeOut;
			fullscreenFader.FadeOutEvent += HandleFullscreenFadeOut;

			FadeInStartEvent += HandleLayerFadeInStart;
			FadeOutStartEvent += HandleLayerFadeOutStart;

			// Runs every frame: it keeps the footer video slider in sync and handles the arrow
			// keys.
			unityProvider.UpdateEvent += HandleunityProvider_UpdateEvent;
			unityProvider.ScreenChangedEvent += unityProvider_ScreenChangedEvent;
		}

		public override void SetBackground(Texture background, float alpha, Color color)
		{
			if (backgroundMaterial == null)
			{
				// Copies the image's material once and reuses the copy, so setting _Mix and
				// _BackgroundTex changes only this image and not the shared material.
				backgroundMaterial = UnityEngine.Object.Instantiate(slideShowBehaviour.BackgroundImage.material);
				slideShowBehaviour.BackgroundImage.material = backgroundMaterial;
			}
			backgroundMaterial.SetFloat("_Mix", alpha);
			backgroundMaterial.SetTexture("_BackgroundTex", background);
			slideShowBehaviour.BackgroundImage.color = color;
		}

        protected override IMLLayerTransition SetupTransition()
		{
			return slideShowBehaviour.Transition;
		}

		protected override void SetupUnityLayers()
		{
			unityLayers = layerStack.AcquireUnityLayers(1);
			SetupUnityLayers(Cameras[0], slideShowBehaviour.gameObject, unityLayers[0], true);
		}

		/// <summary>
		/// Returns true only when ZoomFactor is at least 1. For example, 1.0 or 2.5 gives true and
		/// 0.8 gives false.
		/// </summary>
		public override bool OnZoom(ZoomEventData eventData)
		{
			if (eventData.ZoomFactor >= 1.0f)
			{
				Debug.Log("Layer zooming...state = " + eventData.State + " frameCnt: " + Time.frameCount);
				return true;
			}
			return false;
		}

		public int PageNo
		{
			get { return pageCurrent; }
		}

		public Slideshow Slideshow
		{
			get { return currentSlideshow; }
		}

		private Vector2 pageSize
		{
			// Pages use fixed GUI dimensions, not the screen size. UpdateCurrentResolution sizes
			// the content to this width times the page count.
			get { return new Vector2(Constants.GuiWidth, Constants.GuiHeight); }
		}

		public int HandleFadingOut { get; private set; }

		/// <summary>
		/// The manager calls this for each layer when an item finishes loading. With a null item,
		/// page completeness and the footer are still refreshed.
		/// </summary>
		public void UpdateLoadableItem(SlideshowPageItemLoadable loadableItem)
		{
			if (loadableItem != null)
				loadableItem.Builder.UpdateItem();

			UpdatePageCompleteStatus();
			UpdateFooterStatus();
		}

		public void Show(Slideshow slideshow, int page)
		{
			// Each handler is removed before it is added, so repeated Show calls keep exactly one
			// subscription instead of stacking handlers.
			slideShowBehaviour.Transition.ProjectionTransitionUpdateEvent -= HandleProjectionTransitionUpdate;
			slideShowBehaviour.Transition.ProjectionTransitionUpdateEvent += HandleProjectionTransitionUpdate;
			slideShowBehaviour.CameraZoomBehaviour.ZoomChangedEvent -= HandleZoomUpdate;
			slideShowBehaviour.CameraZoomBehaviour.ZoomChangedEvent += HandleZoomUpdate;
			slideShowBehaviour.ToggleInputOnClick.EventClicked -= HandleCanvasClick;
			slideShowBehaviour.ToggleInputOnClick.EventClicked += HandleCanvasClick;

			// Clears any transition or zoom left from an earlier showing, so the first projection
			// update starts from the default projection.
			transitionMatrix = Matrix4x4.identity;
			zoomMatrix = Matrix4x4.identity;
			headerVisible = true;

			FadingOutEvent -= HandleFadingOutUpdate;
			FadingOutEvent += HandleFadingOutUpdate;

			layerStack.Push(this);

			// HideInternal sets these controllers back to null. Each Show after a hide therefore
			// acquires fresh controllers and subscribes to them once.
			if (footerController == null)
			{
				footerController = setup.MagicLensApp.Footer.AcquireFooterController();
				footerController.FirstPageClickedEvent += HandleFirstPageClickedEvent;
				footerController.IconClickedEvent += HandleIconClickedEvent;
				footerController.LastPageClickedEvent += HandleLastPageClickedEvent;
				footerController.PlayVideoClickedEvent += HandlePlayVideoClickedEvent;
				footerController.VideoSliderChangedEvent += HandleVideoSliderChangedEvent;
				footerController.VideoBookmarkEvent += HandleVideoBookmarkEvent;
			}
			if (headerController == null)
			{
				headerController = setup.MagicLensApp.Header.AcquireHeaderController();
				headerController.PathItemClickedEvent += HandlePathItemUpClickedEvent;
				headerController.HideTrackerButton();
				headerController.HideViewMenuButton();
			}
			if (viewMenuController == null)
			{
				viewMenuController = setup.MagicLensApp.ViewMenu.AcquireViewMenuController();
			}

			// Must run before SetPage, because SetPage clamps the requested page against
			// pages.Count, and must run before the footer is initialised with the page count.
			SetContent(slideshow);

			setup.MagicLensApp.Footer.Push(footerController);
			setup.MagicLensApp.Header.Push(headerController);
			setup.MagicLensApp.ViewMenu.Push(viewMenuController);
			headerController.PushPath(slideshow.Name);
			footerController.Initialize(slideshow.SlideshowPages.Count);
			footerController.Show();
			viewMenuController.SetMenu(null, null);

			PageVisibilityChangedEvent -= HandlePageVisibilityChangedEvent;
			PageVisibilityChangedEvent += HandlePageVisibilityChangedEvent;

			SetPage(page);
			// Runs after SetPage, so the newly selected page can auto-play its video if the page
			// is already complete.
			UpdatePageCompleteStatus();
		}

		public void Hide()
		{
			// Only pops the layer. Releasing the controllers and destroying the pages happen in
			// OnFadeOutNoReturn and OnFadeOutEnd.
			layerStack.Pop(this);
		}

		public void Clear()
		{
			// Destroys each page's objects under ContentParent. Resetting pageCurrent to -1 makes
			// the bounds checks in the handlers skip until a page is set again.
			foreach (SlideshowPage page in pages)
			{
				page.Builder.DestroyPage(slideShowBehaviour.ContentParent);
			}
			pages.Clear();
			pageCurrent = -1;
		}

		public void SetPage(int page)
		{
			// Out-of-range requests snap to the nearest page. For example, with 4 pages,
			// SetPage(7) selects 3 and SetPage(-2) selects 0.
			page = Mathf.Clamp(page, 0, pages.Count - 1);
            Log.Info("SetPage: " + page);

			// The previous page is hidden first, so its video stops before the new page's video
			// starts. This step is skipped when no page was selected.
			if (pageCurrent >= 0)
			{
				OnPageVisibilityChanged(pageCurrent, false);
			}

			pageCurrent = page;
			// pageCurrent is set before scrolling. If the scroll rect reports this page back,
			// HandleSnapScrollRect_PageChangedEvent sees an equal index and does nothing.
			slideShowBehaviour.SnapScrollRect.ScrollToPage(page);

			if (footerController != null)
			{
				footerController.ScrollToIcon(page);
			}

			OnPageVisibilityChanged(pageCurrent, true);
			UpdateFooterStatus();
			// Every page change starts the new page unzoomed.
			slideShowBehaviour.CameraZoomBehaviour.ResetZoom();
		}

		private void HandleFullscreenFadeOut(object sender, FadeEventArgs e)
		{
			// Each fade step passes its value to the colour transition; TransitionEnd is called
			// only once the fade reaches its final state.
			slideShowBehaviour.FullscreenColorTransition.UpdateTransition(e.FadeValue, false);
			if (e.FadeState == FadeState.FadedOut)
			{
				slideShowBehaviour.FullscreenColorTransition.TransitionEnd(false);
			}
		}

		private void HandleFullscreenFadeIn(object sender, FadeEventArgs e)
		{
			slideShowBehaviour.FullscreenColorTransition.UpdateTransition(e.FadeValue, true);
			if (e.FadeState == FadeState.FadedIn)
			{
				slideShowBehaviour.FullscreenColorTransition.TransitionEnd(true);
			}
		}

		private void HandleSnapScrollRect_PageChangedEvent(object sender, System.EventArgs e)
		{
			// Ignores an unchanged index and any index the scroll rect reports outside the built
			// pages.
			if (pageCurrent != slideShowBehaviour.SnapScrollRect.CurrentPageIndex &&
				slideShowBehaviour.SnapScrollRect.CurrentPageIndex >= 0 &&
				slideShowBehaviour.SnapScrollRect.CurrentPageIndex < pages.Count)
			{
				SetPage(slideShowBehaviour.SnapScrollRect.CurrentPageIndex);
			}
		}

		private void HandleFirstPageClickedEvent(object sender, EventArgs e)
		{
			SetPage(0);
		}

		private void HandleIconClickedEvent(object sender, IconEventArgs e)
		{
			SetPage(e.IconIndex);
		}

		private void HandleLastPageClickedEvent(object sender, EventArgs e)
		{
			if (currentSlideshow != null)
			{
				SetPage(currentSlideshow.SlideshowPages.Count - 1);
			}
		}

		private void HandlePathItemUpClickedEvent(object sender, HeaderItemArgs e)
		{
			Hide();
		}

		private void HandlePlayVideoClickedEvent(object sender, EventArgs e)
		{
			// A -1 or stale index returns early, as do pages without a video or whose player is
			// not created yet.
			if (pageCurrent < 0 || pageCurrent >= pages.Count) { return; }

			var controller = pages[pageCurrent].Controller;
			if (!controller.HasVideoItem()) { return; }

			if (controller.GetVideoPlayer() == null) { return; }

			controller.GetVideoPlayer().PlayOrPause();
		}

		private void HandleVideoSliderChangedEvent(object sender, SliderEventArgs sliderArgs)
		{
			if (pageCurrent < 0 || pageCurrent >= pages.Count) { return; }

			var controller = pages[pageCurrent].Controller;
			if (!controller.HasVideoItem()) { return; }

			if (controller.GetVideoPlayer() == null) { return; }

			controller.HandleVideoSliderChanged(sliderArgs);
		}

		private void HandleVideoPlayedToEndEvent(object sender, EventArgs e)
		{
			// This handler is only attached to players in ResetVideoPlayer, so sender is the
			// player. A video that does not loop pauses and rewinds to the start when it ends.
			var videoPlayer = (IVideoPlayer)sender;
			if (!videoPlayer.IsLooping)
			{
				videoPlayer.Pause();
				videoPlayer.SeekTo(0);
			}
		}

		private void HandleVideoBookmarkEvent(object sender, VideoBookmarkEventArgs bookmarkArgs)
		{
			if (pageCurrent < 0 || pageCurrent >= pages.Count) { return; }

			var controller = pages[pageCurrent].Controller;
			controller.SetVideoPosition(bookmarkArgs.Time);
		}

		private void HandleunityProvider_UpdateEvent()
		{
			// The slider gets Position / Duration clamped to 0..1; for example, 30 of 120 seconds
			// gives 0.25. No player or a zero duration gives 0, so nothing is divided by zero.
			if (pageCurrent >= 0 && pageCurrent < pages.Count)
			{
				var controller = pages[pageCurrent].Controller;
				if (controller.HasVideoItem())
				{
					if (footerController != null)
					{
						var videoPlayer = controller.GetVideoPlayer();
						var pos = 0f;
						if (videoPlayer != null && videoPlayer.Duration > 0)
						{
							pos = Mathf.Clamp01(videoPlayer.Position / videoPlayer.Duration);
						}
						footerController.SetVideoSlider(pos);
					}
				}
			}

			// The arrow keys move one page at a time, and the bounds checks stop them from going
			// past the first or last page.
			if (Input.GetKeyDown(KeyCode.RightArrow) && CurrentPage < pages.Count - 1)
			{
				SetPage(CurrentPage + 1);
			}

			if (Input.GetKeyDown(KeyCode.LeftArrow) && CurrentPage > 0)
			{
				SetPage(CurrentPage - 1);
			}
		}

		private void unityProvider_ScreenChangedEvent(object sender, ScreenEventArgs e)
		{
			UpdateCurrentResolution();
		}

		private void HandleZoomUpdate(object sender, ZoomChangedEventArgs e)
		{
			zoomMatrix = e.TRSMatrix;
			// Stored so the fade-out interpolation can start from the zoom the user last had.
			prevZoomMatrix = zoomMatrix;
			UpdateProjectionMatrices();
		}

		private void HandleOnVideoPlayerAvailable(object sender, EventArgs e)
		{
			// Only page controllers are subscribed to this handler, in
			// HandlePageVisibilityChangedEvent. It removes itself, so it fires once per wait.
			var videoController = sender as ISlideshowPageController;
			videoController.OnVideoPlayerAvailableEvent -= HandleOnVideoPlayerAvailable;
			ResetVideoPlayer(videoController.GetVideoPlayer(), true);
		}

		private void ResetVideoPlayer(IVideoPlayer player, bool visible)
		{
			// Both subscriptions are removed first, so each branch leaves at most one handler
			// attached. A hidden player ends stopped and rewound, with no handlers attached.
			player.VideoPlayedToEndEvent -= HandleVideoPlayedToEndEvent;
			player.StatusChangedEvent -= HandleStatusChangedEvent;
			if (visible)
			{
				player.VideoPlayedToEndEvent += HandleVideoPlayedToEndEvent;
				player.StatusChangedEvent += HandleStatusChangedEvent;
				player.SeekTo(0);
				player.Play();
			}
			else
			{
				player.Stop();
				player.SeekTo(0);
			}
		}

		private void HandleStatusChangedEvent(object sender, EventArgs e)
		{
			UpdateVideoBarIcons();
		}

		private void HandlePageVisibilityChangedEvent(object sender, int pageIndex, bool visible)
		{
			// Three cases: if the page is visible but has no player yet, it waits for
			// OnVideoPlayerAvailableEvent. If a player exists, it is started or stopped. If the
			// page is hidden and has no player, only the pending wait is dropped.
			var page = pages[pageIndex];
			if (page.Controller.HasVideoItem())
			{
				// Dropping any earlier wait means a page hidden before its player appears will not
				// start playing later.
				page.Controller.OnVideoPlayerAvailableEvent -= HandleOnVideoPlayerAvailable;
				if (page.Controller.GetVideoPlayer() == null && visible)
				{
					// wait until the videoplayer becomes available before resetting
					page.Controller.OnVideoPlayerAvailableEvent += HandleOnVideoPlayerAvailable;
				}
				else if (page.Controller.GetVideoPlayer() != null)
				{
					ResetVideoPlayer(page.Controller.GetVideoPlayer(), visible);
				}
			}
		}

		private void HandleProjectionTransitionUpdate(object sender, ProjectionTransitionEventArgs e)
		{
			transitionMatrix = e.TRSMatrix;
			UpdateProjectionMatrices();
		}

		private void HandleFadingOutUpdate(object sender, MLLayerStack.LayerStackArgs e)
		{
			// A value of 0 gives identity and 1 gives prevZoomMatrix; for example, 0.5 lies
			// halfway between them.
			zoomMatrix = Matrix4x4Extension.Lerp(Matrix4x4.identity, prevZoomMatrix, e.value);
		}

		private void HandleCanvasClick(object sender, EventArgs e)
		{
			ToggleFullscreen();
		}

		private void ToggleFullscreen()
		{
			// The header and footer toggle only when both controllers exist, but the colour fade
			// below toggles either way.
			if (headerController != null && footerController != null)
			{
				if (headerVisible)
				{
					headerController.Hide();
					footerController.Hide();
                    setup.MagicLensApp.Menu.Hide();
				}
				else
				{
					headerController.Show();
					footerController.Show();
				}
				headerVisible = !headerVisible;
			}

			// The direction comes from the fader's current state, so a click during a fade-in
			// reverses it into a fade-out.
			if (fullscreenFader.FadeState == FadeState.FadedIn || fullscreenFader.FadeState == FadeState.FadingIn)
			{
				slideShowBehaviour.FullscreenColorTransition.TransitionStart(false);
				fullscreenFader.FadeOut(1, null);
			}
			else
			{
				slideShowBehaviour.FullscreenColorTransition.TransitionStart(true);
				fullscreenFader.FadeIn(1, null);
			}
		}

		/// <summary>
		/// Unsubscribes the footer and pops all three controllers, then nulls them so the next Show
		/// acquires and subscribes to new ones.
		/// </summary>
		private void HideInternal()
		{
			if (footerController != null)
			{
				footerController.FirstPageClickedEvent -= HandleFirstPageClickedEvent;
				footerController.IconClickedEvent -= HandleIconClickedEvent;
				footerController.LastPageClickedEvent -= HandleLastPageClickedEvent;
				footerController.PlayVideoClickedEvent -= HandlePlayVideoClickedEvent;
				footerController.VideoSliderChangedEvent -= HandleVideoSliderChangedEvent;
				footerController.VideoBookmarkEvent -= HandleVideoBookmarkEvent;
				setup.MagicLensApp.Footer.Pop(footerController);
				footerController = null;
			}

			if (headerController != null)
			{
				headerController.PopPath();
				setup.MagicLensApp.Header.Pop(headerController);
				headerController = null;
			}

			if (viewMenuController != null)
			{
				setup.MagicLensApp.ViewMenu.Pop(viewMenuController);
				viewMenuController = null;
			}
		}

		/// <summary>
		/// For example, if GuiWidth were 1024 with 5 pages, the content would be 5120 wide and each
		/// page's minWidth 1024. The page index is read before resizing and restored afterwards.
		/// </summary>
		private void UpdateCurrentResolution()
		{
			if (currentSlideshow != null)
			{
				int pageIndex = slideShowBehaviour.SnapScrollRect.CurrentPageIndex;
				slideShowBehaviour.ContentParent.GetComponent<RectTransform>().sizeDelta = new Vector2(pageSize.x * currentSlideshow.SlideshowPages.Count, pageSize.y);
				slideShowBehaviour.SnapScrollRect.GetComponent<RectTransform>().sizeDelta = pageSize;
				foreach (var page in slideShowBehaviour.ContentParent)
				{
					Transform trans = (Transform)page;
					var layoutElement = trans.GetComponent<LayoutElement>();
					layoutElement.minWidth = pageSize.x;
				}
				// The scroll rect is reinitialised with the new page count before the saved page
				// is set again.
				slideShowBehaviour.SnapScrollRect.Initialize(currentSlideshow.SlideshowPages.Count, 0);
				slideShowBehaviour.SnapScrollRect.SetPage(pageIndex, true);
				UpdateProjectionMatrices();
			}
		}

		private void HideInternalLate()
		{
			// Hides the current page first, stopping its video, before Clear destroys the pages
			// and resets pageCurrent.
			OnPageVisibilityChanged(pageCurrent, false);
			Clear();

			// Removes the subscriptions that Show added.
			slideShowBehaviour.Transition.ProjectionTransitionUpdateEvent -= HandleProjectionTransitionUpdate;
			slideShowBehaviour.CameraZoomBehaviour.ZoomChangedEvent -= HandleZoomUpdate;
			slideShowBehaviour.ToggleInputOnClick.EventClicked -= HandleCanvasClick;
			FadingOutEvent -= HandleFadingOutUpdate;
		}

		private void UpdateFooterStatus()
		{
			// The video bar appears only when the selected page's controller already has a player;
			// otherwise, or with no valid page, it is hidden.
			if (footerController != null)
			{
				if (pageCurrent >= 0 && pageCurrent < pages.Count)
				{
					var controller = pages[pageCurrent].Controller;
					if (controller.GetVideoPlayer() != null)
					{
						footerController.ShowVideoBar();
					}
					else
					{
						footerController.HideVideoBar();
					}
				}
				else
				{
					footerController.HideVideoBar();
				}
			}
		}

		private void UpdateVideoBarIcons()
		{
			// Called when a player's status changes; it refreshes the bookmark marks and the
			// play/pause icon for the current page only.
			if (footerController != null && pageCurrent >= 0 && pageCurrent < pages.Count)
			{
				var controller = pages[pageCurrent].Controller;
				if (controller.GetVideoPlayer() != null)
				{
					var videoPlayer = controller.GetVideoPlayer();
					footerController.SetVideoBookmarks(videoPlayer.Duration, controller.GetVideoBookmarks());
					footerController.SetVideoPlayIcon(videoPlayer.IsPlaying);
				}
			}
		}

		/// <summary>
		/// Create each page in slideshow.
		/// </summary>
		private void SetContent(Slideshow slideShow)
		{
			// Destroys the pages of any previous slideshow before building the new one.
			Clear();
			currentSlideshow = slideShow;

			for (int i = 0; i < slideShow.SlideshowPages.Count; i++)
			{
				SlideshowPage page = slideShow.SlideshowPages[i];
				page.Builder.CreatePage(slideShowBehaviour.ContentParent, pageSize, slideShowBehaviour.TemplatePageIncomplete);
				pages.Add(page);
			}
			// Runs after the pages are built, so their LayoutElements exist to be sized.
			UpdateCurrentResolution();
		}

		private void UpdatePageCompleteStatus()
		{
			// Completeness is refreshed for every page, but only a complete current page with a
			// video starts playing, and only if it is not already playing.
			for (int i = 0; i < pages.Count; i++)
			{
				var controller = pages[i].Controller;
				controller.UpdatePageCompleteStatus();
				if (i == pageCurrent && controller.GetCompleteStatus() && controller.HasVideoItem())
				{
					if (controller.GetVideoPlayer() != null && !controller.GetVideoPlayer().IsPlaying)
					{
						controller.GetVideoPlayer().Play();
					}
				}
			}
		}

		protected virtual void OnPageVisibilityChanged(int currentPageIndex, bool visible)
		{
			// Copying the delegate to a local means a handler removed between the null check and
			// the call cannot cause a null invocation.
			var handler = PageVisibilityChangedEvent;
			if (handler != null)
			{
				handler(this, currentPageIndex, visible);
			}
		}

		public override void OnFadeOutNoReturn()
		{
			base.OnFadeOutNoReturn();
			HideInternal();
		}

		public override void OnFadeOutEnd()
		{
			HideInternalLate();
			base.OnFadeOutEnd();
		}

		private void HandleLayerFadeInStart(object sender, MLLayerStack.LayerStackArgs e)
		{
			// A fade-in starts unzoomed, and its transition ends at full scale at the origin.
			slideShowBehaviour.CameraZoomBehaviour.SetZoom(1, Vector2.zero);
			slideShowBehaviour.Transition.EndScale = Vector2.one;
			slideShowBehaviour.Transition.EndPosition = Vector2.zero;
		}

		private void HandleLayerFadeOutStart(object sender, MLLayerStack.LayerStackArgs e)
		{
			// A fade-out transition ends at the current zoom centre, at full scale.
			Vector2 center = slideShowBehaviour.CameraZoomBehaviour.ZoomCenter;
			slideShowBehaviour.Transition.EndScale = Vector2.one;
			slideShowBehaviour.Transition.EndPosition = center;
		}

		private void UpdateProjectionMatrices()
		{
			// Each camera is reset to its default projection first, so the product is not applied
			// on top of an earlier result.
			foreach (Camera cam in slideShowBehaviour.Cameras)
			{
				ResetProjectionMatrix(cam);
			}

			// The product is built from camera 0's default projection and assigned to every
			// camera. Applied to a vector, the projection acts first, then the zoom, then the
			// transition.
			Matrix4x4 projectionMatrix = transitionMatrix * zoomMatrix * slideShowBehaviour.Cameras[0].projectionMatrix;
			foreach (Camera cam in slideShowBehaviour.Cameras)
			{
				cam.projectionMatrix = projectionMatrix;
			}
		}

		private void ResetProjectionMatrix(Camera camera)
		{
			camera.ResetProjectionMatrix();
		}
	}
}
