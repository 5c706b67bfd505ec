/*
 * Shows a FileSystemObject directory as horizontally snapping pages of directory and file items
 * inside a layer of the MagicLens layer stack, with a footer bar for paging and a header bar
 * showing the path. SetFileTree fills the pages, Show pushes the layer and binds header and
 * footer, and fading out or Hide releases them again. Opening a directory, or closing one by
 * button or pinch gesture, hands the old and new items to a FileAnimator, and the Fader's
 * FadeInEvent then drives each animation step until HandleFadeIn restores the layout and raises
 * the opened or closed event. Parent, grandParent and currentPage are state shared by all these
 * paths.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UI;
using Lorsavo.MagicLens.Core.Utils;
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Experience.ObjectFader;
using Lorsavo.MagicLens.MLC.UI;

namespace Lorsavo.MagicLens.MLC.Browser
{
    public class FileBrowserLayer : MLLayerBase
    {
        /// <summary>
        /// Raised once for every directory or file item built, including the preview file items
        /// created inside a directory item.
        /// </summary>
        public event EventHandler<BrowserItemEventArgs> FileCreatedEvent;

        public event EventHandler<BrowserItemEventArgs> FileClickedEvent;

        public event EventHandler DirectoryOpenedEvent;

        public event EventHandler DirectoryClosedEvent;

        /// <summary>
        /// Directory whose children are currently laid out in the pages.
        /// </summary>
        public FileSystemObject Parent { get; private set; }
        private FileBrowserBehaviour behaviour;

        /// <summary>
        /// Page that receives new items from CreateBrowserItem and that the animations and gestures
        /// act on; kept in step with the scroll position by the footer handlers.
        /// </summary>
        private RectTransform currentPage;
        private int pageCount;

        private IFooterBarController footerBarController;
        private IHeaderBarController headerBarController;

        private Fader fader;
        /// <summary>
        /// Set when a pinch gesture began a close animation, so later updates of that gesture keep
        /// driving it.
        /// </summary>
        private bool isZooming;

        /// <summary>
        /// Parent's own parent, or null when the shown directory is the top one, which disables
        /// closing by gesture and makes the header path click hide the layer.
        /// </summary>
        private FileSystemObject grandParent;
        private FileAnimator fileAnimator;

        /// <summary>
        /// Position the current page must take among the content's pages once a close animation
        /// ends.
        /// </summary>
        private int pageIndexOfParentPage;

        private Material backgroundMaterial;

        [Inject]
        protected IMagicLensSetup setup;

        public bool IsAnimationActive
        {
            get
            {
                // True while the directory fader runs, that is, while an open or close animation
                // plays.
                return fader.FadeState == FadeState.FADING_IN || fader.FadeState == FadeState.FADING_OUT;
            }
        }

        private SnapScrollRect ScrollComponent
        {
            get
            {
                return behaviour.GetScrollComponent();
            }
        }

        #region Public Methods

        public override void InitializeLayer(MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
        {
            // Injection comes first because setup is needed later by the header and footer code.
            IoCContainer.Instance.BuildUp(this);

            behaviour = baseBehaviour as FileBrowserBehaviour;
            behaviour.GetCloseButton().onClick.AddListener(HandleCloseButtonClicked);
            
            fileAnimator = new FileAnimator(behaviour);
            fader = Fader.Create(behaviour.GetDirectoryAnimationCurve(), behaviour);
            fader.FadeInEvent += HandleFadeIn;

            ScrollComponent.PageChangedEvent += HandlePageChanged;

            // Removes any pages already under the content so the layer starts with no pages and no
            // Parent.
            Clear();

            base.InitializeLayer(layerStack, baseBehaviour);
        }

        public override void ResetCameras()
        {
            // Portrait screens scale the canvas by width (0) and landscape screens by height (1).
            behaviour.GetCanvasScaler().matchWidthOrHeight = Screen.height > Screen.width ? 0f : 1f;

            base.ResetCameras();
        }

        public override void SetBackground(Texture background, float alpha, Color color)
        {
            if (backgroundMaterial == null)
            {
                // The material is copied once and reused, so the texture and mix values set below
                // change only this layer's background.
                backgroundMaterial = UnityEngine.Object.Instantiate(behaviour.GetBackground().material);
                behaviour.GetBackground().material = backgroundMaterial;
            }

            backgroundMaterial.SetTexture("_BackgroundTex", background);
            backgroundMaterial.SetFloat("_Mix", alpha);
            behaviour.GetBackground().color = color;
        }

        public override void OnFadeInEnd()
        {
            base.OnFadeInEnd();
            // Both positions go back to zero so the start offset given to Show no longer applies
            // to the layer's transition.
            RectTransformTransition transition = behaviour.GetTransition();
            transition.StartPosition = Vector3.zero;
            transition.EndPosition = Vector3.zero;
        }

        public override void OnFadeOutNoReturn()
        {
            base.OnFadeOutNoReturn();
            // Releases the header and footer controllers while the layer fades out; Show or
            // RefreshFileTree acquires them again.
            ResetFooter();
            ResetHeader();
        }

        public override void OnFadeOutEnd()
        {
            base.OnFadeOutEnd();
            // Destroys all pages once the layer is fully hidden, so a new SetFileTree starts from
            // an empty content.
            Clear();
        }

        /// <summary>
        /// Drops each .pvr entry that has a sibling with the same base name ending in png or jpg,
        /// and keeps every other entry in order. For "Tex.pvr" the base is "tex.", so a sibling
        /// "tex.png" hides it while "tex.pvr" alone stays.
        /// </summary>
        public static List<FileSystemObject> FilterChildren(List<FileSystemObject> children)
        {
            return children.Where(fso =>
            {
                string lowerName = fso.Name.ToLowerInvariant();

                if (lowerName.EndsWith(".pvr"))
                {
                    // Cuts the three letters of the extension but keeps the dot, so the sibling's
                    // remainder must be exactly "png" or "jpg".
                    string basename = lowerName.Substring(0, fso.Name.Length - 3);

                    var matchingImage = children.Find((childFso) =>
                    {
                        string childLowerName = childFso.Name.ToLowerInvariant();

                        if (childLowerName.StartsWith(basename))
                        {
                            string filetype = childLowerName.Substring(basename.Length);
                            return filetype == "png" || filetype == "jpg";
                        }

                        return false;
                    });

                    return matchingImage == null;
                }
                return true;
            }).ToList();
        }

        /// <summary>
        /// Appends the filtered children to the existing pages, starting a new page whenever there
        /// is none yet or the current one holds GetFilesPerPage items; with 6 per page, 14 children
        /// fill pages of 6, 6 and 2.
        /// </summary>
        public void SetFileTree(FileSystemObject fileSystemObject)
        {
            Parent = fileSystemObject;

            List<FileSystemObject> children = FilterChildren(fileSystemObject.Children);

            foreach (var childFileSystemObject in children)
            {
                if (currentPage == null || currentPage.childCount == behaviour.GetFilesPerPage())
                {
                    currentPage = CreatePage();
                }

                CreateBrowserItem(childFileSystemObject);
            }
        }

        /// <summary>
        /// Header and footer are released before and set up after, so they are re-pushed and
        /// initialized with the page count of the new tree.
        /// </summary>
        public void RefreshFileTree(FileSystemObject fileSystemObject)
        {
            ResetFooter();
            ResetHeader();

            SetFileTree(fileSystemObject);

            SetupFooter();
            SetupHeader();
        }

        /// <summary>
        /// Slides the layer in from startPosition to the origin, makes the first page current,
        /// binds header and footer, and pushes the layer on the stack.
        /// </summary>
        public void Show(Vector3 startPosition)
        {
            RectTransformTransition transition = behaviour.GetTransition();
            transition.StartPosition = startPosition;
            transition.EndPosition = Vector3.zero;
            transition.IsPositionNormalized = true;
            transition.IsMoving = true;

            if (behaviour.GetContent().childCount > 0)
            {
                currentPage = behaviour.GetContent().GetChild(0) as RectTransform;
            }

            SetupFooter();
            SetupHeader();

            layerStack.Push(this);
        }

        /// <summary>
        /// The controller is acquired and subscribed only once per binding, but is pushed and
        /// reinitialized with the current page count on every call.
        /// </summary>
        void SetupFooter()
        {
            if (footerBarController == null)
            {
                footerBarController = setup.MagicLensApp.Footer.AcquireFooterController();
                footerBarController.FirstPageClickedEvent += HandleFirstPageClicked;
                footerBarController.LastPageClickedEvent += HandleLastPageClicked;
                footerBarController.IconClickedEvent += HandleIconClicked;
            }

            setup.MagicLensApp.Footer.Push(footerBarController);

            footerBarController.Initialize(pageCount);
            footerBarController.Show();
        }

        /// <summary>
        /// The header's tracker, view menu and MagicLens menu buttons are hidden only when a new
        /// header controller is acquired.
        /// </summary>
        void SetupHeader()
        {
            if (headerBarController == null)
            {
                headerBarController = setup.MagicLensApp.Header.AcquireHeaderController();
                headerBarController.PathItemClickedEvent += HandleHeaderBarPathItemUpClickedEvent;
                headerBarController.HideTrackerButton();
                headerBarController.HideViewMenuButton();
                headerBarController.HideMagicLensMenuButton();
            }

            setup.MagicLensApp.Header.Push(headerBarController);
            UpdateHeaderBar();
        }

        public void Hide()
        {
            layerStack.Pop(this);
        }

        /// <summary>
        /// Unity destroys these objects at the end of the frame, while the fields are reset at
        /// once.
        /// </summary>
        public void Clear()
        {
            foreach (RectTransform rt in behaviour.GetContent())
            {
                UnityEngine.Object.Destroy(rt.gameObject);
            }

            pageCount = 0;
            currentPage = null;
            Parent = null;
            grandParent = null;
        }

        /// <summary>
        /// Pops the footer, removes this layer's handlers and drops the reference so the next
        /// SetupFooter acquires a controller again.
        /// </summary>
        private void ResetFooter()
        {
            if (footerBarController != null)
            {
                setup.MagicLensApp.Footer.Pop(footerBarController);
                footerBarController.FirstPageClickedEvent -= HandleFirstPageClicked;
                footerBarController.LastPageClickedEvent -= HandleLastPageClicked;
                footerBarController.IconClickedEvent -= HandleIconClicked;
                footerBarController = null;
            }
        }

        private void ResetHeader()
        { 
            if (headerBarController != null)
            {
                setup.MagicLensApp.Header.Pop(headerBarController);

                headerBarController = null;
            }
        }

        /// <summary>
        /// Requires Show to have run, since it uses currentPage and the header controller. Layout
        /// components are turned off while the other pages are removed and the subdirectory's items
        /// are created, so the animator receives the current page's items and the first page of new
        /// items from unchanged positions, with the clicked directory's cell as origin.
        /// </summary>
        public void OpenDirectory(DirectoryItem directoryItem)
        {
            EnableLayoutComponents(false);

            DeleteAllPagesExceptCurrent();
            List<RectTransform> filesOfCurrentPage = GetFilesOfCurrentPage();

            RectTransform directoryRT = directoryItem.transform as RectTransform;
            List<RectTransform> subFiles = CreateSubFiles(directoryItem);
            // With 6 files per page and 8 subfiles only the first 6 are animated; 0 subfiles give
            // an empty range.
            List<RectTransform> subFilesFirstPage = subFiles.GetRange(0, Math.Min(behaviour.GetFilesPerPage(), subFiles.Count));

            fileAnimator.InitOpenDirectoryAnimation(directoryRT.anchoredPosition, filesOfCurrentPage, subFilesFirstPage);

            EnableLayoutComponents(true);

            grandParent = directoryItem.FileSystemObject.Parent;
            Parent = directoryItem.FileSystemObject;

            // Restarts the fader at zero so each of its steps reaches HandleFadeIn, which animates
            // the files and finishes the opening.
            fader.SetFaderValue(FadeState.IDLE_OUT, 0);
            fader.FadeIn(behaviour.GetDirectoryOpenDuration());

            headerBarController.PushPath(directoryItem.FileSystemObject.Name.ToUpper());
        }

        /// <summary>
        /// Needs a grandParent. The argument order matters: the current page's items are collected
        /// before CreateVisibleParentFiles adds the parent level's visible page to that same page.
        /// </summary>
        public void CloseDirectory()
        {
            currentPage.GetComponent<GridLayoutGroup>().enabled = false;

            fileAnimator.InitCloseDirectoryAnimation(GetPositionOfParentDir(), GetFilesOfCurrentPage(), CreateVisibleParentFiles());

            // Plays the whole close animation, as a finished pinch gesture would with a factor of
            // 1.
            PlayCloseAnimationToEnd(1);
        }

        #region Gesture Handlers

        /// <summary>
        /// A zoom gesture is only taken while there is a level above the shown directory to close
        /// to.
        /// </summary>
        public override bool CanConsumeZoom(ZoomEventData eventData)
        {
            return grandParent != null;
        }

        /// <summary>
        /// Handles the zoom gesture event.
        /// </summary>
        /// <param name="eventData">Event data.</param>
        /// <returns>true to handle this event, false to pass the event to the next layer.</returns>
        public override bool OnZoom(ZoomEventData eventData)
        {
            // Gestures at the top level or during a running animation are swallowed rather than
            // passed on.
            if (grandParent == null || Parent == null || IsAnimationActive)
            {
                return true;
            }

            if (eventData.State == GestureState.BEGAN)
            {
                // At the start of a pinch the close animation is prepared exactly as in
                // CloseDirectory but not played; the gesture then drives it by hand.
                currentPage.GetComponent<GridLayoutGroup>().enabled = false;
                fileAnimator.InitCloseDirectoryAnimation(GetPositionOfParentDir(), GetFilesOfCurrentPage(), CreateVisibleParentFiles());
                isZooming = true;
            }

            if (!isZooming)
            {
                return true;
            }

            if (eventData.State == GestureState.ENDED)
            {
                // Released below the close threshold, the close animation is played to its end
                // from the reached factor; otherwise the animation is undone and the layout
                // restored.
                if (eventData.ZoomFactor < behaviour.GetDirectoryCloseThreshold())
                {
                    PlayCloseAnimationToEnd(eventData.ZoomFactor);
                }
                else
                {
                    fileAnimator.CleanUp(false);
                    EnableLayoutComponents(true);
                }

                isZooming = false;
            }
            else if (eventData.ZoomFactor <= 1.0f)
            {
                // The animation progress is the amount of pinching, so a factor of 0.7 gives 0.3;
                // factors above 1 leave the items unchanged.
                fileAnimator.AnimateFiles(1 - eventData.ZoomFactor);
            }

            return true;
        }

        #endregion

        #endregion

        #region Private Methods

        protected override IMLLayerTransition SetupTransition()
        {
            return behaviour.GetTransition();
        }

        /// <summary>
        /// One Unity layer is acquired and assigned to the first camera and this layer's
        /// GameObject.
        /// </summary>
        protected override void SetupUnityLayers()
        {            
            unityLayers = layerStack.AcquireUnityLayers(1);
            SetupUnityLayers(Cameras[0], baseBehaviour.gameObject, unityLayers[0], true);
        }

        /// <summary>
        /// Continues the close animation from normalizedTime, then rebuilds the parent level's
        /// pages around the current one and moves Parent and grandParent one level up, so both
        /// close paths end in the same state.
        /// </summary>
        private void PlayCloseAnimationToEnd(float normalizedTime)
        {
            fader.SetFaderValue(FadeState.FADING_OUT, normalizedTime);
            fader.FadeIn(behaviour.GetDirectoryCloseDuration());

            DeleteAllPagesExceptCurrent();
            CreateNotVisibleParentFiles();

            Parent = grandParent;
            grandParent = Parent.Parent;

            headerBarController.PopPath();
        }

        /// <summary>
        /// Returns the grid cell of the closing directory inside its page in the parent level, for
        /// example index 8 with 6 per page gives cell 2.
        /// </summary>
        private Vector2 GetPositionOfParentDir()
        {
            List<FileSystemObject> siblings = FilterChildren(grandParent.Children);

            int indexOfParentDir = siblings.IndexOf(Parent);
            indexOfParentDir %= behaviour.GetFilesPerPage();

            return behaviour.GetPageCellPosition(indexOfParentDir);
        }

        /// <summary>
        /// Turns both grid layouts and scrolling off so the animator can move items freely, or back
        /// on to let the grids place them again.
        /// </summary>
        private void EnableLayoutComponents(bool enable)
        {
            currentPage.GetComponent<GridLayoutGroup>().enabled = enable;
            behaviour.GetContent().GetComponent<GridLayoutGroup>().enabled = enable;
            ScrollComponent.enabled = enable;
        }

        /// <summary>
        /// Builds the parent level's items that are not on the closing directory's page onto new
        /// pages, which are added after the current page. With 6 per page, 14 siblings and the
        /// directory at index 8, items 0 to 5 and 12 to 13 get two new pages and
        /// pageIndexOfParentPage is 1.
        /// </summary>
        private void CreateNotVisibleParentFiles()
        {
            int filesPerPage = behaviour.GetFilesPerPage();
            int containingStart = GetStartIndexOfParentPage();
            int containingEnd = GetEndIndexOfParentPage();

            // This local page hides the field of the same name on purpose, so the current page is
            // not changed.
            RectTransform currentPage = null;

            List<FileSystemObject> children = FilterChildren(grandParent.Children);
            for (int i = 0; i < children.Count; i++)
            {
                if (i < containingStart || i > containingEnd)
                {
                    // A new page starts at each multiple of filesPerPage, which keeps page
                    // boundaries aligned with the skipped range.
                    if (i % filesPerPage == 0)
                    {
                        currentPage = CreatePage();
                    }

                    CreateBrowserItem(children[i], currentPage);
                }
            }


            pageIndexOfParentPage = containingStart / filesPerPage;
        }

        /// <summary>
        /// Creates, on the current page, the items of the parent level's page that holds the
        /// closing directory, and hides that directory's own previews while the animation runs;
        /// HandleFadeIn shows them again.
        /// </summary>
        private List<RectTransform> CreateVisibleParentFiles()
        {
            List<RectTransform> visibleParentFiles = new List<RectTransform>();
            List<FileSystemObject> children = FilterChildren(grandParent.Children);
            for (int i = GetStartIndexOfParentPage(); i <= GetEndIndexOfParentPage(); i++)
            {
                RectTransform fileTransform = CreateBrowserItem(children[i]);

                if (children[i] == Parent)
                {
                    EnableFilePreviewParent(fileTransform.GetComponent<BrowserItem>(), false);
                }

                visibleParentFiles.Add(fileTransform);
            }

            return visibleParentFiles;
        }

        /// <summary>
        /// Lays out a directory's filtered children: the first GetFilesPerPage go onto the current
        /// page and later ones onto new pages, for example 8 children with 6 per page give 6 and
        /// then 2.
        /// </summary>
        private List<RectTransform> CreateSubFiles(DirectoryItem directoryItem)
        {
            List<FileSystemObject> children = FilterChildren(directoryItem.FileSystemObject.Children);

            RectTransform currentPage = this.currentPage;
            List<RectTransform> allItems = new List<RectTransform>();
            for (int i = 0; i < children.Count; i++)
            {
                if (i != 0 && (i % behaviour.GetFilesPerPage()) == 0)
                {
                    currentPage = CreatePage();
                }

                RectTransform item = null;
                // On the first page the directory item's existing preview is moved over and its
                // button re-enabled, so the same item can animate from the directory into its
                // cell; children without a preview get a new item.
                if (currentPage == this.currentPage)
                {
                    FileItem filePreview = directoryItem.GetFilePreview(children[i]);
                    if (filePreview != null)
                    {
                        item = filePreview.transform as RectTransform;
                        item.GetComponent<Button>().enabled = true;
                        item.SetParent(currentPage);
                    }
                }

                if (item == null)
                {
                    item = CreateBrowserItem(children[i], currentPage);
                }
                allItems.Add(item);
            }

            return allItems;
        }

        /// <summary>
        /// Only directory and folder items carry a preview container, so other items are left
        /// alone.
        /// </summary>
        private void EnableFilePreviewParent(BrowserItem browserItem, bool enabled)
        {
            if (browserItem.FileSystemObject.Type == FileSystemObject.FileSystemType.DIRECTORY
                || browserItem.FileSystemObject.Type == FileSystemObject.FileSystemType.FOLDER)
            {
                ((DirectoryItem)browserItem).FilePreviewParent.gameObject.SetActive(enabled);
            }
        }

        /// <summary>
        /// Index of the first sibling on the page holding Parent; index 8 with 6 per page gives 6.
        /// </summary>
        private int GetStartIndexOfParentPage()
        {
            List<FileSystemObject> siblings = FilterChildren(grandParent.Children);
            int index = siblings.IndexOf(Parent);
            return index - index % behaviour.GetFilesPerPage();
        }

        private int GetEndIndexOfParentPage()
        {
            // Last sibling index on that page, capped by the sibling count: 14 siblings and start
            // 12 give min(14, 18) - 1 = 13.
            return Math.Min(FilterChildren(grandParent.Children).Count, GetStartIndexOfParentPage() + behaviour.GetFilesPerPage()) - 1;
        }

        /// <summary>
        /// The list is a snapshot, so items added to the page afterwards are not in it.
        /// </summary>
        private List<RectTransform> GetFilesOfCurrentPage()
        {
            List<RectTransform> currentChildren = new List<RectTransform>();
            foreach (RectTransform child in currentPage)
            {
                currentChildren.Add(child);
            }

            return currentChildren;
        }

        private void DeleteAllPagesExceptCurrent()
        {
            foreach (RectTransform child in behaviour.GetContent())
            {
                if (child != currentPage)
                {
                    UnityEngine.Object.Destroy(child.gameObject);
                }
            }

            // The page count drops to 1 at once even though the destroyed pages stay in the
            // hierarchy until the end of the frame.
            SetPageCount(1);
        }

        #region Event Handlers

        /// <summary>
        /// Receives every fader step and positions the animated files from its value; once the
        /// fader reaches IDLE_IN the animation is finished and the layout restored.
        /// </summary>
        void HandleFadeIn(object sender, FadeEventArgs e)
        {
            fileAnimator.AnimateFiles(e.FadeValue);

            if (e.FadeState == FadeState.IDLE_IN)
            {
                fileAnimator.CleanUp(true);
                EnableLayoutComponents(true);

                if (fileAnimator.IsClosing)
                {
                    // After a close the current page is moved between the rebuilt pages to its
                    // place in the parent level and the scroll is set to it.
                    currentPage.SetSiblingIndex(pageIndexOfParentPage);
                    ScrollComponent.SetPage(pageIndexOfParentPage, true);
                    foreach (RectTransform rt in currentPage)
                    {
                        EnableFilePreviewParent(rt.GetComponent<BrowserItem>(), true);
                    }
                    OnDirectoryClosed();
                }
                else
                {
                    OnDirectoryOpened();
                }
            }
        }

        /// <summary>
        /// Without a parent the item goes onto the current page; directories and folders become
        /// directory items and everything else a file item.
        /// </summary>
        RectTransform CreateBrowserItem(FileSystemObject fileSystemObject, RectTransform parent = null)
        {
            if (parent == null)
            {
                parent = currentPage;
            }

            if (fileSystemObject.Type == FileSystemObject.FileSystemType.DIRECTORY || fileSystemObject.Type == FileSystemObject.FileSystemType.FOLDER)
            {
                return CreateDirectory(fileSystemObject, parent);
            }
            else
            {
                return CreateFile(fileSystemObject, parent);
            }
        }

        RectTransform CreateDirectory(FileSystemObject fileSystemObject, RectTransform parent)
        {
            RectTransform rectTransform = InstantiateTemplate(behaviour.GetDirectoryTemplate(), parent);

            DirectoryItem directoryItem = rectTransform.GetComponent<DirectoryItem>();
            directoryItem.FileSystemObject = fileSystemObject;
            directoryItem.BrowserItemClickedEvent += HandleFileItemClicked;

            // Up to FilePreviewCount preview items are created from the directory's FILE children
            // only, without a parent page; other entries are skipped and do not count toward the
            // limit.
            int filePreviewCount = 0;
            List<FileSystemObject> children = FilterChildren(fileSystemObject.Children);
            for (int i = 0; i < children.Count && filePreviewCount < directoryItem.FilePreviewCount; i++)
            {
                FileSystemObject child = children[i];
                if (child.Type != FileSystemObject.FileSystemType.FILE)
                {
                    continue;
                }

                RectTransform imageRectTransform = CreateFile(child, null);
                directoryItem.AddFilePreview(imageRectTransform.GetComponent<FileItem>());
                filePreviewCount++;
            }

            // Raised after the preview items, so their FileCreatedEvent comes before the
            // directory's.
            OnFileCreated(directoryItem);

            return rectTransform;
        }

        RectTransform CreateFile(FileSystemObject fileSystemObject, RectTransform parent)
        {
            // Each file item is subscribed to the click handler and receives a thumbnail from its
            // type.
            RectTransform rectTransform = InstantiateTemplate(behaviour.GetFileTemplate(), parent);

            FileItem fileItem = rectTransform.GetComponent<FileItem>();
            fileItem.FileSystemObject = fileSystemObject;
            fileItem.Icon = GetFileThumb(fileSystemObject);
            fileItem.BrowserItemClickedEvent += HandleFileItemClicked;

            OnFileCreated(fileItem);

            return rectTransform;
        }

        RectTransform CreatePage()
        {
            RectTransform pageRectTransform = InstantiateTemplate(behaviour.GetPageTemplate(), behaviour.GetContent());
            // Increments the count first, so the scroll, footer and content size take the new page
            // into account.
            SetPageCount(++pageCount);
            return pageRectTransform;
        }

        RectTransform InstantiateTemplate(GameObject template, RectTransform parent)
        {
            // A null parent leaves the object without a parent. Position and scale are reset after
            // reparenting, and the instance is activated because it copies the template's active
            // state.
            GameObject newGameObject = UnityEngine.Object.Instantiate(template);

            if (parent != null)
            {
                newGameObject.transform.SetParent(parent);
            }

            newGameObject.transform.localPosition = Vector3.zero;
            newGameObject.transform.localScale = Vector3.one;

            newGameObject.SetActive(true);

            return newGameObject.transform as RectTransform;
        }

        void SetPageCount(int pageCount)
        {
            this.pageCount = pageCount;
            AdjustContentSize();
            // Reinitializes the scroll with the new count at page index 0.
            ScrollComponent.Initialize(pageCount, 0);

            if(footerBarController != null)
            {
                footerBarController.Initialize(pageCount);
            }
        }

        private void AdjustContentSize()
        {
            RectTransform content = behaviour.GetContent();

            GridLayoutGroup currentGridLayoutGroup = content.GetComponent<GridLayoutGroup>();
            Vector2 currentCellSize = currentGridLayoutGroup.cellSize;
            Vector2 currentInterval = currentGridLayoutGroup.spacing;
            RectOffset currentPadding = currentGridLayoutGroup.padding;

            // Each page is one cell of the content's grid, so the content width fits all pages
            // side by side: 3 pages of width 800 with spacing 20 and padding 10 on each side give
            // 2400 + 40 + 20 = 2460.
            float width = (currentCellSize.x * pageCount) + ((pageCount - 1) * currentInterval.x) + currentPadding.left + currentPadding.right;

            float height = currentCellSize.y + currentPadding.top + currentPadding.bottom;

            content.sizeDelta = new Vector2(width, height);
        }

        Sprite GetFileThumb(FileSystemObject fileSystemObject)
        {
            FileImages images = behaviour.GetImages();
            if (fileSystemObject.Type == FileSystemObject.FileSystemType.DIRECTORY)
            {
                return images.Directory;
            }

            // Types not matched below, and any other non-directory entry, fall back to the
            // directory image.
            switch (FileUtils.GetFileType(fileSystemObject.Name))
            {
            case FileUtils.FileType.PICTURE:
                return images.Picture;
            case FileUtils.FileType.PDF:
                return images.Pdf;
            case FileUtils.FileType.VIDEO:
                return images.Video;
            case FileUtils.FileType.PPT:
                return images.Ppt;
            default:
                return images.Directory;
            }
        }

        void HandleCloseButtonClicked()
        {
            Hide();
        }

        void HandleFileItemClicked(object sender, EventArgs e)
        {
            OnFileClicked(sender as BrowserItem);
        }

        private void OnFileCreated(BrowserItem browserItem)
        {
            EventHandler<BrowserItemEventArgs> handler = FileCreatedEvent;
            if (handler != null)
            {
                var args = new BrowserItemEventArgs();
                args.BrowserItem = browserItem;
                handler(this, args);
            }
        }

        private void OnFileClicked(BrowserItem browserItem)
        {
            EventHandler<BrowserItemEventArgs> handler = FileClickedEvent;
            if (handler != null)
            {
                var args = new BrowserItemEventArgs();
                args.BrowserItem = browserItem;
                handler(this, args);
            }
        }

        private void OnDirectoryOpened()
        {
            EventHandler handler = DirectoryOpenedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnDirectoryClosed()
        {
            EventHandler handler = DirectoryClosedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Rebuilds the path shown in the header from Parent's ResourceId. Backslashes become
        /// slashes, surrounding whitespace and slashes are trimmed, and each segment is pushed in
        /// upper case, so "\Docs\Plans\" shows DOCS and PLANS.
        /// </summary>
        void UpdateHeaderBar()
        {
            headerBarController.ClearPathItems();

            var divided = Parent.ResourceId.Replace(@"\", "/");
            divided = divided.Trim().Trim('/');
            var words = divided.Split('/');

            for (int i = 0; i < words.Length; ++i)
            {
                headerBarController.PushPath(words[i].ToUpper());
            }
        }

        #region Footer Bar Handlers

        /// <summary>
        /// Keeps the footer icon and currentPage in step with the page the scroll snapped to;
        /// nothing happens while no footer is bound.
        /// </summary>
        void HandlePageChanged(object sender, EventArgs e)
        {
            if (footerBarController == null)
            {
                return;
            }

            footerBarController.ScrollToIcon(ScrollComponent.CurrentPageIndex);

            currentPage = behaviour.GetContent().GetChild(ScrollComponent.CurrentPageIndex) as RectTransform;
        }

        /// <summary>
        /// The page is made current at once rather than when the scroll has reached it.
        /// </summary>
        void HandleIconClicked(object sender, IconEventArgs e)
        {
            ScrollComponent.ScrollToPage(e.IconIndex);

            currentPage = behaviour.GetContent().GetChild(e.IconIndex) as RectTransform;
        }

        void HandleFirstPageClicked(object sender, EventArgs e)
        {
            ScrollComponent.ScrollToPage(0);

            currentPage = behaviour.GetContent().GetChild(0) as RectTransform;
        }

        /// <summary>
        /// The last content child is the last page, so it matches the page index pageCount - 1.
        /// </summary>
        void HandleLastPageClicked(object sender, EventArgs e)
        {
            ScrollComponent.ScrollToPage(pageCount - 1);

            RectTransform content = behaviour.GetContent();
            currentPage = content.GetChild(content.childCount - 1) as RectTransform;
        }

        #endregion

        #region Header Bar Handlers

        /// <summary>
        /// Any path item click goes up one level; at the top level the layer is hidden instead.
        /// </summary>
        void HandleHeaderBarPathItemUpClickedEvent(object sender, HeaderItemArgs e)
        {
            Debug.LogWarning("close dir");
            if (grandParent == null)
            {
                Hide();
                return;
            }
            CloseDirectory();
        }

        #endregion

        #endregion

        #endregion
    }
}
