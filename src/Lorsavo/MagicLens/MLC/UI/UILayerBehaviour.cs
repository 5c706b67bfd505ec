using UnityEngine;
using UnityEngine.UI;
using Lorsavo.MagicLens.MLC.Annotation;

namespace Lorsavo.MagicLens.MLC.UI {

	/// <summary>
	/// Base UI behaviour layer that controls the UI
	/// </summary>
	public class UILayerBehaviour:MLLayerBaseBehaviour {
		/// <summary>
		/// Wired in the Inspector. The getters below return these fields as assigned.
		/// </summary>
		[SerializeField] private HeaderMenuBehaviour headerMenu;
		[SerializeField] private AnnotationMenu annotationMenu;
		[SerializeField] private FooterBarBehaviour footerBarBehaviour;
		[SerializeField] private SaveDialog saveDialog;
		[SerializeField] private LoadingBehaviour loadingBehaviour;
		[SerializeField] private Canvas uiCanvas;
        [SerializeField] private Canvas customUICanvas;
        [SerializeField] private GameObject hierarchicalMenuPrototype;
		[SerializeField] private Button viewMenuButton;

		[SerializeField] private MLMenuBehaviour magicLensMenu;
		[SerializeField] private MLViewMenuBehaviour viewMenu;

        /// <summary>
        /// gets the header menu
        /// </summary>
		public HeaderMenuBehaviour HeaderMenu {
			get { return headerMenu; }
		}
        /// <summary>
        /// Gets the annotation menu
        /// </summary>
		public AnnotationMenu AnnotationMenu {
			get { return annotationMenu; }
		}

        /// <summary>
        /// gets the footer menu
        /// </summary>
		public FooterBarBehaviour FooterBarBehaviour {
			get { return footerBarBehaviour; }
		}

        /// <summary>
        /// gets the save dialog 
        /// </summary>
		public SaveDialog SaveDialog {
			get { return saveDialog; }
		}

        /// <summary>
        /// gets the loading behaviour
        /// </summary>
		public LoadingBehaviour LoadingBehaviour {
			get { return loadingBehaviour; }
		}

        /// <summary>
        /// gets the UI canvas 
        /// </summary>
		public Canvas UICanvas {
			get { return uiCanvas; }
		}

        /// <summary>
        /// A second canvas, which UILayer puts on its own Unity layer.
        /// </summary>
        public Canvas CustomUICanvas {
            get { return customUICanvas; }
        }

		/// <summary>
        /// gets the hierarchical menu prototype 
        /// </summary>
        public GameObject HierarchicalMenuPrototype {
			get { return hierarchicalMenuPrototype; }
		}

        /// <summary>
        /// gets the magic lens menu
        /// </summary>
        public MLMenuBehaviour MagicLensMenu {
			get { return magicLensMenu; }
		}

        /// <summary>
        /// gets the view menu
        /// </summary>
        public MLViewMenuBehaviour ViewMenu {
			get {
				return viewMenu;
			}
		}

        /// <summary>
        /// sets the background of the UI
        /// </summary>
        /// <param name="background">background texture</param>
        public void SetBackground(Texture background) {
			// Applies one texture to every UI part. Reading MagicLensMenu.HierarchicalMenu creates
			// that menu if it does not exist yet.
			HeaderMenu.SetBackground(background);
			AnnotationMenu.SetBackground(background);
			FooterBarBehaviour.SetBackground(background);
			SaveDialog.SetBackground(background);
			ViewMenu.HierarchicalMenu.SetBackground(background);
			MagicLensMenu.HierarchicalMenu.SetBackground(background);
		}
	}
}
