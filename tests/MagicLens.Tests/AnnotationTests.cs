using System.Linq;
using System.Text.RegularExpressions;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.Annotation;
using Lorsavo.MagicLens.MLC.Session;
using UnityEngine;
using Xunit;

namespace MagicLens.Tests
{
    // Annotation mode through the host as a user runs it: ML menu → Annotation in the Workshop scene.
    public class AnnotationTests
    {
        /// <summary>
        /// The ML menu button. Its menu's items are picked as "Item(Clone)#n", where #n counts from
        /// 1 in screen order.
        /// </summary>
        private const string Menu = "UICanvas/Header/Buttons/MagicLensMenu";
        private const string Boxes = "AnnotationCanvas/TextBoxes/TextBox(Clone)";

        /// <summary>
        /// Taps the first scene button on the main menu, then opens the ML menu and taps item
        /// number item. The waits let the scene load and the menu open, so each tap finds its
        /// target.
        /// </summary>
        internal static void OpenMLMenuItem(HostSession host, int item)
        {
            host.Type("tap MainMenuCanvas/Buttons/SceneButton(Clone)");
            host.Type("wait 2");
            host.Type("tap " + Menu);
            host.Type("wait 1");
            host.Type("tap " + Menu + "/HierarchicalMenu(Clone)/Panel/Scroll/Items/Mask/Content/Item(Clone)#" + item);
            host.Type("wait 2");
        }

        private static string Lines(string screen)
        {
            // The colour of each line renderer in screen order, joined by spaces. Two lines give
            // "F2505E 05ACC2"; no lines give an empty string.
            return string.Join(" ", Regex.Matches(screen, @"Line\(Clone\) \[UILineRenderer #(\w+)\]").Select(m => m.Groups[1].Value));
        }

        /// <summary>
        /// Screen pixels of the component, through the world camera of its parent canvas. This
        /// needs a Canvas above it that has a worldCamera.
        /// </summary>
        private static Vector2 OnScreen(Component component)
        {
            return component.GetComponentInParent<Canvas>().worldCamera.WorldToScreenPoint(component.transform.position);
        }

        /// <summary>The annotation menu replaces the header's ML and view menu buttons; the screenshot is taken on the
        /// layer's camera; drags draw in the chosen colour (red first); a drag in Delete mode removes the line under
        /// it; a colour picked in Delete mode goes back to Paint; Back closes the annotation into the session; the next
        /// annotation, without a stroke, is its own screenshot.</summary>
        [Fact]
        public void AnAnnotationDrawsInTheChosenColourDeletesAndIsKeptInTheSession()
        {
            using (HostSession host = new HostSession())
            {
                OpenMLMenuItem(host, 4);
                string screen = host.Type("screen");
                Assert.Contains("AnnotationMenu/Red [button]\n    imageIcon [image: spriteIconActive]", screen);
                Assert.DoesNotContain("Header/Buttons/MagicLensMenu", screen);
                Assert.DoesNotContain("Header/Buttons/ViewMenu", screen);
                // The screenshot is already taken when the mode opens, before any stroke.
                Assert.NotNull(Object.FindObjectOfType<AnnotationLayerBehaviour>().GetBackground());

                host.Type("drag AnnotationCanvas/DrawInput 300 200");
                host.Type("tap UICanvas/AnnotationMenu/Blue");
                host.Type("drag AnnotationCanvas/DrawInput -300 -200");
                // The first line was drawn before Blue was tapped, so it keeps the starting colour
                // and comes first.
                Assert.Equal("F2505E 05ACC2", Lines(host.Type("screen")));

                host.Type("tap UICanvas/AnnotationMenu/Delete");
                // The same drag as the first line runs over that line, so only the second one
                // stays.
                host.Type("drag AnnotationCanvas/DrawInput 300 200");
                Assert.Equal("05ACC2", Lines(host.Type("screen")));
                host.Type("tap UICanvas/AnnotationMenu/Red");
                Assert.Contains("AnnotationMenu/Paint [button]\n    imageIcon [image: spriteIconActive]", host.Type("screen"));

                host.Type("tap UICanvas/Header/Buttons/Back");
                host.Type("wait 2");
                Assert.DoesNotContain("AnnotationCanvas", host.Type("screen"));
                // Back stores the annotation in the session exactly once.
                Assert.Single(IoCContainer.Instance.Resolve<ISessionManager>().CurrentSession.Annotations);

                host.Type("tap " + Menu);
                host.Type("wait 1");
                host.Type("tap " + Menu + "/HierarchicalMenu(Clone)/Panel/Scroll/Items/Mask/Content/Item(Clone)#4");
                host.Type("wait 2");
                AnnotationData unchanged = IoCContainer.Instance.Resolve<AnnotationManager>().CurrentAnnotation;
                // No stroke was drawn, so the annotated screenshot is the very same texture, not a
                // new render.
                Assert.Same(unchanged.OriginalScreenshot, unchanged.AnnotatedScreenshot);
            }
        }

