/*
 * Builds the main menu's scene buttons and keeps track of them. BuildUpButtons clears the previous
 * buttons, sets the grid constraint count from the scene count, clones the button template once
 * per scene, and records each scene–button pair in menuItems. Thumbnails load asynchronously from
 * the repository, with a fallback sprite if loading fails. Clicking a button shows its scene, and
 * menuItems also lets callers look up a scene's button rect.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Repository;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    public class MainMenuLayerBehaviour : MLLayerBaseBehaviour
    {

        [SerializeField]
        private GameObject buttonTemplate;
        [SerializeField]
        private GameObject buttonsParent;
        [SerializeField]
        private Canvas buttonCanvas;
        [SerializeField]
        private GridLayoutGroup gridLayoutGroup;
        [SerializeField]
        private Sprite spriteFailed;

        private readonly List<MenuItem> menuItems = new List<MenuItem>();

        [Inject] protected IRepository repository;

        public MainMenuLayerBehaviour()
            : base()
        {
        }

        protected void Awake()
        {
            IoCContainer.Instance.BuildUp(this);
        }

        private void HandleButtonClicked(object sender, EventArgs e)
        {
            // MainMenuSceneButton raises ButtonClicked with itself as the sender, so the cast
            // recovers the clicked button.
            var button = (MainMenuSceneButton)sender;
            Log.Info("Button: Scene: " + button.Scene.Name);
            button.Scene.Show();
        }

        private MainMenuSceneButton CreateButton(Scene scene)
        {
            var newButton = UnityEngine.Object.Instantiate(this.buttonTemplate);
            newButton.transform.SetParent(buttonsParent.transform);
            // Only z is reset because SetParent keeps the world position; x and y stay where the
            // grid layout will place them.
            var current = newButton.transform.localPosition;
            newButton.transform.localPosition = new Vector3(current.x, current.y, 0);

            var button = newButton.GetComponent<MainMenuSceneButton>();
            // Initialize is called before the Scene setter so the localization manager is injected
            // before LocalizeText runs; Awake's own call to it then returns early.
            button.Initialize();
            newButton.transform.localScale = Vector3.one;
            newButton.SetActive(true);

            button.Scene = scene;
            button.ButtonClicked += HandleButtonClicked;

            repository.LoadSprite(scene.ThumbnailName).Then(
                (sprite) =>
                {
                    button.Icon = sprite;
                    return sprite;

                }).Catch((ex) =>
                {
                    // If loading fails, the spriteFailed asset is used as the icon and the error
                    // is logged.
                    button.Icon = spriteFailed;
                    Debug.LogError("could not load sprite:" + ex);

                });

            return button;
        }

        public void ClearAllScenes()
        {
            // DestroyButton tolerates items whose button is already gone, and the list is emptied
            // afterwards so no stale pairs remain.
            foreach (MenuItem menuItem in menuItems)
            {
                menuItem.DestroyButton();
            }

            menuItems.Clear();

        }

        public void BuildUpButtons(MainMenuScene mainScene)
        {
            ClearAllScenes();

            // Exactly 4 scenes use a constraint of 2, which gives a 2×2 grid; every other count
            // uses 3, so 5 scenes give rows of 3 and 2.
            if (mainScene.SceneCount <= 3)
            {
                this.gridLayoutGroup.constraintCount = 3;
            }
            else if (mainScene.SceneCount == 4)
            {
                this.gridLayoutGroup.constraintCount = 2;
            }
            else
            {
                this.gridLayoutGroup.constraintCount = 3;
            }

            var scenes = mainScene.GetScenes();
            foreach (Scene scene in scenes)
            {
                MainMenuSceneButton button = CreateButton(scene);
                this.menuItems.Add(new MenuItem(scene, button));
            }
        }

        public RectTransform GetButtonRectTransformForScene(Scene scene)
        {
            // This is a linear search using == on Scene. It returns null when the scene has no
            // button, for example after ClearAllScenes.
            foreach (MenuItem item in menuItems)
            {
                if (item.Scene == scene)
                {
                    return item.Button.transform as RectTransform;
                }
            }

            return null;
        }

        /// <summary>
        /// Pairs a scene with its button so buttons can be found by scene and destroyed together.
        /// </summary>
        private class MenuItem
        {
            public MenuItem(Scene scene, MainMenuSceneButton button)
            {
                this.Scene = scene;
                this.Button = button;
            }

            public Scene Scene { get; set; }
            public MainMenuSceneButton Button { get; set; }

            public void DestroyButton()
            {
                if (Button != null)
                {
                    UnityEngine.Object.Destroy(Button.gameObject);
                    Button = null;
                }
            }
        }
    }
}
