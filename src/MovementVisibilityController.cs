/*
 * A visibility controller that shows and hides a model by moving it between a start pose and an
 * end pose, without fading its materials. A Fader created from the unity provider supplies the
 * fade value. Both its fade-in and fade-out events go to one handler, which places the model with
 * UpdateTransform and then ends the fade. Show and Hide first wait on the base class's delayFader
 * before the movement starts.
 */
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.ObjectFader;
using Lorsavo.MagicLens.MLC;
using UnityEngine;

public class MovementVisibilityController : VisibilityController
{
	#region Fields

	private Quaternion startRotation;
	private Quaternion endRotation;
	private Fader fader;

	#endregion

	#region Constructor

	public MovementVisibilityController(string id, UnityModel unityModel, IUnityProvider unityProvider)
		: base(id, unityModel, unityProvider, 0, 0)
	{
		// Duration defaults to 1. The fader starts in the fade-out state at value 0, which matches
		// a hidden model.
		Duration = 1;

		fader = Fader.Create(unityProvider);
		fader.SetFaderValue(FadeState.FadeOut, 0);

		fader.FadeInEvent += HandleFadeEvent;
		fader.FadeOutEvent += HandleFadeEvent;
	}

	#endregion

	#region Properties

	public Vector3 StartPosition { get; set; }
	/// <summary>
	/// The angles are stored as a quaternion, so reading them back can give different but
	/// equivalent values; for example, (0, -90, 0) comes back as (0, 270, 0).
	/// </summary>
	public Vector3 StartEulerAngles
	{
		get
		{
			return startRotation.eulerAngles;
		}
		set
		{
			startRotation = Quaternion.Euler(value);
		}
	}

	public Vector3 EndPosition { get; set; }

	public Vector3 EndEulerAngles
	{
		get
		{
			return endRotation.eulerAngles;
		}
		set
		{
			endRotation = Quaternion.Euler(value);
		}
	}

	public float Duration { get; set; }

	#endregion

	#region Show

	public override void Show()
	{
		delayFader.FadeIn(DelayIn, StartMovementIn);
	}

	private void StartMovementIn()
	{
		OnFadeInStarted();
		// The model is moved to the start pose before it is activated, so it first appears there.
		UnityModel.Transform.position = StartPosition;
		UnityModel.Transform.rotation = startRotation;
		UnityModel.GameObject.SetActive(true);
		fader.FadeIn(Duration, null);
	}

	public override void ShowImmediate()
	{
		OnFadeInStarted();
		UnityModel.Transform.position = EndPosition;
		UnityModel.Transform.rotation = endRotation;
		UnityModel.GameObject.SetActive(true);
		fader.SetFaderValue(FadeState.FadeIn, 1);
		OnFadeInEnded();
	}

	#endregion

	#region Hide

	public override void Hide()
	{
		delayFader.FadeOut(DelayOut, StartMovementOut);
	}

	private void StartMovementOut()
	{
		OnFadeOutStarted();
		fader.FadeOut(Duration, null);
	}


	public override void HideImmediate()
	{
		OnFadeOutStarted();
		UnityModel.Transform.position = StartPosition;
		UnityModel.Transform.rotation = startRotation;
		UnityModel.GameObject.SetActive(false);
		fader.SetFaderValue(FadeState.FadeOut, 0);
		OnFadeOutEnded();
	}

	#endregion

	#region Events

	private void HandleFadeEvent(object sender, FadeEventArgs e)
	{
		UpdateTransform(e.FadeValue);

		if (e.FadeState == FadeState.FadeIn)
		{
			OnFadeInEnded();
		}
		else if (e.FadeState == FadeState.FadeOut)
		{
			UnityModel.GameObject.SetActive(false);
			OnFadeOutEnded();
		}
	}

	private void UpdateTransform(float value)
	{
		// A value of 0.5 places the model halfway between StartPosition and EndPosition, and
		// halfway between the two rotations.
		UnityModel.Transform.position = Vector3.Lerp(StartPosition, EndPosition, value);
		UnityModel.Transform.rotation = Quaternion.Lerp(startRotation, endRotation, value);
	}


	#endregion
}