        /// <summary>In Text mode a tap puts a box under the finger; typed text is kept (name#2 reaches the second box),
        /// an emptied box is removed, a dragged box moves by the finger's way; the annotation data taken from the
        /// manager comes back, screenshot included, when the app switches to annotation mode with it.</summary>
        [Fact]
        public void TextBoxesFollowTheFingerAndTheAnnotationDataComesBack()
        {
            using (HostSession host = new HostSession())
            {
                OpenMLMenuItem(host, 4);
                host.Type("drag AnnotationCanvas/DrawInput 300 200");
                host.Type("tap UICanvas/AnnotationMenu/Text");
                host.Type("tap AnnotationCanvas/DrawInput");
                host.Type("tap AnnotationCanvas/DrawInput");
                TextBox[] boxes = Object.FindObjectsOfType<TextBox>();
                Assert.Equal(2, boxes.Length);
                // A tap without an offset puts the box at 1024,768.
                Assert.Equal(new Vector2(1024f, 768f), OnScreen(boxes[0]));

                // Suffix #2 addresses the second box. The host answers "ok\n" when the typing
                // landed.
                Assert.Equal("ok\n", host.Type("type " + Boxes + "#2/Input Hello world"));
                // Typing nothing empties the first box, and an emptied box is removed. One box is
                // left.
                host.Type("type " + Boxes + "/Input");
                Assert.Contains("  TextBoxes/TextBox(Clone)/Input/Text \"Hello world\"", host.Type("screen"));
                TextBox box = Assert.Single(Object.FindObjectsOfType<TextBox>());
                // The finger moves 200,100, so the box goes from 1024,768 to 1224,868. The checks
                // allow one decimal place.
                host.Type("drag " + Boxes + " 200 100");
                Vector2 moved = OnScreen(box);
                Assert.Equal(1224f, moved.x, 1);
                Assert.Equal(868f, moved.y, 1);

                AnnotationManager manager = IoCContainer.Instance.Resolve<AnnotationManager>();
                AnnotationData data = manager.CurrentAnnotation;
                // A known texture stands in, so that Assert.Same can show the restored annotation
                // reuses it rather than taking a new screenshot.
                data.OriginalScreenshot = new Texture2D(8, 8);
                host.Type("tap UICanvas/Header/Buttons/Back");
                host.Type("wait 2");
                IoCContainer.Instance.Resolve<IMagicLensSetup>().MagicLensApp.SwitchToAnnotationMode(data);
                host.Type("wait 2");
                AnnotationData restored = manager.CurrentAnnotation;
                Assert.Same(data.OriginalScreenshot, restored.OriginalScreenshot);
                Assert.Equal(data.Lines[0].points, restored.Lines[0].points);
                Assert.Equal("F2505E", Lines(host.Type("screen")));
                Assert.Equal("Hello world", Assert.Single(restored.TextBoxes).text);
                // The restored box keeps its moved place, not the place of the tap.
                Assert.Equal(1224f, OnScreen(Assert.Single(Object.FindObjectsOfType<TextBox>())).x, 1);
            }
        }
    }
}
