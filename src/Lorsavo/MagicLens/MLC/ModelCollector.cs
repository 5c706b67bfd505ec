/*
 * Collects the distinct UnityModels of models whose load level is among the requested levels,
 * found by traversing an app, a scene or a view. Each CollectModels call empties the list first
 * and uses a fresh traversal.
 */
using System.Collections.Generic;

namespace Lorsavo.MagicLens.MLC
{
    public class ModelCollector
    {
        public ModelCollector()
        {
			UnityModels = new List<UnityModel>();
        }

        public List<UnityModel> UnityModels
        {
            get;
            private set;
        }

        public void CollectModels(MagicLensApp magicLensApp, params ModelLoadLevel[] loadLevels)
        {
            UnityModels.Clear();
            GetTraversal(loadLevels).TraverseApp(magicLensApp);
        }

        public void CollectModels(Scene scene, params ModelLoadLevel[] loadLevels)
        {
            UnityModels.Clear();
            GetTraversal(loadLevels).TraverseScene(scene);
        }

        public void CollectModels(View view, params ModelLoadLevel[] loadLevels)
        {
            UnityModels.Clear();
            GetTraversal(loadLevels).TraverseView(view);
        }

        private MagicLensAppTraversal GetTraversal(params ModelLoadLevel[] loadLevels)
		{
			MagicLensAppTraversal traversal = new MagicLensAppTraversal();
            traversal.ModelEvent += (Model model) => 
			{
				// Filters duplicates with List.Contains, a linear scan, so a UnityModel reached
				// through several models is added only once.
				if (HasLoadLevel(model.LoadLevel, loadLevels) && !UnityModels.Contains(model.UnityModel)) 
				{
					UnityModels.Add(model.UnityModel);
				}
			};
			return traversal;
		}

		private bool HasLoadLevel(ModelLoadLevel modelLoadLevel, params ModelLoadLevel[] loadLevels)
		{
			// An empty level list matches nothing, so no models are collected.
			foreach (var loadLevel in loadLevels) 
			{
				if (loadLevel == modelLoadLevel) 
				{
					return true;
				}
			}

			return false;
		}
    }
}
