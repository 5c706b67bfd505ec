/*
 * Drives the reveal and retreat of one tree level from a single fader value, so the camera,
 * connection lines, trails, icons, labels and thumbnails all move in step. SetTreeLevel must be
 * called first: it picks the level and its nodes and puts the fader at its shown or hidden end.
 * Show and Hide capture the camera endpoints, start the fader and raise AnimationStartedEvent.
 * Every fader tick then lands in HandleFade, which spreads the parts over sub-ranges of the value
 * and raises AnimationCompletedEvent once the fader reports Visible or Pause.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.ObjectFader;
using UnityEngine;
using UnityEngine.Events;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class TreeLevelAnimation
    {
        private readonly IUnityProvider unityProvider;
        private readonly Fader fader;

        /// <summary>
        /// Set by SetTreeLevel. Show, Hide and every animate step dereference these, so they must
        /// be set before the fader runs.
        /// </summary>
        private TreeLevelBehaviour treeLevel;
        private List<TreeNodeBehaviour> nodes;
        /// <summary>
        /// Mirrors whether the node icons are active, so AnimateIcons toggles GameObjects only when
        /// the value crosses 0.4 rather than on every tick.
        /// </summary>
        private bool iconEnabled;

        private TreeCameraController treeCameraController;

        /// <summary>
        /// Camera endpoints captured by Show or Hide. AnimateCamera interpolates between them, with
        /// the start at fader value 0 and the end at 1.
        /// </summary>
        private Vector3 cameraStartPosition;
        private Vector3 cameraEndPosition;

        private Vector3 cameraStartLookAt;
        private Vector3 cameraEndLookAt;

        public event EventHandler<TreeLevelAnimationEventArgs> AnimationStartedEvent;
        public event EventHandler<TreeLevelAnimationEventArgs> AnimationCompletedEvent;

        public bool IsAnimationRunning { get; private set; }

        public TreeLevelAnimation(IUnityProvider unityProvider, TreeCameraController treeCameraController)
        {
            this.unityProvider = unityProvider;
            this.treeCameraController = treeCameraController;
            fader = Fader.Create(unityProvider);
            fader.FadeInEvent += HandleFade;
            fader.FadeOutEvent += HandleFade;
        }

        /// <summary>
        /// The enabled flag sets both the icon bookkeeping and the fader end. A level marked
        /// enabled starts fully shown (Visible, 1), and one marked disabled starts hidden (Pause,
        /// 0).
        /// </summary>
        public void SetTreeLevel(TreeLevelBehaviour treeLevel, bool enabled)
        {
            this.treeLevel = treeLevel;
            nodes = treeLevel.TreeNodes;
            iconEnabled = enabled;

            if (enabled)
            {
                fader.SetFaderValue(FadeState.Visible, 1.0f);
            }
            else
            {
                fader.SetFaderValue(FadeState.Pause, 0.0f);
            }
        }

        /// <summary>
        /// Starts from wherever the camera is now and heads for the level's stored view, so value 1
        /// frames this level.
        /// </summary>
        public void Show()
        {
            IsAnimationRunning = true;

            cameraStartPosition = treeCameraController.CameraPosition;
            cameraStartLookAt = treeCameraController.CameraLookAt;

            cameraEndPosition = treeLevel.CameraPosition;
            cameraEndLookAt = treeLevel.CameraLookAt;

            fader.FadeIn(1);
            OnAnimationStarted(true);
        }

        /// <summary>
        /// Requires treeLevel.ParentLevel to be set. AnimateCamera maps value 0 to the start and 1
        /// to the end, so here the parent level's view sits at 0 and the current camera at 1, on
        /// the same path Show uses.
        /// </summary>
        public void Hide()
        {
            IsAnimationRunning = true;

            cameraEndPosition = treeCameraController.CameraPosition;
            cameraEndLookAt = treeCameraController.CameraLookAt;

            cameraStartPosition = treeLevel.ParentLevel.CameraPosition;
            cameraStartLookAt = treeLevel.ParentLevel.CameraLookAt;

            fader.FadeOut(1);
            OnAnimationStarted(false);
        }

        /// <summary>
        /// Each part reads the same raw value and carves out its own window: camera and trails over
        /// 0–0.8, lines over 0.2–1.0, icons over 0.4–0.6, labels over 0.8–1.0 and thumbnails over
        /// 0.9–1.0. The same handler serves fade-in and fade-out, so a falling value plays the
        /// sequence backwards.
        /// </summary>
        private void HandleFade(object sender, FadeEventArgs e)
        {
            AnimateLines(e.FadeValue);
            AnimateLineTrails(e.FadeValue);
            AnimateCamera(e.FadeValue);
            AnimateIcons(e.FadeValue);
            AnimateThumbnails(e.FadeValue);
            AnimateLabels(e.FadeValue);

            // Visible marks the end of a show and Pause the end of a hide. The Showing flag of the
            // completion event is derived from which one arrived.
            if (e.FadeState == FadeState.Visible || e.FadeState == FadeState.Pause)
            {
                IsAnimationRunning = false;
                OnAnimationCompleted(e.FadeState == FadeState.Visible);
            }
        }

        private void AnimateLines(float animationValue)
        {
            // The line end jumps to its final point at once, and only the width grows, from 0 at
            // value 0.2 to node.LineWidth at 1.0. For example, value 0.6 gives a raw factor of 0.5
            // before easing.
            float t = GetEasedLerpFactor(animationValue, 0.2f, 0.8f);
            Vector3 parentPosition = treeLevel.ParentNode.IconTransform.localPosition;

            foreach (TreeNodeBehaviour node in nodes)
            {
                Vector3 targetPosition = node.LineEndPosition;
                node.LineRenderer.SetPosition(1, targetPosition);

                float lineWidth = Mathf.Lerp(0f, node.LineWidth, t);
                node.LineRenderer.SetWidth(lineWidth, lineWidth);
            }
        }

        private void AnimateLineTrails(float animationValue)
        {
            // Moves each trail from the parent icon toward the line end. It starts before the
            // width growth in AnimateLines, and it requires treeLevel.ParentNode.
            float t = GetEasedLerpFactor(animationValue, 0.0f, 0.8f);
            Vector3 parentPosition = treeLevel.ParentNode.IconTransform.localPosition;

            foreach (TreeNodeBehaviour node in nodes)
            {
                Vector3 targetPosition = node.LineEndPosition;
                Vector3 lerpPosition = Vector3.Lerp(parentPosition, targetPosition, t);
                node.TrailRenderer.transform.localPosition = lerpPosition;
            }
        }

        private void AnimateCamera(float animationValue)
        {
            // Finishes at value 0.8, so the camera is in place before labels and thumbnails
            // appear.
            float t = GetEasedLerpFactor(animationValue, 0.0f, 0.8f);

            Vector3 cameraPosition = Vector3.Lerp(cameraStartPosition, cameraEndPosition, t);
            Vector3 cameraLookAt = Vector3.Lerp(cameraStartLookAt, cameraEndLookAt, t);
            treeCameraController.SetCameraPosition(cameraPosition, cameraLookAt);
        }

        private void AnimateIcons(float animationValue)
        {
            // Above 0.4, icons are switched on and scaled from 0 to 1 over 0.4–0.6. At or below
            // 0.4 they are switched off, which also covers a hide passing back through the
            // threshold.
            if (animationValue > 0.4f)
            {
                if (iconEnabled == false)
                {
                    EnableIcon(true);
                }

                float t = GetEasedLerpFactor(animationValue, 0.4f, 0.2f);
                ScaleIcon(t);
            }
            else
            {
                if (iconEnabled)
                {
                    EnableIcon(false);
                }
            }
        }

        private void AnimateThumbnails(float animationValue)
        {
            if (animationValue > 0.9f)
            {
                // Thumbnails stay at scale 0 until 0.9 and reach full scale at 1.0. Value 0.95
                // gives a raw factor of 0.5.
                float t = GetEasedLerpFactor(animationValue, 0.9f, 0.1f);
                ScaleThumbnail(t);
            }
            else
            {
                ScaleThumbnail(0);
            }
        }

        private void AnimateLabels(float animationValue)
        {
            // Labels scale up over 0.8–1.0 and are forced to 0 below it, so a falling value leaves
            // none visible.
            if (animationValue > 0.8f)
            {
                float t = GetEasedLerpFactor(animationValue, 0.8f, 0.2f);
                ScaleLabel(t);
            }
            else
            {
                ScaleLabel(0);
            }
        }

        /// <summary>
        /// Keeps iconEnabled in sync with the GameObject state that AnimateIcons checks.
        /// </summary>
        private void EnableIcon(bool enable)
        {
            iconEnabled = enable;
            foreach (TreeNodeBehaviour node in nodes)
            {
                node.IconTransform.gameObject.SetActive(enable);
            }
        }

        /// <summary>
        /// Scales the image child rather than the icon root, so the icon stays active while its
        /// picture grows.
        /// </summary>
        private void ScaleIcon(float scaleFactor)
        {
            foreach (TreeNodeBehaviour node in nodes)
            {
                node.ImageTransform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
            }
        }

        private void ScaleThumbnail(float scaleFactor)
        {
            foreach (TreeNodeBehaviour node in nodes)
            {
                node.ThumbnailTransform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
            }
        }

        private void ScaleLabel(float scaleFactor)
        {
            foreach (TreeNodeBehaviour node in nodes)
            {
                node.TextMesh.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
            }
        }

        /// <summary>
        /// Maps a value to 0–1 within a window. For example, start 0.4, duration 0.2 and value 0.5
        /// give (0.5−0.4)/0.2 = 0.5; values outside the window clamp to 0 or 1.
        /// </summary>
        private float GetLerpFactor(float currentTime, float startTime, float duration)
        {
            return Mathf.Clamp01((currentTime - startTime) / duration);
        }

        /// <summary>
        /// Applies cubic in-out easing to the window factor, so each part starts and ends slowly.
        /// </summary>
        private float GetEasedLerpFactor(float currentTime, float startTime, float duration)
        {
            float t = GetLerpFactor(currentTime, startTime, duration);
            return global::EasingFunctions.CubicInOut(t);
        }

        private void OnAnimationStarted(bool showing)
        {
            // The handler is copied before the null check, so a subscriber removed between the
            // check and the call cannot cause a null invocation.
            EventHandler<TreeLevelAnimationEventArgs> handler = AnimationStartedEvent;

            if (handler != null)
            {
                TreeLevelAnimationEventArgs animationArgs = new TreeLevelAnimationEventArgs();
                animationArgs.Showing = showing;
                handler(this, animationArgs);
            }
        }

        private void OnAnimationCompleted(bool showing)
        {
            EventHandler<TreeLevelAnimationEventArgs> handler = AnimationCompletedEvent;

            if (handler != null)
            {
                TreeLevelAnimationEventArgs animationArgs = new TreeLevelAnimationEventArgs();
                animationArgs.Showing = showing;
                handler(this, animationArgs);
            }
        }

        /// <summary>
        /// On start, Showing is true for Show and false for Hide. On completion it is true for
        /// Visible and false for Pause.
        /// </summary>
        public class TreeLevelAnimationEventArgs : EventArgs
        {
            public bool Showing { get; set; }
        }
    }
}
