/*
 * Tests the repository, localization and resource layers against real files, written to a new temp
 * folder for each test instance. The folder has streaming, persistent and cache directories. The
 * constructor writes the string tables and builds a RepositoryLocalizer and LocalizationManager
 * over them, and sets the default language mappers to "en". Dispose resets EngineHost and deletes
 * the folder. Promises are awaited through the Resolve helper, which steps the engine until the
 * promise resolves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Utils;
using UnityEngine;
using Xunit;

namespace MagicLens.Tests
{
    // Repository over temp streamingAssets/persistent folders, localized texts and resources, shared resources.
    public class RepositoryLocalizationTests : IDisposable
    {
        /// <summary>
        /// Empty component whose only role is to host the UnityProvider.
        /// </summary>
        private class Setup : MonoBehaviour
        {
        }

        /// <summary>
        /// Empty type used as the loaded resource, so that reference identity shows whether an
        /// instance is shared or new.
        /// </summary>
        private class Resource
        {
        }

        /// <summary>
        /// The GUID makes the folder unique, so parallel test instances never share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ml-repo-" + Guid.NewGuid().ToString("N"));
        private readonly RepositoryLocalizer localizer;
        private readonly LocalizationManager localization;

        public RepositoryLocalizationTests()
        {
            EngineHost.Reset();
            EngineHost.SetDataPaths(Path.Combine(folder, "streaming"), Path.Combine(folder, "persistent"), Path.Combine(folder, "cache"));
            // Tab-separated table: a comment line, a header with the id column and the languages
            // en and de, then one row per id. The de cell of only_en is empty, which is what the
            // fallback test relies on.
            Write("streaming/text/default_strings_i18n.txt", "# defaults\nid\ten\tde\nhello\tHello\tHallo\nonly_en\tOnly English\t\nbye\tBye\tTschuess\n");
            // The persistent table overrides bye. The C# "\\n" writes a literal backslash-n into
            // the file, which the localizer is expected to turn into a real newline. The empty
            // line is expected to be skipped.
            Write("persistent/text/strings_i18n.txt", "id\ten\tde\n\nbye\tSee you\tBis bald\\nbald\n");

            IUnityProvider unityProvider = UnityProvider.Create(new GameObject("Setup").AddComponent<Setup>());
            var factory = new DefaultRepositoryFactory();
            localizer = factory.CreateRepositoryLocalizer(factory.CreateMetaRepository(unityProvider));
            localization = new LocalizationManager(localizer, unityProvider, "text/strings_i18n.txt");
            // The composer table is never written. The texts must still load when one of the
            // listed resources is missing.
            localization.SetTextLocalizerResourceIds(new List<string> { "text/default_strings_i18n.txt", "composer/text/mlc_strings_i18n.txt", "text/strings_i18n.txt" });
            RepositoryLocalizer.SetResourceMappersForDefaultLanguage(localizer, "en");
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// German text falls back to the English column when its cell is empty, and to the id or
        /// the given default when the id is unknown. Switching the language raises
        /// LanguageChangedEvent and changes the current localizer.
        /// </summary>
        [Fact]
        public void TextsResolvePerLanguageFallBackAndFollowALanguageSwitch()
        {
            var changes = new List<string>();
            localization.LanguageChangedEvent += (sender, code) => changes.Add(code);
            localization.SetLanguage("de");

            ITextLocalizer german = Resolve(localization.GetCurrentTextLocalizer());
            Assert.Equal("Hallo", german.GetText("hello"));
            Assert.Equal("Only English", german.GetText("only_en"));
            Assert.Equal("Bis bald\nbald", german.GetText("bye"));
            Assert.Equal("missing", german.GetText("missing"));
            Assert.Equal("fallback", german.GetText("missing", "fallback"));

            localization.SetLanguage("en");
            Assert.Equal(new[] { "de", "en" }, changes);
            Assert.Equal("en", localization.CurrentLanguageCode);
            // "See you" comes from the persistent table, so its row for bye wins over the shipped
            // default "Bye".
            Assert.Equal("See you", Resolve(localization.GetCurrentTextLocalizer()).GetText("bye"));
        }

        [Fact]
        public void AResourceLoadsItsLanguageVariantAndPersistentContentWins()
        {
            Write("streaming/notes/info.txt", "plain");
            Write("streaming/notes/info_de.txt", "deutsch");
            Write("streaming/notes/other.txt", "shipped");
            Write("persistent/notes/other.txt", "deployed");
            IRepository repository = localizer.GetRepository();

            Assert.Equal("plain", Resolve(repository.LoadText("notes/info.txt")));
            RepositoryLocalizer.SetResourceMappersForDefaultLanguage(localizer, "de");
            // After the mappers switch to "de", the same id loads the _de variant of the file,
            // info_de.txt.
            Assert.Equal("deutsch", Resolve(repository.LoadText("notes/info.txt")));
            // When both folders hold the same path, the persistent content is returned; RootPath
            // is the persistent folder too.
            Assert.Equal("deployed", Resolve(repository.LoadText("notes/other.txt")));
            Assert.Equal(Path.Combine(folder, "persistent"), repository.RootPath);
        }

        [Fact]
        public void TheResourceManagerSharesOneInstancePerIdUntilTheLastRelease()
        {
            int loads = 0;
            var destroyed = new List<Resource>();
            // The cache calls DestroyResource when an entry is removed, and the test records each
            // destroyed instance.
            var cache = new DestroyImmediateCache<IPromise<Resource>>((id, promise) => ResourceLoader<Resource>.DestroyResource(id, promise, destroyed.Add));
            var manager = new ResourceManager();
            manager.RegisterResourceLoader(new ResourceLoader<Resource>(cache, id => { loads++; return Promise.Resolved(new Resource()); }));
            IResourceLoader<Resource> loader = manager.GetResourceLoader<Resource>();

            Resource first = loader.LoadResource("a").Data;
            // A second load of "a" returns the same instance and does not call the loader again,
            // so loads stays 1.
            Assert.Same(first, loader.LoadResource("a").Data);
            Assert.Equal(1, loads);

            loader.ReleaseResource("a");
            // The first of two releases keeps the resource; only the release that matches the last
            // load destroys it.
            Assert.Empty(destroyed);
            loader.ReleaseResource("a");
            Assert.Equal(new[] { first }, destroyed);
            // After destruction, a new load creates a fresh instance.
            Assert.NotSame(first, loader.LoadResource("a").Data);
        }

        [Fact]
        public void XmlIncludesAreExpandedRelativeToTheIncludingFile()
        {
            Write("streaming/config/mlc_config.xml", "<mlc version=\"2\"><include src=\"parts/models.xml\"/></mlc>");
            // model.xml is included by parts/models.xml, so it must be resolved against
            // config/parts/ and not against the top file's folder.
            Write("streaming/config/parts/models.xml", "<models><include src=\"model.xml\"/></models>");
            Write("streaming/config/parts/model.xml", "<model id=\"m\"/>");

            XElement root = XElement.Parse(Resolve(new XmlIncludeLoader(localizer.GetRepository()).LoadXMLAsString("config/mlc_config.xml")));
            // Each include element is replaced by the root of the included file: mlc → models →
            // model with id "m".
            Assert.Equal("m", (string)root.Element("models").Element("model").Attribute("id"));
        }

        private void Write(string path, string content)
        {
            string file = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
        }

        /// <summary>
        /// Steps the engine until the promise resolves and returns its value. A promise that
        /// rejects or stays pending fails the assert once the limit is reached.
        /// </summary>
        private static T Resolve<T>(IPromise<T> promise)
        {
            bool resolved = false;
            T value = default(T);
            promise.OnResolved(data => { value = data; resolved = true; });
            Assert.True(EngineHost.RunUntil(() => resolved, 5));
            return value;
        }
    }
}
