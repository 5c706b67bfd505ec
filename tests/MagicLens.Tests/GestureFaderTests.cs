/*
 * Exercises three UI pieces through EngineHost: a Fader's per-frame fade events, the routing of
 * drags and pinches from NativeInputController to the nearest gesture handler above the touched
 * object, and SnapScrollRect's page snapping. Each test resets EngineHost first, so objects and
 * frame timing from earlier tests do not carry over. The objects are built in code, then frames,
 * drags or pinches are driven. Results are compared as event lists or values, and GestureRecorder
 * turns each gesture callback into one string so that a whole gesture can be checked in one
 * assertion.
 */
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.UI;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.ObjectFader;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace MagicLens.Tests
{
    public class GestureFaderTests
    {
        /// <summary>
        /// Empty component whose only use here is as the MonoBehaviour passed to
        /// UnityProvider.Create.
        /// </summary>
        private class Owner : MonoBehaviour
        {
        }

        /// <summary>
        /// Placed on the handler object, it records every drag and zoom callback it receives, in
        /// arrival order.
        /// </summary>
        public class GestureRecorder : MonoBehaviour, IDragGestureHandler, IZoomGestureHandler
        {
            public readonly List<string> events = new List<string>();

            public void OnDrag(DragEventData eventData)
            {
                // Format is the state as its integer value, then the pointer's x delta in screen
                // pixels, then LocalDelta.x; for example, "drag 1 30 15" is a move of 30 pixels
                // that becomes 15 under a parent scaled by 2.
                events.Add("drag " + (int)eventData.State + " " + eventData.PointerEvent.delta.x + " " + eventData.LocalDelta.x);
            }

            public void OnZoom(ZoomEventData eventData)
            {
                // Format is the state as its integer value, the zoom factor and whether the
                // gesture counted as a pan.
                events.Add("zoom " + (int)eventData.State + " " + eventData.ZoomFactor + " " + eventData.IsPan);
            }
        }

        /// <summary>
        /// Each call makes a new "Setup" GameObject to host the provider, so every Fader or
        /// controller gets its own.
        /// </summary>
        private static IUnityProvider CreateProvider()
        {
            return UnityProvider.Create(new GameObject("Setup").AddComponent<Owner>());
        }

        private static RectTransform AddUI(string name, Transform parent)
        {
            // The GameObject is created with a RectTransform, so this cast holds.
            RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            // worldPositionStays false keeps the local position and scale as set, so a parent's
            // scale is not undone on the child.
            rect.SetParent(parent, false);
            return rect;
        }

        /// <summary>A fade-in runs from its value to 1 over its duration (one event per frame, FadingIn, the last
        /// FadedIn, then the callback); a fade-out runs back to 0 and ends FadedOut, even when already there.</summary>
        [Fact]
        public void FadeRunsToItsEndValueOverItsDurationWithStateEvents()
        {
            EngineHost.Reset();
            Fader fader = Fader.Create(CreateProvider());
            var events = new List<FadeEventArgs>();
            int done = 0;
            fader.FadeInEvent += (sender, e) => events.Add(e);
            fader.FadeOutEvent += (sender, e) => events.Add(e);
            // A new fader starts fully faded out.
            Assert.Equal(FadeState.FadedOut, fader.FadeState);

            fader.FadeIn(0.5f, () => done++);
            Assert.Equal(FadeState.FadingIn, fader.FadeState);
            // Half the frames of the fade give half the value: 15 of the 30 frames that the
            // 0.5-second fade-in takes leave it at 0.5, still FadingIn, with the callback not yet
            // run.
            EngineHost.RunFrames(15);
            Assert.Equal(15, events.Count);
            Assert.Equal(0.5f, fader.FadeValue, 3);
            Assert.All(events, e => Assert.Equal(FadeState.FadingIn, e.FadeState));
            Assert.Equal(0, done);

            // Twenty more frames add only 15 events, because events stop once the value reaches 1;
            // that thirtieth event carries FadedIn and 1, and the callback runs once.
            EngineHost.RunFrames(20);
            Assert.Equal(30, events.Count);
            Assert.Equal(FadeState.FadedIn, events[29].FadeState);
            Assert.Equal(1f, events[29].FadeValue);
            Assert.Equal(FadeState.FadedIn, fader.FadeState);
            Assert.Equal(1, done);

            events.Clear();
            // Setting the value to 0.5 first means the 1-second fade-out covers only half the
            // range, which again takes 30 events; only the last one is FadedOut with value 0.
            fader.SetFaderValue(FadeState.CUSTOMOUT, 0.5f);
            fader.FadeOut(1f);
            EngineHost.RunFrames(40);
            Assert.Equal(30, events.Count);
            Assert.Equal(FadeState.FadingOut, events[28].FadeState);
            Assert.Equal(FadeState.FadedOut, events[29].FadeState);
            Assert.Equal(0f, events[29].FadeValue);

            events.Clear();
            // Fading out when already at 0 still raises exactly one FadedOut event on the next
            // step.
            fader.FadeOut(1f);
            EngineHost.Step();
            Assert.Single(events);
            Assert.Equal(FadeState.FadedOut, events[0].FadeState);
        }

        /// <summary>A drag and a pinch on a child reach the nearest handler up its parents through the
        /// NativeInputController: Start on touch-down, Move..., End, with the finger's delta (in the handler's parent space for
        /// LocalDelta) and the pinch's zoom factor.</summary>
        [Fact]
        public void DragAndPinchReachTheGestureHandlersWithStatesAndDeltas()
        {
            EngineHost.Reset();
            new GameObject("EventSystem", typeof(EventSystem));
            // The controller is not kept in a variable; the gesture assertions below depend on it
            // routing input from this point on.
            new NativeInputController(CreateProvider());
            GameObject canvas = new GameObject("Canvas", typeof(Canvas));
            RectTransform scaled = AddUI("Scaled", canvas.transform);
            // A scale of 2 on the handler's parent halves LocalDelta against the pointer delta.
            scaled.localScale = new Vector3(2f, 2f, 1f);
            RectTransform panel = AddUI("Panel", scaled);
            AddUI("Child", panel);
            // The recorder sits on Panel while gestures target Child, so the handler must be found
            // by walking up the child's parents.
            GestureRecorder recorder = panel.gameObject.AddComponent<GestureRecorder>();
            // One step lets the new objects set up before any input arrives.
            EngineHost.Step();

            Assert.True(EngineHost.Drag("Canvas/Scaled/Panel/Child", new Vector2(120f, 0f), 4));
            // 120 pixels in 4 moves gives 30 per move (15 in the scaled parent space); the start
            // (0) and end (2) events carry zero deltas.
            Assert.Equal(new[] { "drag 0 0 0", "drag 1 30 15", "drag 1 30 15", "drag 1 30 15", "drag 1 30 15", "drag 2 0 0" }, recorder.events);

            recorder.events.Clear();
            Assert.True(EngineHost.Pinch("Canvas/Scaled/Panel/Child", 2f, 4));
            // Pinching to 2 in 4 steps raises the factor by 0.25 per move; the end event repeats
            // the final factor of 2.
            Assert.Equal(new[] { "zoom 0 1 False", "zoom 1 1.25 False", "zoom 1 1.5 False", "zoom 1 1.75 False",
                "zoom 1 2 False", "zoom 2 2 False" }, recorder.events);
            // The state names are aliases: Began equals BEGIN and Stop equals ENDED.
            Assert.Equal(GestureState.Began, GestureState.BEGIN);
            Assert.Equal(GestureState.Stop, GestureState.ENDED);
        }

        /// <summary>Three pages of 400 pixels in a 400-pixel view: a drag released past the middle of a page snaps
        /// to the next one and reports it (also as a gesture); SetPage reports without the gesture event.</summary>
        [Fact]
        public void PagedScrollRectSnapsToTheNearestPageAndReportsPageChanges()
        {
            EngineHost.Reset();
            EngineHost.SetScreen(800, 600, 96f);
            new GameObject("EventSystem", typeof(EventSystem));
            GameObject canvas = new GameObject("Canvas", typeof(Canvas));
            RectTransform view = AddUI("Scroll", canvas.transform);
            // The 400-pixel-wide view shows one page at a time.
            view.sizeDelta = new Vector2(400f, 300f);
            RectTransform content = AddUI("Content", view);
            // Content is anchored to the view's left edge and stretched to its height; a width of
            // 1200 holds three 400-pixel pages.
            content.anchorMin = new Vector2(0f, 0f);
            content.anchorMax = new Vector2(0f, 1f);
            content.pivot = new Vector2(0f, 0.5f);
            content.sizeDelta = new Vector2(1200f, 0f);
            SnapScrollRect scroll = view.gameObject.AddComponent<SnapScrollRect>();
            scroll.content = content;
            scroll.vertical = false;
            var events = new List<string>();
            // Both handlers read CurrentPageIndex when they are raised, so each string shows the
            // page at the time of its event.
            scroll.PageChangedEvent += (sender, e) => events.Add("page " + scroll.CurrentPageIndex);
            scroll.PageChangedWithGestureEvent += (sender, e) => events.Add("gesture " + scroll.CurrentPageIndex);
            // Three pages, starting on page 0.
            scroll.Initialize(3, 0);
            EngineHost.Step();

            // Dragging 300 pixels left passes the 200-pixel middle of page 0, so release snaps to
            // page 1; half a second lets the snap finish.
            Assert.True(EngineHost.Drag("Canvas/Scroll", new Vector2(-300f, 0f), 5));
            EngineHost.RunFor(0.5f);
            Assert.Equal(new[] { "page 1", "gesture 1" }, events);
            Assert.Equal(1, scroll.CurrentPageIndex);
            // The scrollable range is 1200 - 400 = 800, so page 1 at 400 pixels is a normalized
            // position of 0.5 and content x of -400.
            Assert.Equal(0.5f, scroll.horizontalNormalizedPosition, 2);
            Assert.Equal(-400f, content.anchoredPosition.x, 1);

            events.Clear();
            // Setting the page in code raises only PageChangedEvent; page 2 at 800/800 gives a
            // normalized position of 1.
            scroll.SetPage(2, true);
            Assert.Equal(new[] { "page 2" }, events);
            Assert.Equal(1f, scroll.horizontalNormalizedPosition, 2);

            // With IsInteractive off, the drag is still delivered (Drag returns true), but neither
            // the page nor the position moves.
            scroll.IsInteractive = false;
            Assert.True(EngineHost.Drag("Canvas/Scroll", new Vector2(300f, 0f), 5));
            EngineHost.RunFor(0.5f);
            Assert.Equal(2, scroll.CurrentPageIndex);
            Assert.Equal(1f, scroll.horizontalNormalizedPosition, 2);
        }
    }
}
