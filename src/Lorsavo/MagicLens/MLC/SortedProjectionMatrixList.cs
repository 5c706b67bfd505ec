/*
 * Combines the projection matrices of registered changers, kept in ascending priority order, into
 * one camera projection before each render. OnPreRender first applies the combination to the
 * attached camera, then computes it again into ProjectionMatrix and Fov without touching the
 * camera. Each pass raises EventCameraSettingsChanged when its matrix or field of view changed, so
 * one frame can raise the event twice.
 */
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using Lorsavo.MagicLens.Experience.ARCameraManagement;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    [RequireComponent(typeof(Camera))]
    public class SortedProjectionMatrixList : MonoBehaviourWithLogger
    {
        /// <summary>
        /// When true, the combined changer matrix premultiplies the camera's default perspective;
        /// when false, it replaces that perspective.
        /// </summary>
        public bool multiplyDefaultCamMatrix = false;
        List<IProjectionMatrixChanger> listChangers = new List<IProjectionMatrixChanger>();

        private Camera cam;
        private Matrix4x4 proj = Matrix4x4.identity;
        private float fov;

        public event EventHandler EventCameraSettingsChanged;

        public void AddProjectionMatrixChanger(IProjectionMatrixChanger projectionMatrixChanger)
        {
            listChangers.Add(projectionMatrixChanger);
            // Re-sorted on each add, lowest GetPriority first. List.Sort is not stable, so
            // changers with equal priority may swap order.
            listChangers.Sort(new Comparison<IProjectionMatrixChanger>(PrioritySorter));
        }

        public void RemoveProjectionMatrixChanger(IProjectionMatrixChanger projectionMatrixChanger)
        {
            listChangers.Remove(projectionMatrixChanger);
        }

        public Camera Camera { get { return Cam; } }

        public Matrix4x4 ProjectionMatrix { get { return proj; } }
        public float Fov { get { return fov; } }

        int PrioritySorter(IProjectionMatrixChanger c1, IProjectionMatrixChanger c2)
        {
            return c1.GetPriority().CompareTo(c2.GetPriority());
        }

        Camera Cam
        {
            get
            {
                return cam;
            }
        }

        private void UpdateCameraMatrix()
        {
            Matrix4x4 oldMatrix = Cam.projectionMatrix;
            float oldFov = Cam.fieldOfView;

            // Resetting first lets the multiply case build on the camera's own default projection,
            // and leaves that default in place when no changers are registered.
            Cam.ResetProjectionMatrix();

            if (listChangers.Count > 0)
            {
                Matrix4x4 totalMatrix = listChangers[0].GetProjectionMatrix();

                for (int i = 1; i < listChangers.Count; i++)
                {
                    // Accumulated left to right: with changers P0, P1 and P2, the result is P0 *
                    // P1 * P2.
                    totalMatrix = totalMatrix * listChangers[i].GetProjectionMatrix();
                }

                if (multiplyDefaultCamMatrix)
                {
                    Cam.projectionMatrix = totalMatrix * Cam.projectionMatrix;
                }
                else
                {
                    // Without the default matrix, the field of view comes from the last
                    // (highest-priority) changer's matrix alone.
                    var fov = listChangers[listChangers.Count - 1].GetProjectionMatrix().ComputeFieldOfView();

                    Cam.projectionMatrix = totalMatrix;

                    Cam.fieldOfView = fov;
                }
            }

            // The matrix comparison is exact, while a field-of-view change counts only when it
            // exceeds float.Epsilon.
            if (oldMatrix != Cam.projectionMatrix || Mathf.Abs(oldFov - Cam.fieldOfView) > float.Epsilon)
            {
                OnProjectionMatrixChanged();
            }
        }

        private void UpdateCameraMatrixWithoutAfterEffect()
        {
            Matrix4x4 oldMatrix = proj;
            float oldFov = fov;

            float curFov = 0;
            // With no changers, this pass reports the identity matrix and a field of view of 0.
            Matrix4x4 curProj = Matrix4x4.identity;

            if (listChangers.Count > 0)
            {
                Matrix4x4 totalMatrix = listChangers[0].GetProjectionMatrix();

                for (int i = 1; i < listChangers.Count; i++)
                {
                    totalMatrix = totalMatrix * listChangers[i].GetProjectionMatrix();
                }

                if (multiplyDefaultCamMatrix)
                {
                    // The default perspective is rebuilt from the camera's fov, aspect and clip
                    // planes, because this pass never reads or resets the camera's matrix.
                    curProj = totalMatrix * Matrix4x4.Perspective(Cam.fieldOfView, Cam.aspect, Cam.nearClipPlane, Cam.farClipPlane);
                    curFov = curProj.ComputeFieldOfView();
                }
                else
                {
                    curFov = listChangers[listChangers.Count - 1].GetProjectionMatrix().ComputeFieldOfView();
                    curProj = totalMatrix;
                }
            }

            // proj and fov are stored only when they changed, so the properties keep their last
            // values otherwise.
            if (oldMatrix != curProj || Mathf.Abs(oldFov - curFov) > float.Epsilon)
            {
                proj = curProj;
                fov = curFov;
                OnProjectionMatrixChanged();
            }
        }

        void Awake()
        {
            // RequireComponent guarantees a Camera on the same GameObject.
            cam = GetComponent<Camera>();
        }

        private void OnPreRender()
        {
            UpdateCameraMatrix();

            UpdateCameraMatrixWithoutAfterEffect();
        }

        private void OnProjectionMatrixChanged()
        {
            if (EventCameraSettingsChanged != null)
            {
                EventCameraSettingsChanged(this, EventArgs.Empty);
            }
        }
    }
}
