/*
 * Tests the file browser through a HostSession. Its content is prepared with copies of
 * images/logo.png under browser/files, so only the names and the folder layout differ between
 * cases. OpenBrowser taps the ML menu's item #3. Then types one command, waits two seconds and
 * returns the screen text, which each test matches against labels, object paths and image names.
 * One test also saves an annotation and starts a session before opening the browser.
 */
using System.Collections.Generic;
using System.IO;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.Annotation;
using Lorsavo.MagicLens.MLC.Browser;
using Lorsavo.MagicLens.MLC.Session;
using UnityEngine;
using Xunit;

namespace MagicLens.Tests
{
    // The file browser as a user opens it from the ML menu, over a browser/files folder in the content and no
    // server sync.
    public class FileBrowserTests
    {
        /// <summary>
        /// Object paths in the screen dump. They are internal so other test classes can reuse them.
        /// A "#n" suffix picks among equally named siblings.
        /// </summary>
        internal const string Menu = "UICanvas/Header/Buttons/MagicLensMenu";
        internal const string MenuItem = Menu + "/HierarchicalMenu(Clone)/Panel/Scroll/Items/Mask/Content/Item(Clone)";
        private const string Crumbs = "UICanvas/Header/Breadcrumbs/BreadcrumbsButton";
        internal const string Page = "FileBrowserCanvas/Panel/Pages/Content/Page(Clone)";

