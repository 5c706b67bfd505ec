/*
 * Opens its own HostSession per test, taps paths on the shipped content and searches the screen
 * text that Then returns. Menu, MenuItem and Then come from FileBrowserTests through the static
 * using. The contact test reads the URL the host recorded as opened, and the alert test shows its
 * alert through the IoC container instead of a tap.
 */
using System.IO;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.MLC;
using UnityEngine;
using Xunit;
using static MagicLens.Tests.FileBrowserTests;

namespace MagicLens.Tests
{
    // The screens over the layers as a user reaches them on the shipped content: the language dialog, the settings
    // web view, the contact screen, the alert and the project's custom UI.
    public class ScreensTests
    {
        [Fact]
        public void TheLanguageDialogShowsAFlagPerLanguageAndATapSwitchesToIt()
        {
            // Rewrites dialog="false" to dialog="true" in the config so that choosing a language
            // goes through the flag dialog.
            using (HostSession host = new HostSession(prepareContent: content => File.WriteAllText(Path.Combine(content, "mlc_config.xml"),
                File.ReadAllText(Path.Combine(content, "mlc_config.xml")).Replace("dialog=\"false\"", "dialog=\"true\""))))
            {
                host.Type("tap " + Menu);
                string dialog = Then(host, "tap " + MenuItem + "#2");
                Assert.Contains("Flag [image: images/flags/flag_de.png]\n    Label \"Deutsch\"", dialog);

                // Picking the German flag must close the dialog and relabel the main menu in
                // German.
                string german = Then(host, "tap LanguageSelectorPopupCanvas/Panel/Pages/Content/Page(Clone)/Language(Clone)#2");
                Assert.DoesNotContain("LanguageSelectorPopupCanvas", german);
                Assert.Contains("Label \"Werkstatt\"", german);
            }
        }

        [Fact]
        public void SettingsSlideInAsAWebViewLayerThatBackCloses()
        {
            using (HostSession host = new HostSession())
            {
                host.Type("tap " + Menu);
                // The fifth menu item opens the settings web view.
                string settings = Then(host, "tap " + MenuItem + "#5");
                Assert.Contains("WebViewCanvas", settings);
                Assert.DoesNotContain("Buttons/Share", settings);
                Transform panel = GameObject.Find("WebViewLayer(Clone)").transform.Find("WebViewCanvas/Panel");
                // Scale one and position zero mean the slide-in finished at its resting place.
                Assert.Equal(Vector3.one, panel.localScale);
                Assert.Equal(Vector3.zero, panel.localPosition);

                string back = Then(host, "key Escape");
                Assert.DoesNotContain("WebViewCanvas", back);
                Assert.Contains("MainMenuCanvas", back);
            }
        }

        [Fact]
        public void TheContactScreenOpensAndItsButtonsOpenTheLocalizedAddress()
        {
            using (HostSession host = new HostSession())
            {
                string open = Then(host, "tap UICanvas/Header/Buttons/Contact");
                Assert.Contains("ContactScreen/Panel/Content/Website [button]", open);
                host.Type("tap UICanvas/ContactScreen/Panel/Content/Website");
                // EngineHost keeps the last URL the app opened; it must be the English contact
                // address.
                Assert.Equal("https://www.example.com/en/contact", EngineHost.LastOpenedUrl);
                Assert.DoesNotContain("ContactScreen", Then(host, "tap UICanvas/ContactScreen/Panel/Content/Close"));
            }
        }

        [Fact]
        public void AnAlertScalesUpToFullSizeAndOkHidesIt()
        {
            using (HostSession host = new HostSession())
            {
                // Resolved from the IoC container, so the alert is shown without any tap.
                IoCContainer.Instance.Resolve<AlertScreen>().ShowAlert("Notice", "The content was updated.");
                string alert = Then(host, "wait 1");
                Assert.Contains("Container/Headline \"Notice\"", alert);
                // Read after a 1 s wait, so the scale-up has reached full size.
                Assert.Equal(Vector3.one, GameObject.Find("AlertScreen/Container").transform.localScale);
                Assert.DoesNotContain("Notice", Then(host, "tap AlertScreen/Container/Ok"));
            }
        }

        [Fact]
        public void TheCustomUIsHomeButtonReturnsFromASceneAndThenFromASlideshowOverItToTheMainMenu()
        {
            using (HostSession host = new HostSession())
            {
                Assert.DoesNotContain("MainMenuCanvas", Then(host, "tap MainMenuCanvas/Buttons/SceneButton(Clone)"));
                string home = Then(host, "tap CustomUICanvas/ProjectUI(Clone)/Home");
                Assert.Contains("MainMenuCanvas", home);
                Assert.Contains("Label \"Workshop\"", home);

                Then(host, "tap MainMenuCanvas/Buttons/SceneButton(Clone)");
                Then(host, "tap VRSceneLayer(Clone)/actionPointsContent/ap-slideshow");
                // Home pressed over a slideshow on top of a scene must remove both layers, leaving
                // only the main menu.
                string twoLayers = Then(host, "tap CustomUICanvas/ProjectUI(Clone)/Home");
                Assert.Contains("MainMenuCanvas", twoLayers);
                Assert.DoesNotContain("VRSceneLayer", twoLayers);
            }
        }
    }
}
