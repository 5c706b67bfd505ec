/*
 * Loads a configuration XML through the repository, reads its version, builds the application
 * model from the version 2 schema and announces the result. LoadConfiguration fetches the text
 * asynchronously and passes it to DeserializeConfiguration. That method reads the version,
 * deserializes the full config and builds MagicLensApp with the injected factory and managers. It
 * then raises ConfigChangedEvent. A version other than 2 is rejected with UnusedVersionException.
 */
using System.Xml.Serialization;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.Tracker;

using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Utils;
using System;
using UnityEngine;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.MLC.DataFormat {
    public class DataFormatManager {
        private static readonly ILogger log = LoggerFactory.GetLogger<DataFormatManager>();

        public event EventHandler ConfigChangedEvent;

        public MagicLensApp MagicLensApp { get; private set; }

        private IRepository repository;

        private IModelFactory modelFactory;
        private IModelManager modelManager;
        private IUnityProvider unityProvider;
        private SceneManager sceneManager;
        private LayerStackManager layerStackManager;

        public DataFormatManager(IRepository repository,
            IModelFactory modelFactory,
            IModelManager modelManager,
            IUnityProvider unityProvider,
            SceneManager sceneManager,
            LayerStackManager layerStackManager) {

            this.repository = repository;

            this.modelFactory = modelFactory;
            this.modelManager = modelManager;
            this.unityProvider = unityProvider;
            this.sceneManager = sceneManager;
            this.layerStackManager = layerStackManager;
        }

        /// <summary>
        /// Parses only the root version attribute. A FormatException is logged and replaced by
        /// VersionFormatException; any other exception passes through unchanged.
        /// </summary>
        public int GetXmlVersion(string xmlString) {
            try {
                FileFormatVersion fileVersion = XmlUtils.DeserializeFromString<FileFormatVersion>(xmlString);
                return fileVersion.version;
            } catch (FormatException exc) {
                log.Error("Version number in the configuration file has the wrong format!",exc);
                throw new VersionFormatException();
            }
        }

        public void DeserializeConfiguration(string xmlString) {

            // The XML is parsed twice: once for the version alone, then again below against the
            // schema that version selects.
            int version = GetXmlVersion(xmlString);
            log.Debug("Got version from xml:" + version);

            log.Debug("XML content: \n" + xmlString);

            if (version == 2) {
                MLCConfigV2 mlcConfig = XmlUtils.DeserializeFromString<MLCConfigV2>(xmlString);
                // MagicLensApp is replaced before the event fires, so handlers already see the new
                // app.
                this.MagicLensApp = new DataFormatLoaderV2(modelFactory, modelManager, unityProvider, sceneManager, layerStackManager, mlcConfig).LoadMagicLensApp();
                OnConfigChanged();
            } else {
                throw new UnusedVersionException();
            }
        }

        public void LoadConfiguration(string configResourceId) {

            var loader = new XmlIncludeLoader(repository);
            // Deserialization errors are caught and logged inside this callback, so they do not
            // reject the chain. The Catch below logs failures of the load itself.
            loader.LoadXMLAsString(configResourceId).Then<string>((xmlString) => {
                try {
                    DeserializeConfiguration(xmlString);
                } catch (Exception exc) {
                    log.Error("Error on loading the MLC configuration file: " + configResourceId, exc);
                }
                return xmlString;
            }).Catch((Exception e) => {
                log.Error("Error on loading the MLC configuration file: " + configResourceId, e);
            });
        }



        private void OnConfigChanged() {
            // The null check covers the case where nothing has subscribed.
            if (ConfigChangedEvent != null) {
                ConfigChangedEvent(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Holds a config object, its matching data object and a linker action that receives the app
    /// and this binding, so the pair can be connected after the app exists.
    /// </summary>
    public class LateBinding {
        public readonly object configClass;
        public readonly object dataClass;
        public readonly Action<MagicLensApp, LateBinding> linker;

        public LateBinding(object configClass, object dataClass,Action<MagicLensApp, LateBinding> linker ) {
            this.configClass = configClass;
            this.dataClass = dataClass;
            this.linker = linker;
        }

    }
}
