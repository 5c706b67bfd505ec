/*
 * Checks that MLFooterBar lets only the controller on top of its stack drive a FooterBarBehaviour,
 * and that popping the top controller restores the covered one's latest state. The footer is
 * assembled in code from an icon template and a slider, with its private serialized fields set by
 * reflection before the object goes to EngineHost.LoadScene.
 */
using System.Reflection;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MagicLens.Tests
{
    public class HeaderFooterStackTests
    {
        private static void SetField(object target, string field, object value)
        {
            // The lookup covers only instance non-public fields declared on the runtime type; if
            // no such field exists, GetField returns null and SetValue throws.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static GameObject AddUI(string name, Transform parent, params System.Type[] components)
        {
            var go = new GameObject(name, components);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Only the controller on top of the footer stack drives the footer; popping it restores the
        /// state the controller below last set, including what it set while it was covered.</summary>
        [Fact]
        public void PoppingAFooterControllerRestoresThePreviousOnesState()
        {
            EngineHost.Reset();
            var footerObject = new GameObject("Footer", typeof(RectTransform));
            // Deactivating the object first makes Unity hold back the component's Awake until
            // activation, after the reflected fields are set.
            footerObject.SetActive(false);
            FooterBarBehaviour footer = footerObject.AddComponent<FooterBarBehaviour>();
            // The icon template is a button with an image and a Text label child.
            GameObject icon = AddUI("Icon", footerObject.transform, typeof(RectTransform), typeof(Image), typeof(Button));
            AddUI("Label", icon.transform, typeof(RectTransform), typeof(Text));
            SetField(footer, "iconTemplate", icon);
            SetField(footer, "guiSlider", AddUI("Slider", footerObject.transform, typeof(RectTransform)).AddComponent<GuiSlider>());
            EngineHost.LoadScene(footerObject);

            var footerBar = new MLFooterBar();
            footerBar.SetFooterBarBehaviour(footer);
            // Both controllers come from the same footer bar before either is pushed.
            IFooterBarController first = footerBar.AcquireFooterController();
            IFooterBarController second = footerBar.AcquireFooterController();

            footerBar.Push(first);
            first.Initialize(3);
            Assert.Equal(3, footer.IconCount);

            footerBar.Push(second);
            second.Initialize(2);
            // The covered controller changes its state while the second is on top; the footer
            // keeps showing 2 icons until the pop brings back 4.
            first.Initialize(4);
            Assert.Equal(2, footer.IconCount);

            footerBar.Pop(second);
            Assert.Equal(4, footer.IconCount);
        }
    }
}
