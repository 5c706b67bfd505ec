/*
 * Holds an AR scene's tracker name, target-lost image and targets, and ties the scene to an
 * ARSceneController. Setting ARController also sets the base Controller. Initialize hands the
 * scene to that controller after the base has initialized.
 */
using Lorsavo.MagicLens.MLC.Session;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// A scene whose views are placed on tracked targets.
    /// </summary>
    public class ARScene : Scene
    {
        private ARSceneController arSceneController;

        public ARScene(string id, MagicLensApp magicLensApp, ISessionManager sessionManager)
            : base(id, magicLensApp, sessionManager)
        {
            this.Targets = new EntityCollection<Target>();
        }

        public string TrackerName { get; set; }

        public string TargetLostImage { get; set; }

        public EntityCollection<Target> Targets { get; private set; }

        public ARSceneController ARController
        {
            get
            {
                return arSceneController;
            }
            set
            {
                arSceneController = value;
                Controller = arSceneController;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // ARController must be set before Initialize, or this call throws a
            // NullReferenceException.
            ARController.Initialize(this);
        }
    }
}
