using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Browser {
    /// <summary>
    /// Animates the files of the file browser.
    /// </summary>
    public class FileAnimator {

        /// <summary>
        /// A data structure that holds information about one animated file.
        /// </summary>
        private class AnimatedFile {
            /// <summary>
            /// Gets or sets the UI element.
            /// </summary>
            public RectTransform Transform { get; set; }
            /// <summary>
            /// Gets or sets the animation's start position.
            /// </summary>
            public Vector2 StartPosition { get; set; }
            /// <summary>
            /// Gets or sets the animation's end position.
            /// </summary>
            public Vector2 EndPosition { get; set; }
            /// <summary>
            /// Gets or sets the scale at the begin of the animation.
            /// </summary>
            public Vector3 StartScale { get; set; }
            /// <summary>
            /// Gets or sets the scale at the end of the animation.
            /// </summary>
            public Vector3 EndScale { get; set; }
            /// <summary>
            /// Gets or sets the UI text element.
            /// </summary>
            public Text Text { get; set; }
            /// <summary>
            /// Gets or sets the start text alpha.
            /// </summary>
            public float StartAlphaText { get; set; }
            /// <summary>
            /// Gets or sets the end text alpha.
            /// </summary>
            public float EndAlphaText { get; set; }
            /// <summary>
            /// Gets or sets whether the animation destroys the file item after finishing.
            /// </summary>
            public bool IsDestroyedAfterAnimation { get; set; }
        }
        /// <summary>
        /// List of animation data for each displayed file item.
        /// </summary>
        private List<AnimatedFile> animatedFiles;
        /// <summary>
        /// Supplies the grid, templates and cell positions; template sizes are read again on every
        /// Init call.
        /// </summary>
        private FileBrowserBehaviour behaviour;

        public FileAnimator(FileBrowserBehaviour behaviour) {
            this.animatedFiles = new List<AnimatedFile>();
            this.behaviour = behaviour;
        }

        /// <summary>
        /// Gets a value indicating whether the animation is a backwards animation.
        /// </summary>
        public bool IsClosing { get; private set; }

        /// <summary>
        /// Initializes the animation data to open the given directory into the current page from the origin to the end position.
        /// </summary>
        public void InitOpenDirectoryAnimation (Vector2 animationPosition, List<RectTransform> currentFiles, List<RectTransform> subFiles) {
            // Earlier data is dropped without cleanup, so call CleanUp first or items flagged in
            // the previous set are never destroyed.
            this.animatedFiles.Clear();
            this.IsClosing = false;

            // Outgoing and incoming items share one list and move together on the same normalized
            // time.
            CreateAnimFilesOfCurrentDirForOpen (animationPosition, currentFiles);
            CreateAnimFilesOfSubDir (animationPosition, subFiles);
        }

        /// <summary>
        /// Initializes the animation data to close the current directory and return to its parent directory.
        /// </summary>
        public void InitCloseDirectoryAnimation (Vector2 animationPosition, List<RectTransform> currentFiles, List<RectTransform> parentFiles) {
            this.animatedFiles.Clear();
            this.IsClosing = true;

            CreateAnimFilesOfCurrentDirForClose (animationPosition, currentFiles);
            CreateAnimFilesOfParentDir (animationPosition, parentFiles);
        }

        /// <summary>
        /// Updates file item properties, like position, to match the normalized time of the animation.
        /// </summary>
        /// <param name="normalizedTime">The percentage of the animation from 0 to 1.</param>
        public void AnimateFiles (float normalizedTime) {
            foreach(AnimatedFile file in this.animatedFiles) {
                // Lerp clamps its factor to 0..1, so times outside that range only hold the start
                // or end state.
                file.Transform.anchoredPosition = Vector2.Lerp (file.StartPosition, file.EndPosition, normalizedTime);
                file.Transform.localScale = Vector3.Lerp (file.StartScale, file.EndScale, normalizedTime);

                // Items on the open side of the current directory get no Text, so they only shrink
                // and move without fading.
                if(file.Text != null) {
                    Color currentColor = file.Text.color;
                    float alpha = Mathf.Lerp (file.StartAlphaText, file.EndAlphaText, normalizedTime);
                    file.Text.color = new Color (currentColor.r, currentColor.g, currentColor.b, alpha);
                }
            }
        }

        /// <summary>
        /// Cleans up the file items according to the animation data.
        /// </summary>
        /// <param name="animationFinished">If set to <c>true</c>, the animation finished properly. Use this for all cleanup that happens after animation ended.</param>
        public void CleanUp (bool animationFinished) {
            foreach(AnimatedFile file in this.animatedFiles) {
                // A finished run destroys the outgoing items; an aborted run destroys the incoming
                // ones instead and returns the rest to their start state.
                if(file.IsDestroyedAfterAnimation == animationFinished) {
                    Object.Destroy (file.Transform.gameObject);
                }
                // This also runs for items destroyed just above; Object.Destroy only takes effect
                // at the end of the frame.
                if(!animationFinished) { // cleanup during animation, revert to start
                    file.Transform.localScale = file.StartScale;
                    file.Transform.anchoredPosition = file.StartPosition;
                    if(file.Text != null) {
                        Color currentColor = file.Text.color;
                        file.Text.color = new Color (currentColor.r, currentColor.g, currentColor.b, file.StartAlphaText);
                    }
                }
            }
        }

        /// <summary>
        /// Generates the data for the current directory file browser animation.
        /// </summary>
        private void CreateAnimFilesOfCurrentDirForOpen (Vector2 animationPosition, List<RectTransform> files) {
            var grid = this.behaviour.GetContent ().GetComponent<GridLayoutGroup> ();
            // The larger cell side is how far items fly outward, so each one clears at least a
            // cell.
            float gridRadius = Mathf.Max (grid.cellSize.x, grid.cellSize.y);

            Vector2 fileSize = this.behaviour.GetFileTemplate().GetComponent<FileItem>().IconContainer.sizeDelta;

            foreach(RectTransform file in files) {

                var animFile = new AnimatedFile ();
                animFile.Transform = file;
                animFile.IsDestroyedAfterAnimation = true;
                animFile.StartScale = Vector3.one;
                animFile.EndScale = Vector3.zero;
                animFile.StartPosition = file.anchoredPosition;

                // Items are pushed away from the tapped point; an item exactly on it gets a zero
                // direction and only the half-size shift.
                Vector2 offsetVec = file.anchoredPosition - animationPosition;
                // Example: item (300,-100), tap (100,-100), cell 200x250, icon 80x60 gives
                // direction (1,0) and end (590,-130).
                animFile.EndPosition = animFile.StartPosition + offsetVec.normalized * 
                    gridRadius + new Vector2(fileSize.x / 2.0f, -fileSize.y / 2.0f);

                this.animatedFiles.Add (animFile);
            }
        }

        /// <summary>
        /// Generates the data for a sub-directory file browser animation.
        /// </summary>
        private void CreateAnimFilesOfSubDir (Vector2 animationPosition, List<RectTransform> files) {
            // Incoming items start at the preview scale, so they grow out of the directory's
            // miniatures.
            float iconScale = this.behaviour.GetDirectoryTemplate().GetComponent<DirectoryItem>().FilePreviewScale;

            for(int i = 0; i < files.Count; i++) {
                var animFile = new AnimatedFile ();
                animFile.Transform = files[i];
                animFile.StartScale = new Vector3 (iconScale, iconScale, iconScale);
                animFile.EndScale = Vector3.one;
                // All incoming items start from one point, offset by half a scaled icon.
                animFile.StartPosition = GetScaledAnimationCenter (animationPosition);
                // Index i picks a grid cell in fill order, so the list order decides the final
                // layout.
                animFile.EndPosition = this.behaviour.GetPageCellPosition (i);
                animFile.IsDestroyedAfterAnimation = false;

                BrowserItem item = files[i].GetComponent<BrowserItem>();
                if(item != null) {
                    animFile.Text = item.Label;
                    animFile.StartAlphaText = 0;
                    animFile.EndAlphaText = 1;
                }

                this.animatedFiles.Add (animFile);
            }
        }

        /// <summary>
        /// Generates the data for the current directory file browser animation.
        /// </summary>
        private void CreateAnimFilesOfCurrentDirForClose (Vector2 animationPosition, List<RectTransform> files) {
            // Mirrors the open: items shrink to preview scale at the tapped directory and are
            // destroyed when it finishes.
            float iconScale = this.behaviour.GetDirectoryTemplate().GetComponent<DirectoryItem>().FilePreviewScale;

            foreach(RectTransform file in files) {

                var animFile = new AnimatedFile ();
                animFile.Transform = file;
                animFile.StartScale = Vector3.one;
                animFile.EndScale = new Vector3(iconScale, iconScale, iconScale);
                animFile.StartPosition = file.anchoredPosition;
                animFile.EndPosition = GetScaledAnimationCenter (animationPosition);
                animFile.IsDestroyedAfterAnimation = true;

                BrowserItem item = file.GetComponent<BrowserItem>();
                if(item != null) {
                    animFile.Text = item.Label;
                    animFile.StartAlphaText = 1;
                    animFile.EndAlphaText = 0;
                }

                this.animatedFiles.Add (animFile);
            }
        }

        /// <summary>
        /// Generates the data for the parent directory file browser animation.
        /// </summary>
        private void CreateAnimFilesOfParentDir (Vector2 animationPosition, List<RectTransform> files) {
            var grid = this.behaviour.GetContent ().GetComponent<GridLayoutGroup> ();
            float gridRadius = Mathf.Max (grid.cellSize.x, grid.cellSize.y);

            Vector2 fileSize = this.behaviour.GetFileTemplate().GetComponent<FileItem>().IconContainer.sizeDelta;

            // Reverse of the outward push: parent items start at zero scale outside their cell and
            // fly into it.
            for(int i = 0; i < files.Count; i++) {

                var animFile = new AnimatedFile ();
                animFile.Transform = files[i];
                animFile.IsDestroyedAfterAnimation = false;
                animFile.StartScale = Vector3.zero;
                animFile.EndScale = Vector3.one;
                animFile.EndPosition = this.behaviour.GetPageCellPosition (i);

                Vector2 offsetVec = animFile.EndPosition - animationPosition;
                animFile.StartPosition = animFile.EndPosition + offsetVec.normalized * 
                    gridRadius + new Vector2(fileSize.x / 2.0f, -fileSize.y / 2.0f);

                this.animatedFiles.Add (animFile);
            }
        }

        /// <summary>
        /// Gets the animation center taking the scale of the preview into account.
        /// </summary>
        private Vector2 GetScaledAnimationCenter (Vector2 animationPosition) {

            // Example: scale 0.5 and icon 80x60 give animationPosition + (20, -15); y is negated
            // because anchored y grows upward.
            float previewScale = this.behaviour.GetDirectoryTemplate().GetComponent<DirectoryItem>().FilePreviewScale;
            Vector2 fileSize = this.behaviour.GetFileTemplate().GetComponent<FileItem>().IconContainer.sizeDelta;

            float scaledWidth = fileSize.x * previewScale * 0.5f;
            float scaledHeight = fileSize.y * previewScale * 0.5f;

            return animationPosition + new Vector2 (scaledWidth, -scaledHeight);
        }
    }
}
