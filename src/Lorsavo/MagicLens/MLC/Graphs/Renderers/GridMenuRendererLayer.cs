/*
 * Drives a navigable grid menu built from a graph. SetGraph copies the nodes into GridMenuItems
 * and styles them, and turns nodes without an action into folders that open through this layer.
 * Show pushes the layer, opens the top level and hooks up the home button, projection transition,
 * footer and view menu; the header is taken only once fade-in ends. Opening a folder pushes it on
 * a local history stack and pushes a matching back action onto the renderer controller's history
 * stack, so back, zoom-out and home keep both stacks in step. InitializeLayer must run before
 * SetGraph, SetRenderer or Show, because they use the behaviour and styles it sets up.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.Utils.Extensions;
using Lorsavo.MagicLens.MLC.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
	public class GridMenuRendererLayer : MLLayerBase
	{
		#region ActionOpenGridMenuItem
		/// <summary>
		/// UpdateGraphNodes sets this as the action of every folder node, so activating a folder
		/// opens its children in the layer that created it.
		/// </summary>
		class ActionOpenGridMenuItem : IExecutable
		{
			GridMenuRendererLayer layer;
			GridMenuItem item;

			public ActionOpenGridMenuItem(GridMenuRendererLayer layer, GridMenuItem item)
			{
				this.layer = layer;
				this.item = item;
			}

			public void Execute()
			{
				layer.OpenMenu(item);
			}
		}
		#endregion

		#region ActionBack
		/// <summary>
		/// OpenMenu pushes one of these onto the controller's history stack each time it descends
		/// into a folder. Executing it steps the grid back one level and then pops the controller's
		/// top entry, so both stacks shrink together.
		/// </summary>
		class ActionBack : IExecutable
		{
			GridMenuRendererLayer layer;


			public ActionBack(GridMenuRendererLayer layer)
			{
				this.layer = layer;
			}

			public void Execute()
			{
				layer.BackInHistory();
				layer.gridMenuRenderer.Controller.HistoryStack.Pop();
			}
		}
		#endregion

		IMagicLensSetup magicLensSetup;
		GenericGraph<GridMenuItem> graph;
		GridMenuRenderer gridMenuRenderer;
		GridMenuRendererLayerBehaviour gridMenuLayerBehaviour;

		/// <summary>
		/// Styles for document, URL and slideshow nodes, keyed by the runtime type of the node's
		/// action; scene, folder and shortcut styles need more than the action type to choose.
		/// </summary>
		Dictionary<Type, GridMenuRendererLayerBehaviour.ItemConfig> itemConfigurations;
		GridMenuRendererLayerBehaviour.ItemConfig folderItemConfig;
		GridMenuRendererLayerBehaviour.ItemConfig shortcutItemConfig;
		GridMenuRendererLayerBehaviour.ItemConfig arSceneItemConfig;
		GridMenuRendererLayerBehaviour.ItemConfig i3dSceneItemConfig;

		/// <summary>
		/// Folders opened so far, with the innermost on top; empty means the top level is showing
		/// and the home button is hidden.
		/// </summary>
		Stack<GridMenuItem> history;

		IRepository repository;
		IFooterBarController footerController;
		IViewMenuController viewMenuController;
		IHeaderBarController headerController;

		Material backgroundMaterial;


		public GridMenuRendererLayer()
		{

		}

		public IMagicLensSetup MagicLensSetup
		{
			get
			{
				if (magicLensSetup == null)
				{
					magicLensSetup = IoCContainer.Instance.Resolve<IMagicLensSetup>();
				}
				return magicLensSetup;
			}
		}

		public IRepository Repository
		{
			get
			{
				if (repository == null)
				{
					repository = IoCContainer.Instance.Resolve<IRepository>();
				}
				return repository;
			}
		}

		/// <summary>
		/// The sprite loads asynchronously and is applied when the load resolves, so the behaviour
		/// must already be set by InitializeLayer; a null or empty name leaves the background
		/// unchanged.
		/// </summary>
		public void SetRenderer(GridMenuRenderer gridMenuRenderer)
		{
			this.gridMenuRenderer = gridMenuRenderer;
			if (!string.IsNullOrEmpty(gridMenuRenderer.BackgroundImage))
			{
				Repository.LoadSprite(gridMenuRenderer.BackgroundImage, false, true)
					.OnResolved(new Action<Sprite>((Sprite sprite) =>
				   {
					   gridMenuLayerBehaviour.SetBackground(sprite);
				   }));
			}
		}

		public void SetGraph(Graph graph)
		{
			// each grid on its own copy of the nodes: it gives its folders its own open action
			this.graph = graph.Convert<GridMenuItem>(n => new GridMenuItem { Node = new Node(n.Id, n.Label, n.IsStartLevel, n.Thumbnail) { ActionItem = n.ActionItem } });

			UpdateGraphNodes();
		}

		/// <summary>
		/// The first layer on the stack gets an idle transition and an opaque background. A layer
		/// pushed over another uses the projection transition and the configured alpha.
		/// </summary>
		public void Show()
		{
			if (layerStack.Count == 0)
			{
				transition = new IdleTransition();
				var color = gridMenuLayerBehaviour.BackgroundImage.color;
				color.a = 1;
				gridMenuLayerBehaviour.BackgroundImage.color = color;
			}
			else
			{
				transition = gridMenuLayerBehaviour.Transition;
				var color = gridMenuLayerBehaviour.BackgroundImage.color;
				color.a = gridMenuLayerBehaviour.BackgroundAlpha;
				gridMenuLayerBehaviour.BackgroundImage.color = color;
			}

			layerStack.Push(this);

			// Every Show restarts at the top level. OpenMenu(null) fills the grid without
			// recording history or animating.
			history.Clear();
			OpenMenu(null);

			// Removing each handler before adding it keeps one subscription when Show runs
			// repeatedly.
			gridMenuLayerBehaviour.Transition.ProjectionTransitionUpdateEvent -= HandleProjectionTransitionUpdate;
			gridMenuLayerBehaviour.Transition.ProjectionTransitionUpdateEvent += HandleProjectionTransitionUpdate;

			MagicLensSetup.MagicLensApp.Menu.HomeButtonEvent -= HandleHomeButtonPressed;
			MagicLensSetup.MagicLensApp.Menu.HomeButtonEvent += HandleHomeButtonPressed;

			if (footerController == null)
			{
				footerController = MagicLensSetup.MagicLensApp.Footer.AcquireFooterController();
			}
			MagicLensSetup.MagicLensApp.Footer.Push(footerController);
			footerController.Hide();
			footerController.Initialize(1);

			if (viewMenuController == null)
			{
				viewMenuController = MagicLensSetup.MagicLensApp.ViewMenu.AcquireViewMenuController();
			}
			MagicLensSetup.MagicLensApp.ViewMenu.Push(viewMenuController);

			UpdateViewMenu();

			transition.UpdateTransition(0, true);
		}

		/// <summary>
		/// Only pops the layer; the fade callbacks do the cleanup, releasing the header at
		/// OnFadeOutNoReturn and everything else at OnFadeOutEnd.
		/// </summary>
		public void Hide()
		{
			layerStack.Pop(this);
		}

		public override void OnFadeInEnd()
		{
			base.OnFadeInEnd();

			SetupHeaderController();
		}

		public override void OnFadeOutNoReturn()
		{
			base.OnFadeOutNoReturn();

			ReleaseHeaderController();
		}

		public override void OnFadeOutEnd()
		{
			base.OnFadeOutEnd();

			HideInternal();
		}

		/// <summary>
		/// Acquires a header only if none is held; ReleaseHeaderController clears the field so the
		/// next fade-in acquires a new one.
		/// </summary>
		protected virtual void SetupHeaderController()
		{
			if (headerController == null)
			{
				headerController = MagicLensSetup.MagicLensApp.Header.AcquireHeaderController();
				headerController.HideTrackerButton();
				MagicLensSetup.MagicLensApp.Header.Push(headerController);
				UpdateViewMenu();
			}
		}

		protected virtual void ReleaseHeaderController()
		{
			if (headerController != null)
			{
				MagicLensSetup.MagicLensApp.Header.Pop(headerController);
				headerController = null;
			}
		}


		#region IMLLayer Implementation
		public override void InitializeLayer(MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
		{
			gridMenuLayerBehaviour = baseBehaviour as GridMenuRendererLayerBehaviour;
			base.InitializeLayer(layerStack, baseBehaviour);

			gridMenuLayerBehaviour.Initialise();

			SetBackground(null, gridMenuLayerBehaviour.BackgroundAlpha, Color.white);

			history = new Stack<GridMenuItem>();

			itemConfigurations = new Dictionary<Type, GridMenuRendererLayerBehaviour.ItemConfig>();
			// Sorts each serialized style by its type; a later entry of the same type replaces an
			// earlier one, and types not handled here are ignored.
			foreach (var itemStyle in gridMenuLayerBehaviour.ItemStyles)
			{
				switch (itemStyle.type)
				{
					case GridMenuItemType.ARScene:
						arSceneItemConfig = itemStyle;
						break;
					case GridMenuItemType.I3dScene:
						i3dSceneItemConfig = itemStyle;
						break;
					case GridMenuItemType.Document:
						itemConfigurations[typeof(ActionViewDocument)] = itemStyle;
						break;
					case GridMenuItemType.URL:
						itemConfigurations[typeof(ActionOpenURL)] = itemStyle;
						break;
					case GridMenuItemType.Slideshow:
						itemConfigurations[typeof(ActionShowSlideshow)] = itemStyle;
						break;
					case GridMenuItemType.Folder:
						folderItemConfig = itemStyle;
						break;
					case GridMenuItemType.Shortcut:
						shortcutItemConfig = itemStyle;
						break;
				}
			}
		}

		public override bool CanConsumeZoom(ZoomEventData eventData)
		{
			return true;
		}

		/// <summary>
		/// A pinch that ends with a zoom factor below 0.5 acts as back, but only when the newest
		/// controller history entry is this layer's back action. Every zoom is reported as
		/// consumed.
		/// </summary>
		public override bool OnZoom(ZoomEventData eventData)
		{
			if (eventData.State == GestureState.Ended && eventData.ZoomFactor < 0.5f)
			{
				var historyStack = gridMenuRenderer.Controller.HistoryStack;
				if (historyStack.Count > 0)
				{
					if (historyStack.Peek() is GridMenuRendererLayer.ActionBack)
					{
						historyStack.Peek().Execute();
					}
				}
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Returns to the top level from any depth. It animates from the current folder's children
		/// to the start-level nodes, drops controller history after the hide action, empties the
		/// local history and reopens the top level.
		/// </summary>
		void BackToStart()
		{
			if (headerController != null)
			{
				headerController.HideHomeButton();
			}
			if (history.Count > 0)
			{
				var from = history.Peek();
				gridMenuLayerBehaviour.AnimationBehaviour.SetPageItems(graph.GetStartlevelNodes(), graph.GetChildNodes(from),
															 GridMenuAnimationBehaviour.AnimationStartCenter, gridMenuLayerBehaviour.CurrentPageIndex);

				gridMenuLayerBehaviour.AnimationBehaviour.FadeOut();

				gridMenuRenderer.Controller.HistoryStack.RemoveHistoryAfter(gridMenuRenderer.Controller.HideAction);
				while (history.Count > 0)
				{
					history.Pop();
				}
				OpenMenu(null);
			}
		}

		/// <summary>
		/// Needs at least one opened folder, because Stack.Peek throws on an empty stack. It
		/// redraws the parent level on the page that holds the folder just left, and the animation
		/// runs from copies of that folder's children.
		/// </summary>
		void BackInHistory()
		{
			var lastNode = history.Peek();
			history.Pop();
			var currentNode = history.Count > 0 ? history.Peek() : null;

			var currentChildNodes = graph.GetChildNodes(currentNode);
			if (currentChildNodes.Count > 0)
			{
				var lastGraphNodes = graph
										.GetChildNodes(lastNode)
										   .ConvertAll(item => item.Copy());
				UpdateMenuItemStyle(currentChildNodes, currentNode);
				var lastNodeIndex = currentChildNodes.FindIndex(n => n == lastNode);
				var nextPage = GridMenuPageBehaviour.ItemIndexToPageIndex(lastNodeIndex);

				var currentPage = gridMenuLayerBehaviour.CurrentPageIndex;

				gridMenuLayerBehaviour.SetMenuItems(currentChildNodes, nextPage);

				gridMenuLayerBehaviour.AnimationBehaviour.SetPageItems(currentChildNodes, lastGraphNodes, lastNodeIndex, currentPage);
				gridMenuLayerBehaviour.AnimationBehaviour.FadeOut();
			}
			UpdateHomeButton();
		}

		/// <summary>
		/// An item with no children changes nothing but the home button. Copies of the current
		/// level's children become the outgoing page of the animation.
		/// </summary>
		void OpenMenu(GridMenuItem nextItem)
		{
			var currentNode = history.Count > 0 ? history.Peek() : null;
			var nextNodes = graph.GetChildNodes(nextItem);

			if (nextNodes.Count > 0)
			{
				var lastGraphNodes = graph.GetChildNodes(currentNode).ConvertAll(item => item.Copy());

				UpdateMenuItemStyle(nextNodes, nextItem);

				gridMenuLayerBehaviour.SetMenuItems(nextNodes, 0);
				// A null item only refreshes the grid. A real folder is recorded in both history
				// stacks and animated in from its index among the current children.
				if (nextItem != null)
				{
					history.Push(nextItem);
					gridMenuRenderer.Controller.HistoryStack.Push(new ActionBack(this));
					var nextNodeIdx = graph.GetChildIndexOfNode(currentNode, nextItem);
					gridMenuLayerBehaviour.AnimationBehaviour.SetPageItems(lastGraphNodes, nextNodes, nextNodeIdx, 0);
					gridMenuLayerBehaviour.AnimationBehaviour.FadeIn();
				}
			}


			UpdateHomeButton();
		}

		void UpdateHomeButton()
		{
			if (headerController != null)
			{
				if (history.Count > 0)
				{
					headerController.ShowHomeButton();
				}
				else
				{
					headerController.HideHomeButton();
				}
			}
		}

		GridMenuItem NodeToGridMenuItem(Node node)
		{
			GridMenuRendererLayerBehaviour.ItemConfig itemStyle = folderItemConfig;

			if (node.ActionItem != null)
			{
				var key = node.ActionItem.GetType();
				itemConfigurations.TryGetValue(key, out itemStyle);
			}

			return new GridMenuItem
			{
				Node = node,
				BackgroundColor = itemStyle.color,
				Icon = itemStyle.icon,
			};
		}

		/// <summary>
		/// Only folders are restyled, and on every open, because their look depends on the parent
		/// they are shown under. A parent index above zero gives the shortcut style; otherwise the
		/// folder style applies.
		/// </summary>
		void UpdateMenuItemStyle(List<GridMenuItem> children, GridMenuItem parent)
		{
			for (var i = 0; i < children.Count; ++i)
			{
				var child = children[i];
				if (!child.IsFolder)
				{
					continue;
				}
				if (parent != null && graph.GetParentIndexOfNode(parent, children[i]) > 0)
				{
					child.Icon = shortcutItemConfig.icon;
					child.BackgroundColor = shortcutItemConfig.color;
				}
				else
				{
					child.Icon = folderItemConfig.icon;
					child.BackgroundColor = folderItemConfig.color;
				}
			}
		}

		/// <summary>
		/// Scene actions take the AR or i3d style from the scene controller's type. Other actions
		/// look up their type and fall back to the folder style, and nodes without an action become
		/// folders.
		/// </summary>
		void UpdateGraphNodes()
		{
			if (graph == null)
			{
				return;
			}
			var nodes = graph.GetNodes();

			foreach (var node in nodes)
			{
				var itemStyle = folderItemConfig;
				if (node.Node.ActionItem != null)
				{
					var key = node.Node.ActionItem.GetType();

					var showSceneAction = node.Node.ActionItem as ActionShowScene;
					if (showSceneAction != null)
					{
						if (showSceneAction.Scene.Controller is ARSceneController)
						{
							itemStyle = arSceneItemConfig;
						}
						else
						{
							itemStyle = i3dSceneItemConfig;
						}
					}
					else
					{
						itemStyle = itemConfigurations.GetValueOrDefault(key, folderItemConfig);
					}
					node.IsFolder = false;
				}
				else
				{
					node.Node.ActionItem = new ActionOpenGridMenuItem(this, node);
					node.IsFolder = true;
				}
				node.BackgroundColor = itemStyle.color;
				node.Icon = itemStyle.icon;
			}
		}

		/// <summary>
		/// Undoes what Show hooked up; clearing the controller fields makes the next Show acquire a
		/// new footer controller and a new view-menu controller.
		/// </summary>
		void HideInternal()
		{
			MagicLensSetup.MagicLensApp.Menu.HomeButtonEvent -= HandleHomeButtonPressed;

			gridMenuLayerBehaviour.Transition.ProjectionTransitionUpdateEvent -=
				HandleProjectionTransitionUpdate;

			if (footerController != null)
			{
				MagicLensSetup.MagicLensApp.Footer.Pop(footerController);
				footerController = null;
			}

			if (viewMenuController != null)
			{
				MagicLensSetup.MagicLensApp.ViewMenu.Pop(viewMenuController);
				viewMenuController = null;
			}
		}

		/// <summary>
		/// Runs both from Show, before a header may exist, and after the header is acquired, so the
		/// view-menu button ends up hidden in either order.
		/// </summary>
		void UpdateViewMenu()
		{
			if (headerController != null)
			{
				headerController.HideViewMenuButton();
			}
		}

		void HandleHomeButtonPressed(object sender, EventArgs e)
		{
			BackToStart();
		}

		protected override IMLLayerTransition SetupTransition()
		{
			return gridMenuLayerBehaviour.Transition;
		}

		protected override void SetupUnityLayers()
		{
			unityLayers = layerStack.AcquireUnityLayers(1);
			SetupUnityLayers(Cameras[0], baseBehaviour.gameObject, unityLayers[0], true);
		}

		/// <summary>
		/// The material is cloned on first use so these shader values change only this background;
		/// alpha feeds the mix value and the texture may be null.
		/// </summary>
		public override void SetBackground(Texture background, float alpha, Color color)
		{
			if (backgroundMaterial == null)
			{
				backgroundMaterial = UnityEngine.Object.Instantiate(gridMenuLayerBehaviour.BackgroundImage.material);
				gridMenuLayerBehaviour.BackgroundImage.material = backgroundMaterial;
			}
			gridMenuLayerBehaviour.BackgroundImage.material.SetFloat("_Mix", alpha);
			gridMenuLayerBehaviour.BackgroundImage.material.SetTexture("_BackgroundTex", background);
			gridMenuLayerBehaviour.BackgroundImage.color = color;
		}

		void HandleProjectionTransitionUpdate(object sender, ProjectionTransitionEventArgs e)
		{
			UpdateProjectionMatrices(e.TRSMatrix);
		}

		/// <summary>
		/// Resetting each camera first stops the transition matrix from compounding across updates;
		/// each event applies it to the default projection.
		/// </summary>
		void UpdateProjectionMatrices(Matrix4x4 transitionMatrix)
		{
			Log.Debug("UpdateProjectionMatrices");
			foreach (var camera in gridMenuLayerBehaviour.Cameras)
			{
				camera.ResetProjectionMatrix();
				camera.projectionMatrix = transitionMatrix * camera.projectionMatrix;
			}
		}
	}
}
