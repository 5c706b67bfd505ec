using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.MLC;
using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{

    /// <summary>
    /// Represents the project settings.
    /// The members of this class will be deserialized fromt default JSON location in RuntimeAssets (default locaton: StreamingAssets)
    /// </summary>
    [Serializable]
	public class ProjectSettings
	{
        /// <summary>
        /// Resource name that Load requests from the repository.
        /// </summary>
        public const string ResourceId = "project-settings.json";

        /// <summary>
        /// JsonUtility fills these private fields because they carry SerializeField. Keys missing
        /// from the JSON leave a field at its default: 0, null or false.
        /// </summary>
        [SerializeField]
        private int customerId;

        [SerializeField]
        private int experienceId;

        [SerializeField]
		private string serviceLocation;

        [SerializeField]
        private string loginAction;

		[SerializeField]
		private string appVersion;

		[SerializeField]
		private string contentVersion;

        [SerializeField]
        private bool enableAppUpdate;

        #region Properties

        /// <summary>
        /// Gets the customer's id.
        /// </summary>
        public int CustomerId
        {
            get { return customerId; }
        }

        /// <summary>
        /// Gets the experience's id.
        /// </summary>
        public int ExperienceId
        {
            get { return experienceId; }
        }

        /// <summary>
        /// Gets the service's location i.e. IP adress and port.
        /// </summary>
        public string ServiceLocation
        {
            get { return serviceLocation; }
        }
        
        /// <summary>
        /// Gets the login action.
        /// </summary>
        public string LoginAction
        {
            get { return loginAction; }
        }

        /// <summary>
        /// Gets or sets the applications's version.
        /// </summary>
        public string AppVersion
        {
            // The versions and EnableAppUpdate can be changed at run time, while the ids, service
            // location and login action are read-only after loading.
            get { return appVersion; }
            set { appVersion = value; }
        }

        /// <summary>
        /// Gets or sets the content's version.
        /// </summary>
        public string ContentVersion
        {
            get { return contentVersion; }
            set { contentVersion = value; }
        }

        /// <summary>
        /// Gets or sets if the app update is enabled.
        /// </summary>
        public bool EnableAppUpdate
        {
            get { return enableAppUpdate; }
            set { enableAppUpdate = value; }
        }

        #endregion

        /// <summary>
        /// If loading fails, Recover returns built-in settings instead of a rejected promise. These
        /// are ids 0, app version "0.0.0", content version "0", a local service address and app
        /// update enabled. loginAction stays null in that case.
        /// </summary>
        public static IPromise<ProjectSettings> Load(IRepository repository)
        {
            return repository.LoadText(ResourceId, false, true)
                .Then(projectSettingsJson => JsonUtility.FromJson<ProjectSettings>(projectSettingsJson))
                .Recover((Exception error) => 
                    new ProjectSettings()
                    {
                        customerId = 0,
                        experienceId = 0,
                        appVersion = "0.0.0",
                        contentVersion = "0",
                        serviceLocation = "http://127.0.0.1:3000", // staging
                        enableAppUpdate = true
                    });
        }
	}
}
