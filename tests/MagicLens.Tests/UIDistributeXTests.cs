/*
 * Checks two things: that UIDistributeX with a HorizontalLayoutGroup splits a bottom bar into
 * equal parts across the screen in landscape and in portrait, and that the host's simulated taps
 * and drags reach UI handlers as the other tests need. AssertSpread checks both the GUI-unit
 * widths and the pixel positions of each child. Recorder logs the pointer events a handler
 * receives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace MagicLens.Tests
{
    public class UIDistributeXTests
    {
        /// <summary>A main-menu bar under a canvas scaled to the GUI reference height (1536): UIDistributeX gives its
        /// children equal minimum widths and the HorizontalLayoutGroup spreads them across the whole screen.</summary>
        [Fact]
        public void SpreadsTheChildrenToEqualWidthAcrossTheScreen()
        {
            EngineHost.Reset();
            EngineHost.SetScreen(1920, 1080, 264f);
            GameObject canvas = new GameObject("Canvas", typeof(Canvas), typeof(CanvasScaler));
            CanvasScaler scaler = canvas.GetComponent<CanvasScaler>();
            // Scales by height only: the canvas is always 1536 GUI units high, so its width is
            // 1536 times the screen's aspect ratio.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(2048f, 1536f);
            scaler.matchWidthOrHeight = 1f;
            GameObject bar = new GameObject("Bar", typeof(RectTransform), typeof(HorizontalLayoutGroup));
            bar.transform.SetParent(canvas.transform, false);
            RectTransform barRect = (RectTransform)bar.transform;
            barRect.anchorMin = Vector2.zero;
            barRect.anchorMax = new Vector2(1f, 0f);
            // Anchored along the bottom edge across the full width, 200 units tall.
            barRect.sizeDelta = new Vector2(0f, 200f);
            List<RectTransform> items = new List<RectTransform>();
            for (int i = 0; i < 4; i++)
            {
                GameObject item = new GameObject("Item" + i, typeof(RectTransform));
                item.transform.SetParent(bar.transform, false);
                items.Add((RectTransform)item.transform);
            }
            UIDistributeX distribute = bar.AddComponent<UIDistributeX>();

            EngineHost.Step();
            // Landscape 1920x1080 gives 1536 × 1920 / 1080 ≈ 2730.67 units, so each of the four
            // items is ≈ 682.67 units and 480 px wide, starting at 0, 480, 960 and 1440 px.
            AssertSpread(distribute, items, 1536f * 1920f / 1080f, 1920f);

            EngineHost.SetScreen(1080, 1920, 264f);
            EngineHost.Step();
            // Portrait 1080x1920 gives 1536 × 1080 / 1920 = 864 units, so each item is 216 units
            // and 270 px wide.
            AssertSpread(distribute, items, 1536f * 1080f / 1920f, 1080f);
        }

        private static void AssertSpread(UIDistributeX distribute, List<RectTransform> items, float guiWidth, float screenWidth)
        {
            // Precision 2 compares to two decimal places, which the fractional widths need.
            Assert.Equal(guiWidth, distribute.width, 2);
            Vector3[] corners = new Vector3[4];
            for (int i = 0; i < items.Count; i++)
            {
                Assert.Equal(guiWidth / items.Count, items[i].rect.width, 2);
                items[i].GetWorldCorners(corners);
                // Corners 0 and 2 are the bottom-left and top-right world corners; on this canvas
                // they are compared with screen pixels.
                Assert.Equal(screenWidth * i / items.Count, corners[0].x, 2);
                Assert.Equal(screenWidth * (i + 1) / items.Count, corners[2].x, 2);
            }
        }

        /// <summary>
        /// Logs pointer events as strings; drag deltas are summed into dragged instead of being
        /// logged.
        /// </summary>
        public class Recorder : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
            IBeginDragHandler, IDragHandler, IEndDragHandler
        {
            public readonly List<string> events = new List<string>();
            public Vector2 dragged;

            public void OnPointerDown(PointerEventData eventData) { events.Add("down"); }
            public void OnPointerUp(PointerEventData eventData) { events.Add("up"); }
            public void OnPointerClick(PointerEventData eventData) { events.Add("click " + eventData.clickCount); }
            public void OnBeginDrag(PointerEventData eventData) { events.Add("begin"); }
            public void OnDrag(PointerEventData eventData) { dragged += eventData.delta; }
            public void OnEndDrag(PointerEventData eventData) { events.Add("end"); }
        }

        /// <summary>The input rules the jobs rest on: a tap bubbles up to the nearest handler (down, up, click);
        /// a drag reaches begin/drag/end with the deltas of the finger (released on the pressed handler, it also
        /// clicks, as in Unity).</summary>
        [Fact]
        public void TapReachesTheNearestParentHandlerAndDragReportsItsDelta()
        {
            EngineHost.Reset();
            new GameObject("EventSystem", typeof(EventSystem));
            GameObject canvas = new GameObject("Canvas", typeof(Canvas));
            // A handler on the canvas as well, to show that the tap stops at the nearest handler,
            // the panel's.
            Recorder outer = canvas.AddComponent<Recorder>();
            GameObject panel = new GameObject("Panel", typeof(RectTransform));
            panel.transform.SetParent(canvas.transform, false);
            Recorder handler = panel.AddComponent<Recorder>();
            GameObject leaf = new GameObject("Leaf", typeof(RectTransform), typeof(Text));
            leaf.transform.SetParent(panel.transform, false);
            // Inner has no handler or graphic of its own; a tap on it is expected to bubble up to
            // Panel.
            new GameObject("Inner", typeof(RectTransform)).transform.SetParent(leaf.transform, false);
            EngineHost.Step();

            Assert.True(EngineHost.Tap("Canvas/Panel/Leaf/Inner"));
            Assert.Equal(new[] { "down", "up", "click 1" }, handler.events);
            Assert.Empty(outer.events);
            Assert.Equal(TouchPhase.Ended, Input.GetTouch(0).phase);

            handler.events.Clear();
            // Half a second passes before the drag, and its click is expected with a count of 1.
            EngineHost.RunFor(0.5f);
            // Drags 200 by -100 in 10 steps; the summed deltas must equal the whole offset.
            Assert.True(EngineHost.Drag("Canvas/Panel/Leaf", new Vector2(200f, -100f), 10));
            Assert.Equal(new[] { "down", "begin", "up", "click 1", "end" }, handler.events);
            Assert.Equal(200f, handler.dragged.x, 3);
            Assert.Equal(-100f, handler.dragged.y, 3);
            // A path that names no object gives false.
            Assert.False(EngineHost.Tap("Canvas/Nothing"));
        }
    }
}
