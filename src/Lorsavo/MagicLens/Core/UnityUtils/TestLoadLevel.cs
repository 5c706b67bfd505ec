/*
 * A debug button fades to the configured scene once the injected match maker has reported a
 * SceneFader. Until then, a warning label fills the same bottom-left corner.
 */
using UnityEngine;
using Lorsavo.MagicLens.Experience.Scene;
using Lorsavo.MagicLens.Core.IoC;

namespace Lorsavo.MagicLens.Core.UnityUtils {
    public class TestLoadLevel : MonoBehaviour {
        [SerializeField][SceneNameProperty]
        private string levelName;

        [Inject]
        protected MatchMaker matchMaker;

        private SceneFader sceneFader;

        void Awake() {
            IoCContainer.Instance.BuildUp(this);

            // The callback stores the fader, which is what switches OnGUI from the label to the
            // button.
            matchMaker.AddModuleChecker<SceneFader>(HandleSceneFaderAppeared);
        }

        void OnGUI() {
            var rect = new Rect(0, Screen.height * 0.9f, Screen.width * 0.2f, Screen.height * 0.1f);

            if (sceneFader != null) {
                // The button is drawn before the name check, so with an empty name it still
                // appears but clicking it does nothing.
                if (GUI.Button(rect, "load level\n" + levelName)
                    && !string.IsNullOrEmpty(levelName)) {
                    sceneFader.FadeToScene(levelName);
                }
            }
            else {
                GUI.Label(rect, "scenefader missing!");
            }
        }

        void HandleSceneFaderAppeared(object sender, MatchMakerArgs e) {
            sceneFader = (SceneFader)e.Object;
        }
    }
}
