using Lorsavo.MagicLens.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using Lorsavo.MagicLens.Core.MLLayerStack;

namespace Lorsavo.MagicLens.MLC.Browser {

    /// <summary>
    /// File browser behaviour.
    /// </summary>
    public class FileBrowserBehaviour : MLLayerBaseBehaviour {

        /// <summary>
        /// The background image object.
        /// </summary>
        [SerializeField]
        private Image background;
        /// <summary>
        /// The content object.
        /// </summary>
        [SerializeField]
        private RectTransform content;
        /// <summary>
        /// The container canvas scaler.
        /// </summary>
        [SerializeField]
        private CanvasScaler canvasScaler;
        /// <summary>
        /// The file item template.
        /// </summary>
        [SerializeField]
        private GameObject fileTemplate;
        /// <summary>
        /// The directory item template.
        /// </summary>
        [SerializeField]
        private GameObject directoryTemplate;
        /// <summary>
        /// The page template.
        /// </summary>
        [SerializeField]
        private GameObject pageTemplate;
        /// <summary>
        /// The scroll rect component.
        /// </summary>
        [SerializeField]
        private SnapScrollRect scrollComponent;
        /// <summary>
        /// The close button.
        /// </summary>
        [SerializeField]
        private Button closeButton;
        /// <summary>
        /// The rect transform transition.
        /// </summary>
        [SerializeField]
        private RectTransformTransition rectTransformTransition;
        /// <summary>
        /// The files per page.
        /// </summary>
        [SerializeField]
        private int filesPerPage;
        /// <summary>
        /// The file images.
        /// </summary>
        [SerializeField]
        private FileImages images;
        /// <summary>
        /// The directory animation curve.
        /// </summary>
        [SerializeField]
        private AnimationCurve directoryAnimationCurve;
        /// <summary>
        /// The duration for opening a directory in seconds.
        /// </summary>
        [SerializeField]
        private float directoryOpenDuration;
        /// <summary>
        /// The duration for closing a directory in seconds.
        /// </summary>
        [SerializeField]
        private float directoryCloseDuration;
        /// <summary>
        /// The default normalized threshold for closing a directory.
        /// </summary>
        [SerializeField]
        private float directoryCloseThreshold;

        /// <summary>
        /// These accessors return the inspector references as they are; nothing here checks that
        /// they were assigned.
        /// </summary>
        public Image GetBackground() {
            return this.background;
        }

        public RectTransform GetContent() {
            return this.content;
        }

        public CanvasScaler GetCanvasScaler() {
            return this.canvasScaler;
        }

        public GameObject GetFileTemplate() {
            return this.fileTemplate;
        }

        public GameObject GetDirectoryTemplate() {
            return this.directoryTemplate;
        }

        public GameObject GetPageTemplate() {
            return this.pageTemplate;
        }

        public SnapScrollRect GetScrollComponent() {
            return this.scrollComponent;
        }

        public Button GetCloseButton() {
            return this.closeButton;
        }

        public RectTransformTransition GetTransition() {
            return this.rectTransformTransition;
        }

        /// <summary>
        /// GetPageCellPosition does not use this value; it takes the column count from the page
        /// template's grid.
        /// </summary>
        public int GetFilesPerPage() {
            return this.filesPerPage;
        }

        public FileImages GetImages() {
            return this.images;
        }

        public AnimationCurve GetDirectoryAnimationCurve() {
            return this.directoryAnimationCurve;
        }

        public float GetDirectoryOpenDuration() {
            return this.directoryOpenDuration;
        }

        public float GetDirectoryCloseDuration() {
            return this.directoryCloseDuration;
        }

        public float GetDirectoryCloseThreshold() {
            return this.directoryCloseThreshold;
        }

        /// <summary>
        /// Cells fill row by row, constraintCount per row; the grid's padding, child alignment and
        /// start corner are not applied.
        /// </summary>
        public Vector2 GetPageCellPosition (int index) {
            var page = this.pageTemplate.GetComponent<GridLayoutGroup>();
            // Example: cell 200x250, spacing 20x30, 3 columns; index 4 is column 1, row 1, giving
            // (220, -280).
            float xPos = (page.cellSize.x + page.spacing.x) * (index % page.constraintCount);
            // Integer division gives the row; a constraintCount of 0 throws DivideByZeroException.
            float yPos = (page.cellSize.y + page.spacing.y) * (index / page.constraintCount);
            // y is negated because rows go downward while anchored y grows upward.
            return new Vector2(xPos, -yPos);
        }
    }
}
