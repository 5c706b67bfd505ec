/*
 * Shows a directory as a browser item that holds shrunken previews of file items. Setting its file
 * system object picks one of two background images, depending on whether any direct child is a
 * file. AddFilePreview reparents a FileItem into a slot chosen by its sibling index.
 * GetFilePreview finds a preview by its object, and each preview is re-placed whenever its icon
 * changes.
 */
using Lorsavo.MagicLens.Core.Repository;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Browser {
    /// <summary>
    /// A browser item that represents a directory.
    /// </summary>
    public class DirectoryItem : BrowserItem {

        /// <summary>
        /// The file preview parent.
        /// </summary>
        [SerializeField]
        private RectTransform filePreviewParent;
        /// <summary>
        /// The image used when the directory contains files.
        /// </summary>
        [SerializeField]
        private GameObject backImage;
        /// <summary>
        /// The image used when the directory contains no files.
        /// </summary>
        [SerializeField]
        private GameObject backWithTabsImage;
        /// <summary>
        /// The file preview scale.
        /// </summary>
        [SerializeField]
        private float filePreviewScale;
        /// <summary>
        /// Transforms of file previews.
        /// </summary>
        [SerializeField]
        private Vector2[] filePreviewTransforms;

        public RectTransform FilePreviewParent {
            get {
                return filePreviewParent;
            }
        }

        public float FilePreviewScale {
            get {
                return filePreviewScale;
            }
        }

        public int FilePreviewCount {
            get {
                return filePreviewTransforms.Length;
            }
        }

        public override FileSystemObject FileSystemObject {
            get {
                return base.FileSystemObject;
            }
            set {
                base.FileSystemObject = value;

                // Stays true for an empty directory or one holding only non-file children, which
                // shows backWithTabsImage.
                bool hasNoFiles = true;
                foreach(FileSystemObject subFile in FileSystemObject.Children) {
                    if(subFile.Type == FileSystemObject.FileSystemType.File) {
                        hasNoFiles = false;
                        break;
                    }
                }

                this.backImage.SetActive (!hasNoFiles);
                this.backWithTabsImage.SetActive (hasNoFiles);
            }
        }

        public void AddFilePreview (FileItem fileItem) {

            // Previews are capped at one per slot position; once the parent holds that many
            // children, further files are ignored.
            if(this.filePreviewParent.childCount == this.filePreviewTransforms.Length) {
                return;
            }

            // Disable the raycast touch.
            fileItem.GetComponent<Button>().enabled = false;

            // Reparenting comes before positioning because the new child takes the last sibling
            // index, which selects its slot: with two previews present it lands in slot 2.
            var fileTransform = fileItem.transform as RectTransform;
            fileTransform.SetParent (this.filePreviewParent);
            fileTransform.localScale = new Vector3 (this.filePreviewScale, this.filePreviewScale, this.filePreviewScale);

            SetFilePreviewPosition (fileItem);
            // The vertical offset depends on the icon's height, so a changed icon triggers
            // repositioning.
            fileItem.IconChangedEvent += HandleFileItemIconChanged;
        }

        public FileItem GetFilePreview (FileSystemObject fileSystemObject) {

            // Returns the first preview whose object compares equal with ==, or null when none
            // matches.
            foreach(RectTransform filePreviewTransform in this.filePreviewParent) {
                FileItem fileItem = filePreviewTransform.GetComponent<FileItem>();
                if(fileSystemObject == fileItem.FileSystemObject) {
                    return fileItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the file preview position.
        /// </summary>
        /// <param name="fileItem">File item.</param>
        private void SetFilePreviewPosition (FileItem fileItem) {
            var fileTransform = fileItem.transform as RectTransform;
            int siblingIndex = fileTransform.GetSiblingIndex ();
            // A preview outside the slot range keeps its current position.
            if(siblingIndex >= 0 && siblingIndex < this.filePreviewTransforms.Length) {

                // Example: a 100-high container, a 60-high icon and scale 0.25 give an offset of
                // (0, 10); assigning the Vector2 sum sets z to 0.
                Vector2 positionOffset = new Vector2(0, fileItem.IconContainer.sizeDelta.y - fileItem.Icon.rect.height);
                fileTransform.anchoredPosition3D = this.filePreviewTransforms[siblingIndex] + positionOffset * this.filePreviewScale;
            }
        }

        /// <summary>
        /// Callback when the icon did change.
        /// </summary>
        private void HandleFileItemIconChanged (object sender, System.EventArgs e) {
            // Shared by every preview; the sender identifies which one to re-place.
            SetFilePreviewPosition (sender as FileItem);
        }
    }
}
