using System.IO;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.UI;
using UnityEngine;
using Xunit;

namespace MagicLens.Tests
{
    // The header as the config sets it up, and the pin, through the host on the shipped content.
    public class HeaderPinTests
    {
        private static HostSession WithConfig(string from, string to)
        {
            // A plain text replace on the copied config before start-up. If `from` is not found
            // verbatim (spacing, attribute order), nothing changes and the test runs on the
            // shipped config.
            return new HostSession(null, content =>
            {
                string config = Path.Combine(content, "mlc_config.xml");
                File.WriteAllText(config, File.ReadAllText(config).Replace(from, to));
            });
        }

        /// <summary>headermenu off hides the header; enablebreadcrumbs off hides the crumbs; a disabled ML menu's
        /// button stays hidden when a scene's header state is restored; hiding the header slides it up by its height.</summary>
        [Fact]
        public void TheConfigHidesTheHeaderItsBreadcrumbsAndTheMLMenuButton()
        {
            using (HostSession host = WithConfig("<headermenu enable=\"true\"/>", "<headermenu enable=\"false\"/>"))
            {
                Assert.Contains("MainMenuCanvas", host.Type("screen"));
                host.Type("tap MainMenuCanvas/Buttons/SceneButton(Clone)");
                host.Type("wait 2");
                Assert.DoesNotContain("Header/", host.Type("screen"));
            }
            // The match covers the whole tag start, so attribute order must be exactly as shipped.
            // Only enable and enablebreadcrumbs flip; annotation and recording stay on.
            using (HostSession host = WithConfig("<magiclensmenu enable=\"true\" enableannotation=\"true\" enablesessionrecording=\"true\" enablebreadcrumbs=\"true\"",
                "<magiclensmenu enable=\"false\" enableannotation=\"true\" enablesessionrecording=\"true\" enablebreadcrumbs=\"false\""))
            {
                host.Type("tap MainMenuCanvas/Buttons/SceneButton(Clone)");
                host.Type("wait 2");
                string screen = host.Type("screen");
                Assert.Contains("Header/Buttons/Share", screen);
                Assert.DoesNotContain("MagicLensMenu", screen);
                Assert.DoesNotContain("Breadcrumbs", screen);

                MLHeaderBar header = IoCContainer.Instance.Resolve<IMagicLensSetup>().MagicLensApp.Header;
                RectTransform rect = (RectTransform)Object.FindObjectOfType<HeaderMenuBehaviour>().transform;
                // Position while shown. Hiding must add the rect's height to y, e.g. y 0 and
                // height 120 give 120. Precision 1 compares to one decimal place.
                Vector2 shown = rect.anchoredPosition;
                IHeaderBarController controller = header.AcquireHeaderController();
                header.Push(controller);
                controller.Hide();
                // Gives the slide time to end before the position is read.
                host.Type("wait 1");
                Assert.Equal(shown.y + rect.rect.height, rect.anchoredPosition.y, 1);
                // Popping the only pushed controller must bring the header back exactly to where
                // it was before the push.
                header.Pop(controller);
                host.Type("wait 1");
                Assert.Equal(shown, rect.anchoredPosition);
            }
        }

        /// <summary>The pin, enabled from the ML menu, is drawn at a size; dragged, it follows the finger and stays
        /// where it was dropped (the stand-in renders no depth, so it never attaches to a model).</summary>
        [Fact]
        public void ThePinFollowsADragAndStaysWhereItWasDropped()
        {
            using (HostSession host = new HostSession())
            {
                // Enabling the pin from the ML menu places Pin(Clone) under PinManager, which Find
                // needs below.
                AnnotationTests.OpenMLMenuItem(host, 6);
                Transform pin = GameObject.Find("PinManager/Pin(Clone)").transform;
                Camera camera = Object.FindObjectOfType<VRSceneBehaviour>().ActionPointsCamera;
                // Both positions are read through ActionPointsCamera, so the drag offset is
                // measured in that camera's screen pixels.
                Vector3 start = camera.WorldToScreenPoint(pin.position);
                Assert.True(pin.localScale.x > 0f);

                // "ok\n" is the host accepting the drag of 300 px right and 200 px down.
                Assert.Equal("ok\n", host.Type("drag PinManager/Pin(Clone) 300 -200"));
                host.Type("wait 1");
                Vector3 dropped = camera.WorldToScreenPoint(pin.position);
                // Allows 5 px either way around the dragged offset.
                Assert.InRange(dropped.x - start.x, 295f, 305f);
                Assert.InRange(dropped.y - start.y, -205f, -195f);
                // The pin is still drawn after the drop.
                Assert.True(pin.localScale.x > 0f);
            }
        }
    }
}
