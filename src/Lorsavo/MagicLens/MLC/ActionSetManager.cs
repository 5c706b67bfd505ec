/*
 * Manages named action sets, each a list of ActionConfigBehaviour, together with the action points
 * built from them. Initialize must run first: it creates one ActionPoint per distinct
 * configuration and stores it in the actionPoints map. ShowActionSet, HideActionSet and
 * SwitchActionSets all index that map directly. Show adds points to the view's controller and
 * fades them in, Hide fades them out, and Switch changes only the points that differ between two
 * sets. Each point's action item is an ActionExecuteActionSetAction that sends the configured
 * action name to the manager's UnityModel.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.MLC
{
    public class ActionSetManager
    {
        [Inject]
        protected IModelFactory modelFactory;
        [Inject]
        protected IMagicLensSetup magicLensSetup;
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private List<ActionSet> actionSets;
        private UnityModel unityModel;
        //An ActionConfigBehaviour has one ActionPoint. This dictionary is a map to retrieve the ActionPoint from the ActionConfigBehaviour
        private Dictionary<ActionConfigBehaviour, ActionPoint> actionPoints;

        /// <summary>
        /// BuildUp runs in the constructor so that modelFactory and magicLensSetup are present by
        /// the time Initialize is called.
        /// </summary>
        public ActionSetManager(UnityModel unityModel, List<ActionSet> actionSets)
        {
            this.unityModel = unityModel;
            IoCContainer.Instance.BuildUp(this);
            this.actionSets = actionSets;
            actionPoints = new Dictionary<ActionConfigBehaviour, ActionPoint>();
        }

        /// <summary>
        /// Each configuration's point comes from the map by indexer, so a configuration that
        /// Initialize never registered makes the lookup throw KeyNotFoundException. Points are
        /// added to the view's controller before being shown with immediate set to false, so they
        /// animate in.
        /// </summary>
        public void ShowActionSet(View view, string actionSetId)
        {
            var actionSet = GetActionSet(actionSetId);
            if (actionSet == null)
            {
                Log.WarnFormat("No action set found with id {0}", actionSetId);
                return;
            }
            foreach (var actionConfig in actionSet.ActionConfigurations)
            {
                var ap = actionPoints[actionConfig];
                view.Controller.AddActionPoint(ap);
                view.Controller.ShowActionPoint(ap, true, false);
            }
        }

        /// <summary>
        /// Fades the set's points out without removing them from the controller. An unknown set id
        /// is only logged.
        /// </summary>
        public void HideActionSet(View view, string actionSetId)
        {
            var actionSet = GetActionSet(actionSetId);
            if (actionSet == null)
            {
                Log.WarnFormat("No action set found with id {0}", actionSetId);
                return;
            }
            foreach (var actionConfig in actionSet.ActionConfigurations)
            {
                var ap = actionPoints[actionConfig];
                view.Controller.ShowActionPoint(ap, false, false);
            }
        }

        /// <summary>
        /// Both ids are checked before anything changes, so an unknown id leaves the view as it
        /// was. Example: old {A, B} and new {B, C} hide A, add and show C, and leave B untouched.
        /// Each configuration's ShowImmediateOnSwitch decides whether its own change animates.
        /// </summary>
        public void SwitchActionSets(View view, string oldActionSetId, string newActionSetId)
        {
            var oldActionSet = GetActionSet(oldActionSetId);
            if (oldActionSet == null)
            {
                Log.WarnFormat("No action set found with id {0}", oldActionSetId);
                return;
            }
            var newActionSet = GetActionSet(newActionSetId);
            if (newActionSet == null)
            {
                Log.WarnFormat("No action set found with id {0}", newActionSetId);
                return;
            }

            //Only hide action points that are not in the new action-set
            foreach (var actionConfig in oldActionSet.ActionConfigurations)
            {
                if (!newActionSet.ActionConfigurations.Contains(actionConfig))
                {
                    var ap = actionPoints[actionConfig];
                    view.Controller.ShowActionPoint(ap, false, actionConfig.ShowImmediateOnSwitch);
                }
            }

            //only show action points that are in the new action-set
            foreach (var actionConfig in newActionSet.ActionConfigurations)
            {
                if (!oldActionSet.ActionConfigurations.Contains(actionConfig))
                {
                    var ap = actionPoints[actionConfig];
                    view.Controller.AddActionPoint(ap);
                    view.Controller.ShowActionPoint(ap, true, actionConfig.ShowImmediateOnSwitch);
                }
            }
        }

        /// <summary>
        /// A configuration that appears in several sets, or is met again on a second call, is
        /// skipped, so each one gets exactly one ActionPoint. Position and rotation come from the
        /// configuration's world transform, and its local x scale becomes the point's uniform
        /// scale.
        /// </summary>
        public void Initialize()
        {
            foreach (var actionSet in actionSets)
            {
                foreach (var actionConfig in actionSet.ActionConfigurations)
                {
                    if (actionPoints.ContainsKey(actionConfig))
                    {
                        continue;
                    }
                    //Create ap and set it
                    var ap = modelFactory.CreateActionPoint(actionConfig.ActionPointId);
                    ap.IconId = actionConfig.IconId;
                    ap.Label = actionConfig.LabelId;
                    ap.Position = actionConfig.transform.position;
                    ap.Rotation = actionConfig.transform.rotation.eulerAngles;
                    ap.Scale = actionConfig.transform.localScale.x;
                    // The model is looked up in the app's UnityModels by the configuration's
                    // ModelReference.
                    ap.Model = magicLensSetup.MagicLensApp.UnityModels[actionConfig.ModelReference];
                    ap.ActionItem = new ActionExecuteActionSetAction(unityModel, actionConfig.ActionName);

                    actionPoints.Add(actionConfig, ap);
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first set whose Id matches, or null when none does.
        /// </summary>
        private ActionSet GetActionSet(string actionSetId)
        {
            foreach (var actionSet in actionSets)
            {
                if (actionSet.Id == actionSetId)
                {
                    return actionSet;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Executable stored as an action point's action item. Running it forwards the action name to
    /// UnityModel.ExecuteActionSetAction.
    /// </summary>
    public class ActionExecuteActionSetAction : IExecutable
    {
        private UnityModel unityModel;
        private string actionName;

        public ActionExecuteActionSetAction(UnityModel unityModel, string actionName)
        {
            this.unityModel = unityModel;
            this.actionName = actionName;
        }

        public void Execute()
        {
            unityModel.ExecuteActionSetAction(actionName);
        }
    }
}
