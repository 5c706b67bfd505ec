/*
 * Drives a ScreenRelativeObjectRotator on the same object during a layer zoom transition. Awake
 * injects dependencies, finds the rotator, switches it and its drivers off, and tells a focus
 * click handler, if one is present, to keep handling clicks while focused. EnableColliders
 * switches the rotator, its drivers and optionally the collider on or off, saving the rotation
 * when turning off. HandleLayerTransition takes transition progress and, once it passes a
 * threshold, turns the object by startEuler scaled by eased progress and blends in the saved
 * rotation.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using Lorsavo.MagicLens.Experience.FocusManagement;
using Lorsavo.MagicLens.Experience.ObjectRotation;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC {
    public class ScreenRelativeObjectRotatorZoom : MonoBehaviour
    {
        /// <summary>
        /// Progress from 0 to 1 at which the rotation animation starts; below it
        /// HandleLayerTransition leaves the rotator untouched.
        /// </summary>
        [RangeAttribute(0, 1)]
        [SerializeField]
        private float rotationAnimationZoomIn = .45f;

        [SerializeField]
        private EasingFunctions.EasingType rotationAnimationZoomInEase;

        [SerializeField]
        private Vector2 startEuler;

        private ScreenRelativeObjectRotator objectRotator;

        private bool enableColliders;

        /// <summary>
        /// Ensures SetRotationAxis runs once per transition; cleared when colliders are disabled.
        /// </summary>
        private bool axisSet;

        /// <summary>
        /// Extra rotation blended in by the animation factor; reset to identity when progress is
        /// exactly 0.
        /// </summary>
        private Quaternion rotationCurrent = Quaternion.identity;

        private bool wasFadingIn;

        [SerializeField]
        private bool deactivateColliderOnNotRotate;
        private void Awake()
        {
            IoCContainer.Instance.BuildUp(this);
            objectRotator = GetComponent<ScreenRelativeObjectRotator>();
            // EnableRotator uses objectRotator, so the rotator must be fetched first.
            EnableRotator(false);
            FocusPointClickHandler click =  GetComponent<FocusPointClickHandler>();
            if (click != null)
            {
                click.SetDisableHandlerOnFocused(false);
            }
            UpdateCollider();
        }

        private void UpdateCollider()
        {
            if (deactivateColliderOnNotRotate)
            {
                // The collider follows enableColliders only when deactivateColliderOnNotRotate is
                // set.
                GetComponent<Collider>().enabled = enableColliders;
            }
        }

        public void EnableColliders(bool enable)
        {
            enableColliders = enable;
            if (enableColliders)
            {
                EnableRotator(true);
            }
            else
            {
                EnableRotator(false);

                objectRotator.DisableOwnAxisHandling();

                axisSet = false;
            }

            UpdateCollider();

            if (!enableColliders)
            {
                // Saved after the rotator is switched off, so a later transition can blend back to
                // this pose.
                rotationCurrent = objectRotator.RotationCurrentLocal;
            }
        }

        public void HandleLayerTransition(float percentage, bool isFadingIn)
        {
            if (percentage == 0f)
            {
                rotationCurrent = Quaternion.identity;
            }
            Quaternion rotationBefore = objectRotator.RotationCurrentLocal;

            if (percentage >= rotationAnimationZoomIn)
            {
                if (!axisSet)
                {
                    axisSet = true;
                    objectRotator.SetRotationAxis();
                }
                // Example: with threshold 0.45 and progress 0.725, InverseLerp gives 0.5 before
                // easing; progress 1 gives the full factor.
                float animFactor = Mathf.InverseLerp(rotationAnimationZoomIn, 1, percentage).Ease(rotationAnimationZoomInEase);
                
                // Manual rotation is cleared each call, so startEuler times animFactor acts as an
                // absolute pose rather than adding up frame by frame.
                objectRotator.ResetManualRotation();
                objectRotator.Rotate(startEuler * animFactor);

                //needed when modelrotation is active
                objectRotator.DoCorrect(animFactor);

                if (wasFadingIn && !isFadingIn)
                {
                    // the fade-out's first frame, whatever its percentage: the rotation beyond the fade's own pose,
                    // so a fade-out starts where the object is
                    rotationCurrent = Quaternion.Inverse(objectRotator.RotationCurrentLocal) * rotationBefore;
                }
                wasFadingIn = isFadingIn;

                // At factor 0 none of the saved rotation applies; at 1 all of it does.
                objectRotator.RotationCurrentLocal *= Quaternion.Lerp(Quaternion.identity, rotationCurrent, animFactor); ;
            }
        }


        private void EnableRotator(bool enable)
        {
            // Every component on the object that implements the driver interface is switched along
            // with the rotator.
            foreach (IScreenRelativeObjectRotatorDriver driver in gameObject.GetComponentsByInterface<IScreenRelativeObjectRotatorDriver>())
            {
                driver.SetEnabled(enable);
            }
            objectRotator.enabled = enable;
        }
        /// <summary>
        /// Left-right angles turn about the rotator's up axis and up-down angles, negated, about
        /// its right axis, both carried into world space by the viewer-to-world matrix; the up-down
        /// turn follows the left-right one in the product.
        /// </summary>
        private Quaternion ConvertRotationViewer2World(float rotateLeftRight, float rotateUpDown)
        {
            Matrix4x4 matrix = objectRotator.GetViewerSystem2WorldMatrix();

            Vector3 axisUp = objectRotator.axisUp;
            Vector3 axisRight = objectRotator.axisRight;
            Vector3 axisUpTransformed = matrix.MultiplyVector(axisUp);
            Vector3 axisRightTransformed = matrix.MultiplyVector(axisRight);

            Quaternion rotDelta = Quaternion.identity;

            rotDelta *= Quaternion.AngleAxis(rotateLeftRight, axisUpTransformed);
            rotDelta *= Quaternion.AngleAxis(-rotateUpDown, axisRightTransformed);

            return rotDelta;
        }


    }
}
