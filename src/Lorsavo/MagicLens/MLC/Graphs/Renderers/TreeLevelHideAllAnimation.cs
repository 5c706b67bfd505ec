/*
 * Flies the camera from its current view back to the first level of a stack of tree levels, driven
 * by one fader. SetTreeLevels copies the stack into a list ordered from the first level to the
 * most recent one. HideAllLevels resets the fader to zero and fades it in, and each fader tick
 * moves the camera. Once the fader reports Visible or Pause, AnimationCompletedEvent fires.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.ObjectFader;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class TreeLevelHideAllAnimation
    {
        private readonly IUnityProvider unityProvider;
        private readonly Fader fader;

        private TreeCameraController treeCameraController;

        private Vector3 cameraStartPosition;
        private Vector3 cameraEndPosition;

        private Vector3 cameraStartLookAt;
        private Vector3 cameraEndLookAt;

        public event EventHandler AnimationCompletedEvent;

        public bool IsAnimationRunning { get; private set; }
        /// <summary>
        /// After SetTreeLevels, index 0 is the earliest pushed level. Both this and TopLevel throw
        /// if no levels have been set.
        /// </summary>
        public TreeLevelBehaviour FirstLevel
        {
            get { return treeLevelList[0]; }
        }

        public TreeLevelBehaviour TopLevel
        {
            get { return treeLevelList[treeLevelList.Count - 1]; }
        }

        private List<TreeLevelBehaviour> treeLevelList;

        public TreeLevelHideAllAnimation(IUnityProvider unityProvider, TreeCameraController treeCameraController)
        {
            this.unityProvider = unityProvider;
            this.treeCameraController = treeCameraController;

            treeLevelList = new List<TreeLevelBehaviour>();

            fader = Fader.Create(unityProvider);
            // Only the fade-in event is handled, since HideAllLevels only starts a fade-in.
            fader.FadeInEvent += HandleFade;
        }

        public void SetTreeLevels(Stack<TreeLevelBehaviour> treeLevels)
        {
            treeLevelList.Clear();
            // Enumerating a Stack yields the most recently pushed item first, so after Reverse the
            // list runs from the bottom of the stack to its top.
            foreach(TreeLevelBehaviour treeLevel in treeLevels)
            {
                treeLevelList.Add(treeLevel);
            }

            treeLevelList.Reverse();
        }

        public void HideAllLevels()
        {
            IsAnimationRunning = true;

            cameraStartPosition = treeCameraController.CameraPosition;
            cameraStartLookAt = treeCameraController.CameraLookAt;

            cameraEndPosition = FirstLevel.CameraPosition;
            cameraEndLookAt = FirstLevel.CameraLookAt;

            // Resetting to Pause at 0 lets the fade start from the beginning even if an earlier
            // run left the fader at its end.
            fader.SetFaderValue(FadeState.Pause, 0);
            fader.FadeIn(1.0f);
        }

        private void HandleFade(object sender, FadeEventArgs e)
        {
            AnimateCamera(e.FadeValue);

            if (e.FadeState == FadeState.Visible || e.FadeState == FadeState.Pause)
            {
                IsAnimationRunning = false;
                OnAnimationCompleted();
            }
        }

        private void AnimateCamera(float animationValue)
        {
            // Uses the full 0–1 range, so the camera moves for the whole fade.
            float t = GetEasedLerpFactor(animationValue, 0.0f, 1);

            Vector3 cameraPosition = Vector3.Lerp(cameraStartPosition, cameraEndPosition, t);
            Vector3 cameraLookAt = Vector3.Lerp(cameraStartLookAt, cameraEndLookAt, t);
            treeCameraController.SetCameraPosition(cameraPosition, cameraLookAt);
        }

        private float GetLerpFactor(float currentTime, float startTime, float duration)
        {
            return Mathf.Clamp01((currentTime - startTime) / duration);
        }

        private float GetEasedLerpFactor(float currentTime, float startTime, float duration)
        {
            float t = GetLerpFactor(currentTime, startTime, duration);
            return global::EasingFunctions.CubicInOut(t);
        }

        private void OnAnimationCompleted()
        {
            EventHandler handler = AnimationCompletedEvent;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
