/*
 * Runs a file browser layer: on first show it takes the layer from the layer stack, builds a tree
 * from repository files, saved sessions and user files, and sends item clicks to directory
 * navigation, annotation mode, a document viewer or a slideshow. Show subscribes the handlers once
 * for each acquired layer and pushes the hide action onto the history stack. The fade-out handler
 * later releases the layer, the thumbnails and the language subscription. Thumbnails for dae items
 * load when their items are created, and a language change rebuilds the tree. Initialize must run
 * before Show, because Show uses the app and HideAction.
 */
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UI.WebView;
using Lorsavo.MagicLens.Core.Utils;
using Lorsavo.MagicLens.MLC.Annotation;
using Lorsavo.MagicLens.MLC.Authorization;
using Lorsavo.MagicLens.MLC.Session;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Browser
{
	public class FileBrowserController
	{
		/// <summary>
		/// Name and resource id of the synthetic root node that holds the files, sessions and
		/// user-files subtrees.
		/// </summary>
		private const string RootPath = "browser";
		/// <summary>
		/// Default files folder; the loader first tries this path with an "_" and the language code
		/// appended, e.g. "browser/files_de".
		/// </summary>
		private const string FilesPath = "browser/files";
		private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

		private MagicLensApp magicLensApp;
		private FileBrowserLayer fileBrowserLayer;
		private LayerStackManager layerStackManager;
		private IRepository repository;
		private SlideshowManager slideshowManager;
		private ISessionManager sessionManager;
		private ILocalizationManager localizationManager;
		private HistoryStack historyStack;
		/// <summary>
		/// Groups every thumbnail sprite load so all of them can be released together when the
		/// browser finishes fading out.
		/// </summary>
		private ResourceGroupLoader<Sprite> thumbnailsLoader;
		private UserFileService userFiles;

		public FileBrowserController(LayerStackManager layerStackManager, IRepository repository, SlideshowManager slideshowManager, ISessionManager sessionManager, IResourceManager resourceManager, WebViewBehaviour webViewBehaviour, ILocalizationManager localizationManager, HistoryStack historyStack, UserFileService userFiles)
		{
			this.userFiles = userFiles;
			this.layerStackManager = layerStackManager;
			this.repository = repository;
			this.slideshowManager = slideshowManager;
			this.sessionManager = sessionManager;
			this.localizationManager = localizationManager;
			this.historyStack = historyStack;
			thumbnailsLoader = new ResourceGroupLoader<Sprite>(resourceManager.GetResourceLoader<Sprite>());
		}

		public ActionHideFileBrowser HideAction { get; private set; }

		/// <summary>
		/// Must be called before Show: Show and the click handlers use magicLensApp, and Show
		/// pushes HideAction onto the history stack.
		/// </summary>
		public void Initialize(FileBrowser fileBrowser, MagicLensApp magicLensApp)
		{
			this.magicLensApp = magicLensApp;
			HideAction = new ActionHideFileBrowser(fileBrowser);
		}

		public void Show()
		{
			if (fileBrowserLayer == null)
			{
				fileBrowserLayer = layerStackManager.AcquireLayer<FileBrowserLayer>();
				// Removing each handler before adding it means a repeated subscription never makes
				// a handler fire twice.
				fileBrowserLayer.FileClickedEvent -= HandleFileClicked;
				fileBrowserLayer.FileCreatedEvent -= HandleFileCreated;
				fileBrowserLayer.FadeOutEndEvent -= HandleFileBrowserHide;
				fileBrowserLayer.FileClickedEvent += HandleFileClicked;
				fileBrowserLayer.FileCreatedEvent += HandleFileCreated;
				fileBrowserLayer.FadeOutEndEvent += HandleFileBrowserHide;

				// setup language change handling
				localizationManager.LanguageChangedEvent -= HandleLanguageChanged;
				localizationManager.LanguageChangedEvent += HandleLanguageChanged;
			}

			// Any state other than Closed means the layer is already showing or fading, so the
			// tree is not reloaded and HideAction is not pushed a second time.
			if (fileBrowserLayer.Transition.TransitionState != Experience.ObjectFader.FadeState.Closed)
			{
				return;
			}

			fileBrowserLayer.Clear();

			// The layer is shown only after the tree resolves; the menu item's position in canvas
			// space is normalized into a direction and passed to Show.
			IPromise<FileSystemObject> filesTask = LoadFileTreeAsync(localizationManager.CurrentLanguageCode);
			filesTask.OnResolved(root =>
			{
				fileBrowserLayer.SetFileTree(root);

				RectTransform menuItemRect = magicLensApp.Menu.FileBrowserTransform;
				Canvas parentCanvas = menuItemRect.GetComponentInParent<Canvas>();
				Vector3 canvasLocalPosition = parentCanvas.transform.InverseTransformPoint(menuItemRect.position);
				fileBrowserLayer.Show(canvasLocalPosition.normalized);
			});

			// The push happens right away, before the tree has loaded; HandleFileBrowserHide pops
			// it again.
			historyStack.Push(HideAction);
		}

		public void Hide()
		{
			fileBrowserLayer.Hide();
		}

		private void HandleFileClicked(object sender, BrowserItemEventArgs e)
		{
			// Clicks are ignored while the layer animates or while another layer sits above it.
			if (fileBrowserLayer.IsAnimationActive || !layerStackManager.IsTopLayer(fileBrowserLayer))
			{
				return;
			}

			FileSystemObject.FileSystemType fileSystemObjectType = e.BrowserItem.FileSystemObject.Type;
			FileUtils.FileType fileType = FileUtils.GetFileType(e.BrowserItem.FileSystemObject.ResourceId);

			// Checks run in this order: directories, then session annotations, then documents,
			// then images and videos; any other file type is ignored.
			if ((fileSystemObjectType == FileSystemObject.FileSystemType.root) || (fileSystemObjectType == FileSystemObject.FileSystemType.Directory))
			{
				fileBrowserLayer.OpenDirectory(e.BrowserItem as DirectoryItem);
			}
			else if (IsSessionAnnotation(e.BrowserItem.FileSystemObject))
			{
				OpenAnnotation(e.BrowserItem.FileSystemObject);
			}
			else if (IsDocument(fileType))
			{
				new ActionViewDocument(magicLensApp, e.BrowserItem.FileSystemObject.Path).Execute();
			}
			else if (IsSlideshow(fileType))
			{
				OpenSlideshow(e.BrowserItem.FileSystemObject);
			}
		}

		private void OpenAnnotation(FileSystemObject annotation)
		{
			// The session is looked up by the parent's resource id, so an annotation must sit
			// directly inside its session folder.
			IPromise<AnnotationData> task = sessionManager.LoadSession(annotation.Parent.ResourceId).ThenP(session => sessionManager.LoadAnnotation(session, annotation.ResourceId));
			task.OnResolved(annotationData =>
			{
				magicLensApp.SwitchToAnnotationMode(annotationData);
			});
		}

		private void OpenSlideshow(FileSystemObject fileSystemObjectToShow)
		{
			List<string> paths = new List<string>();
			int startIndex = 0;
			int index = 0;
			// Collects only the image and video siblings, in filtered order, so startIndex counts
			// among those. Example: children a.pdf, b.jpg, c.mp4 with c.mp4 clicked gives paths
			// b.jpg, c.mp4 and startIndex 1.
			foreach (FileSystemObject fileObject in FileBrowserLayer.FilterChildren(fileBrowserLayer.Parent.Children))
			{
				FileUtils.FileType fileType = FileUtils.GetFileType(fileObject.ResourceId);
				if (IsSlideshow(fileType))
				{
					if (fileObject == fileSystemObjectToShow)
					{
						startIndex = index;
					}
					paths.Add(fileObject.ResourceId);
					index++;
				}
			}

			var slideshow = slideshowManager.SlideshowFactory.CreateSlideshow("Filebrowser", "Filebrowser", magicLensApp, paths.ToArray());
			slideshow.Show(startIndex);
		}

		private bool IsDocument(FileUtils.FileType type)
		{
			return (type == FileUtils.FileType.WebView) || (type == FileUtils.FileType.PDF) || (type == FileUtils.FileType.Word) || (type == FileUtils.FileType.Excel);
		}

		private bool IsSlideshow(FileUtils.FileType type)
		{
			return (type == FileUtils.FileType.Image) || (type == FileUtils.FileType.Video);
		}

		private bool IsSessionAnnotation(FileSystemObject fileObject)
		{
			// True when the object has a path and its parent's resource id is one of the known
			// session ids.
			return (fileObject.Path != null) && sessionManager.GetSessionIds().Contains(fileObject.Parent.ResourceId);
		}

		private void HandleFileCreated(object sender, BrowserItemEventArgs e)
		{
			// Thumbnails are loaded only for dae model items; other created items keep their
			// existing icon.
			if (e.BrowserItem.FileSystemObject.Type != FileSystemObject.FileSystemType.dae)
			{
				return;
			}

			// attempt to load unmodified thumbnail
			string thumbPath = GetThumbPath(e.BrowserItem.FileSystemObject, false);
			// First tries the thumbnail under the full model name; if that load fails, the
			// recovery step tries the name without its extension plus ".image".
			thumbnailsLoader.LoadResource(thumbPath)
				.RecoverP(error =>
				{
					// attempt to load thumbnail without the model's file extension
					var backupPath = GetThumbPath(e.BrowserItem.FileSystemObject, true);
					return thumbnailsLoader.LoadResource(backupPath);
				}).OnResolved(sprite =>
				{
					((FileItem)e.BrowserItem).Icon = sprite;
				});
		}

		private string GetThumbPath(FileSystemObject fileSystemObject, bool ignoreExtension)
		{
			string lastPathSegment;
			if (ignoreExtension)
			{
				lastPathSegment = Path.GetFileNameWithoutExtension(fileSystemObject.Name) + ".image";
			}
			else
			{
				lastPathSegment = fileSystemObject.Name;
			}

			// Removes the file name from the resource id and inserts a ".thumbs" folder. Example:
			// id "m/car.dae" with name "car.dae" gives "m/.thumbs/car.dae", or
			// "m/.thumbs/car.image" when the extension is ignored.
			return fileSystemObject.ResourceId.Replace(fileSystemObject.Name, string.Empty) + ".thumbs/" + lastPathSegment;
		}

		private IPromise<FileSystemObject> LoadFileTreeAsync(string languageCode)
		{
			FileSystemObject rootFile = new FileSystemObject(RootPath, RootPath, FileSystemObject.FileSystemType.root, null);

			// attempt to load localized file tree
			string localizedFilesPath = FilesPath + "_" + languageCode;
			// The regex matches only names whose first character is not a dot.
			FileSystemObject filesRoot = repository.GetFileSystemObject(localizedFilesPath, true, "^[^\\.]");
			if(filesRoot != null)
			{
				// The localized folder is renamed so it shows under the same name as the default
				// files folder.
				filesRoot.Name = "files";
			}

			// load default file tree if no localized file exists
			if (filesRoot == null)
			{
				filesRoot = repository.GetFileSystemObject(FilesPath, true, "^[^\\.]");
			}
			
			if (filesRoot != null)
			{
				filesRoot.Parent = rootFile;
				rootFile.AddChild(filesRoot);
			}

			// Children are added in the order files, sessions, user files. The sessions and
			// user-files subtrees are attached only when they have at least one child.
			IPromise<FileSystemObject> sessionsTask = sessionManager.LoadFileSystemObject();

			return sessionsTask.ThenP(sessions =>
			{
				if (sessions.Children.Count > 0)
				{
					sessions.Parent = rootFile;
					rootFile.AddChild(sessions);
				}

				return userFiles.LoadFileSystemObject();
			}).ThenP(_userFiles =>
			{
				if (_userFiles != null && _userFiles.Children.Count > 0)
				{
					_userFiles.Parent = rootFile;
					rootFile.AddChild(_userFiles);
				}

				return Promise.Resolved(rootFile);
			});
		}

		private void HandleFileBrowserHide(object sender, MLLayerStack.LayerStackArgs e)
		{
			// Releases every thumbnail sprite loaded through the group since the last hide.
			thumbnailsLoader.ReleaseAllResources();

			if (fileBrowserLayer != null)
			{
				// Clearing the field makes the next Show acquire a new layer and subscribe to it
				// again.
				layerStackManager.Release(fileBrowserLayer);
				fileBrowserLayer = null;
			}

			// unsubscribe to language change event
			localizationManager.LanguageChangedEvent -= HandleLanguageChanged;

			// Pops only when HideAction is on top, so entries pushed later by other features are
			// left alone.
			if (historyStack.Peek() == HideAction)
			{
				historyStack.Pop();
			}
		}

		/// <summary>
		/// Subscribed only while a layer is acquired; it clears the layer and refreshes it with the
		/// tree for the new language code, without showing it again.
		/// </summary>
		private void HandleLanguageChanged(ILocalizationManager sender, string languageCode)
		{
			Log.Info("FileBrowserController - language changed: " + languageCode);

			fileBrowserLayer.Clear();
			IPromise<FileSystemObject> task = LoadFileTreeAsync(languageCode);
			task.OnResolved(root =>
			{
				fileBrowserLayer.RefreshFileTree(root);
			});
		}
	}

	/// <summary>
	/// Carries the browser item that was clicked or created to the layer's event handlers.
	/// </summary>
	public class BrowserItemEventArgs : EventArgs
	{
		#region PUBLIC_METHODS

		public BrowserItem BrowserItem { get; set; }

		#endregion
	}
}
