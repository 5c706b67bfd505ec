using Lorsavo.MagicLens.Experience.ObjectFader;
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;
using LayerStackArgs = Lorsavo.MagicLens.Core.MLLayerStack.MLLayerStack.LayerStackArgs;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
	/// <summary>
	/// Interface for ML layers
	/// </summary>
	public interface IMLLayer
	{
		/// <summary>
		/// Fade-in notifications for start, progress and end, each carrying the layer stack's
		/// LayerStackArgs.
		/// </summary>
		event EventHandler<LayerStackArgs> FadeInStartEvent;
		event EventHandler<LayerStackArgs> FadingInEvent;
		event EventHandler<LayerStackArgs> FadeInEndEvent;

		/// <summary>
		/// Fade-out counterparts of the three fade-in events above.
		/// </summary>
		event EventHandler<LayerStackArgs> FadeOutStartEvent;
		event EventHandler<LayerStackArgs> FadingOutEvent;
		event EventHandler<LayerStackArgs> FadeOutEndEvent;

		/// <summary>
		/// Gets the highest camera depth in this layer
		/// Note: it is assumes, that the layer with the cameras is already initialized
		/// </summary>
		/// <returns></returns>
		int MaxCameraDepth { get; }

		/// <summary>
		/// Returns ALL cameras of this layer (depth order)
		/// </summary>
		/// <returns></returns>
		List<Camera> Cameras { get; }

		/// <summary>
		/// Gets the last camera in the camera chain
		/// </summary>
		Camera LastCamera { get; }

		/// <summary>
		/// Gets the first camera in the camera chain
		/// </summary>
		Camera FirstCamera { get; }

		/// <summary>
		/// Transition this layer drives while fading in or out; its TransitionState reports the
		/// current fade phase.
		/// </summary>
		IMLLayerTransition Transition { get; }

		/// <summary>
		/// Root GameObject of the layer, the one EnableLayer switches on and off.
		/// </summary>
		GameObject LayerGameObject { get; }

		/// <summary>
		/// Enables or disables the GameObject of this layer
		/// </summary>
		/// <param name="enable"></param>
		void EnableLayer(bool enable);

		/// <summary>
		/// Set the root depth that cameras should initialize at.
		/// </summary>
		/// <param name="depth">Depth.</param>
		void SetCameraDepth(int depth);

		/// <summary>
		/// Sets background image and layer alpha. Note: this has no effect when rendering is disabled for this layer!
		/// </summary>
		/// <param name="background"></param>
		/// <param name="alpha"></param>
		void SetBackground(Texture background, float alpha, Color color);

		/// <summary>
		/// Enables cameras, etc.
		/// </summary>
		void EnableRendering();

		/// <summary>
		/// Disables cameras etc.
		/// </summary>
		void DisableRendering(bool cameraOnly = true);

		/// <summary>
		/// In this function any layer should reset the camera setups to their default state (e.g. if they were disabled during the last render cycle)
		/// </summary>
		void ResetCameras();

		/// <summary>
		/// Called when this layer is fading in
		/// </summary>
		void OnFadeInStart();

		/// <summary>
		/// Called when this layer is fading in
		/// </summary>
		void OnFadingIn(float value);

		/// <summary>
		/// Called when this layer is fading in
		/// </summary>
		void OnFadeInEnd();

		/// <summary>
		/// Called when this layer is fading out
		/// </summary>
		void OnFadeOutStart();

		/// <summary>
		/// Unlike the other fade hooks, this one has no matching event declared on the interface.
		/// </summary>
		void OnFadeOutNoReturn();

		/// <summary>
		/// Called when this layer is fading out
		/// </summary>
		void OnFadingOut( float value);

		/// <summary>
		/// Called when this layer is fading out
		/// </summary>
		void OnFadeOutEnd();
	}
}