        /// <summary>
        /// Each named path gets a copy of the logo, and missing subfolders are created. File.Copy
        /// throws if the same name is given twice.
        /// </summary>
        internal static void Files(string content, params string[] files)
        {
            foreach (string file in files)
            {
                string path = Path.Combine(content, "browser", "files", file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(Path.Combine(content, "images", "logo.png"), path);
            }
        }

        internal static string OpenBrowser(HostSession host)
        {
            host.Type("tap " + Menu);
            host.Type("tap " + MenuItem + "#3");
            host.Type("wait 2");
            return host.Type("screen");
        }

        /// <summary>Types the line, runs two seconds and gives what the screen then shows.</summary>
        internal static string Then(HostSession host, string line)
        {
            host.Type(line);
            host.Type("wait 2");
            return host.Type("screen");
        }

        [Fact]
        public void TheBrowserOpensWithoutUserFilesAndClosesFoldersByPinchItselfByRootCrumbAndClose()
        {
            // The root shows FILES and a README.PDF preview. There is no HOME entry, as no user
            // files exist.
            using (HostSession host = new HostSession(prepareContent: content => Files(content, "readme.pdf", "Manuals/manual.pdf", "Pictures/a.png")))
            {
                string root = OpenBrowser(host);
                Assert.Contains("Label \"FILES\"", root);
                Assert.Contains("Previews/File(Clone)/Label \"README.PDF\"", root);
                Assert.DoesNotContain("HOME", root);

                // Entering FILES shows a breadcrumb, the Manuals and Pictures folders, and
                // readme.pdf as a button.
                string files = Then(host, "tap " + Page + "/Directory(Clone)");
                Assert.Contains("Breadcrumbs/Label \"FILES\"", files);
                Assert.Contains("Label \"MANUALS\"", files);
                Assert.Contains("Label \"PICTURES\"", files);
                Assert.Contains("File(Clone) [button]\n    Label \"README.PDF\"", files);
                // The first directory now is Manuals, which hides PICTURES. A pinch of 0.5 goes
                // back up a level and shows it again.
                Assert.DoesNotContain("PICTURES", Then(host, "tap " + Page + "/Directory(Clone)"));
                Assert.Contains("Label \"PICTURES\"", Then(host, "pinch FileBrowserCanvas/Panel/Pages 0.5"));

                host.Type("tap " + Crumbs);
                // Item #2 of the breadcrumb menu closes the browser and returns to the main menu.
                // The Close button does the same.
                string closed = Then(host, "tap " + Crumbs + "/HierarchicalMenu(Clone)/Panel/Scroll/Items/Mask/Content/Item(Clone)#2");
                Assert.DoesNotContain("FileBrowserCanvas", closed);
                Assert.Contains("MainMenuCanvas", closed);

                OpenBrowser(host);
                Assert.DoesNotContain("FileBrowserCanvas", Then(host, "tap FileBrowserCanvas/Panel/Close"));
            }
        }

        [Fact]
        public void ADocumentOpensInTheViewerAPictureAsTheSlideshowOfItsFolderAndASavedAnnotationInAnnotationMode()
        {
            using (HostSession host = new HostSession(prepareContent: content => Files(content, "readme.pdf", "Pictures/a.png", "Pictures/b.png", "Pictures/c.png")))
            {
                ISessionManager sessions = IoCContainer.Instance.Resolve<ISessionManager>();
                MagicLensApp app = IoCContainer.Instance.Resolve<IMagicLensSetup>().MagicLensApp;
                // One saved annotation with a single red line, followed by a started session,
                // gives the root a SESSIONS entry.
                sessions.SaveAnnotation(new AnnotationData
                {
                    OriginalScreenshot = new Texture2D(8, 4),
                    AnnotatedScreenshot = new Texture2D(8, 4),
                    Lines = new List<AnnotationLine> { new AnnotationLine(new List<Vector2> { new Vector2(1, 2), new Vector2(3, 4) }, Color.red) },
                    TextBoxes = new List<TextBoxManager.TextBoxData>()
                });
                sessions.StartSession(app);

                Assert.Contains("Label \"SESSIONS\"", OpenBrowser(host));
                Then(host, "tap " + Page + "/Directory(Clone)");
                Then(host, "tap " + Page + "/File(Clone)");
                // Backslashes are replaced so the path check holds on Windows too.
                Assert.EndsWith("browser/files/readme.pdf", ApplicationUtil.LastOpenedDocument.Replace('\\', '/'));

                Then(host, "tap " + Page + "/Directory(Clone)");
                // Opening b.png, the second picture, shows the Pictures folder as a slideshow on
                // page 2, with Icon_1 active.
                string slideshow = Then(host, "tap " + Page + "/File(Clone)#2");
                Assert.Contains("Breadcrumbs/Label \"Filebrowser\"", slideshow);
                Assert.Contains("Icon_1 [image: spriteIconActive]", slideshow);
                Assert.Contains("Filebrowser 2/Row/Image [image: browser/files/Pictures/b.png]", slideshow);
                Assert.Contains("Icon_2", slideshow);

                host.Type("key Escape");
                host.Type("key Escape");
                host.Type("wait 2");
                OpenBrowser(host);
                // The root's second directory leads to the saved annotation, which opens in
                // annotation mode with the Paint button.
                Then(host, "tap " + Page + "/Directory(Clone)#2");
                Then(host, "tap " + Page + "/Directory(Clone)");
                string annotation = Then(host, "tap " + Page + "/File(Clone)");
                Assert.Contains("AnnotationMenu/Paint [button]", annotation);
            }
        }

        /// <summary>
        /// The one-picture slideshow is opened and closed first. A pinch then returns to the root
        /// before the twelve-picture folder is opened.
        /// </summary>
        [Fact]
        public void AFolderOfTwelvePicturesOpensAsATwelvePageSlideshowWithItsFooterAfterAOnePageOne()
        {
            using (HostSession host = new HostSession(prepareContent: content =>
            {
                Files(content, "One/a.png");
                for (int i = 1; i <= 12; i++)
                {
                    // The "00" format gives 01 to 12, so the names sort in numeric order.
                    Files(content, "Twelve/" + i.ToString("00") + ".png");
                }
            }))
            {
                OpenBrowser(host);
                Then(host, "tap " + Page + "/Directory(Clone)");
                Then(host, "tap " + Page + "/Directory(Clone)");
                Then(host, "tap " + Page + "/File(Clone)");
                Then(host, "key Escape");
                Then(host, "pinch FileBrowserCanvas/Panel/Pages 0.5");
                Then(host, "tap " + Page + "/Directory(Clone)#2");
                string slideshow = Then(host, "tap " + Page + "/File(Clone)");

                Assert.Contains("Filebrowser 1/Row/Image [image: browser/files/Twelve/01.png]", slideshow);
                // Icon_11 exists in the footer as an inactive button.
                Assert.Contains("Footer/Icons/Group/Icon_11 [image: spriteIconInActive] [button]", slideshow);
            }
        }

        [Fact]
        public void LabelsAreUpperCasedAndCutAndAFolderPagesItsFilesEightAPage()
        {
            // Nine files fill one full page of eight and a second page of one. The long name is
            // cut to its first 13 characters, "A-VERY-LONG-F", followed by "...".
            string[] files = { "a-very-long-file-name.pdf", "1.pdf", "2.pdf", "3.pdf", "4.pdf", "5.pdf", "6.pdf", "7.pdf", "8.pdf" };
            using (HostSession host = new HostSession(prepareContent: content => Files(content, files)))
            {
                OpenBrowser(host);
                string folder = Then(host, "tap " + Page + "/Directory(Clone)");
                Assert.Contains("Label \"A-VERY-LONG-F...\"", folder);
                Assert.Contains("Label \"8.PDF\"", folder);

                // GetContent returns the container whose children are the pages, so its child
                // counts give the pages and the items on each page.
                RectTransform pages = Object.FindObjectOfType<FileBrowserBehaviour>().GetContent();
                Assert.Equal(2, pages.childCount);
                Assert.Equal(8, pages.GetChild(0).childCount);
                Assert.Equal(1, pages.GetChild(1).childCount);
                // Tapping Last marks Icon_1 active.
                Assert.Contains("Icon_1 [image: spriteIconActive]", Then(host, "tap UICanvas/Footer/Last"));
            }
        }
    }
}
