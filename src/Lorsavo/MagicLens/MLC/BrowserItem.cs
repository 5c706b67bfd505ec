using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UnityUtils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC {

	/// <summary>
	/// Base class for all file browser items.
	/// </summary>
	public abstract class BrowserItem : MonoBehaviourWithLogger {

		/// <summary>
		/// The label object.
		/// </summary>
		[SerializeField]
		private Text label;
		/// <summary>
		/// The maximum number of characters visible in the label.
		/// </summary>
		[SerializeField]
		private int maxLabelCharacters;
		/// <summary>
		/// The button that is clickable.
		/// </summary>
		[SerializeField]
		private Button button;
		/// <summary>
		/// The previewed file system object.
		/// </summary>
		private FileSystemObject fileSystemObject;

		/// <summary>
		/// Gets the label object.
		/// </summary>
		public Text Label {
			get {
				return label;
			}
		}

		/// <summary>
		/// Gets or sets the file system object.
		/// </summary>
		public virtual FileSystemObject FileSystemObject {
			get {
				return fileSystemObject;
			}
			set {
				this.fileSystemObject = value;
				// Long names are cut to max-3 characters plus "...", so the label is exactly max
				// long: max 10 turns "QUARTERLYREPORT" into "QUARTER...". A max below 3 makes
				// Substring throw, and so does a null value.
				if (fileSystemObject.Name.Length > this.maxLabelCharacters) {
					this.label.text = (fileSystemObject.Name.Substring(0, this.maxLabelCharacters - 3) + "...").ToUpper();
				} else {
					this.label.text = fileSystemObject.Name.ToUpper();
				}
			}
		}

		/// <summary>
		/// Occurs on browser item clicked.
		/// </summary>
		public event EventHandler BrowserItemClickedEvent;

		/// <summary>
		/// Dispatches the 'BrowserItemClicked' event.
		/// </summary>
		protected void OnBrowserItemClicked() {
			if(BrowserItemClickedEvent != null) {
				BrowserItemClickedEvent (this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Registers events.
		/// </summary>
		void Start() {
			// BrowserItemClickedEvent is raised only after Start has registered this listener.
			this.button.onClick.AddListener (OnBrowserItemClicked);
		}
	}
}
