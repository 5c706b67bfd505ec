using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC {

	/// <summary>
	/// Contains meta information about a specific release.
	/// </summary>
	[System.Serializable]
	public class ReleaseInfo {

		/// <summary>
		/// Unity serializes these private fields by name, so renaming one drops its value when data
		/// is loaded.
		/// </summary>
		[SerializeField]
		private string releaseId;
		[SerializeField]
		private string name;
		[SerializeField]
		private List<DeploymentChangelog> changelogs;
		[SerializeField]
		private string platform;
		[SerializeField]
		private string versionApplication;
		[SerializeField]
		private string versionContent;
		[SerializeField]
		private string pathApplication;
		[SerializeField]
		private string pathContent;
		[SerializeField]
		private List<DeploymentFileInfo> contentFiles;

		#region Properties
		/// <summary>
		/// Gets the unique releaseId of this release.
		/// </summary>
		public string ReleaseId {
			get {
				return releaseId;
			}
		}

		/// <summary>
		/// Gets the name of this release.
		/// </summary>
		public string Name {
			get {
				return name;
			}
		}

		/// <summary>
		/// Gets the list of changelogs.
		/// </summary>
		public List<DeploymentChangelog> Changelogs {
			// The lists are returned as they are; changes made by callers alter this release.
			get {
				return changelogs;
			}
		}

		/// <summary>
		/// Gets the platform this release runs on.
		/// </summary>
		public string Platform {
			get {
				return platform;
			}
		}

		/// <summary>
		/// Gets the version of the application.
		/// </summary>
		public string ApplicationVersion {
			get {
				return versionApplication;
			}
		}

		/// <summary>
		/// Gets the content version of this release.
		/// </summary>
		public string ContentVersion {
			get {
				return versionContent;
			}
		}

		/// <summary>
		/// Gets the relative path of the application package.
		/// </summary>
		public string ApplicationPath {
			get {
				return pathApplication;
			}
		}

		/// <summary>
		/// Gets the relative path of the content package.
		/// </summary>
		public string ContentPath {
			get {
				return pathContent;
			}
		}

		/// <summary>
		/// Gets the list of content files.
		/// </summary>
		public List<DeploymentFileInfo> ContentFiles {
			get {
				return contentFiles;
			}
		}
		#endregion

		/// <summary>
		/// Gets the currently installed application version.
		/// </summary>
		public string InstalledApplicationVersion {
			// Unity does not serialize auto-properties, so these stay null until code in this
			// assembly sets them.
			get;
			internal set;
		}

		/// <summary>
		/// Gets the currently installed content version.
		/// </summary>
		public string InstalledContentVersion {
			get;
			internal set;
		}
	}
}
