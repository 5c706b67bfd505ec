/*
 * Shows the view point named by focusPointId when its object is tapped, and remembers it until
 * that view point's view reports that it is hidden.
 */
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.MLC;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.Experience.FocusManagement
{
    /// <summary>
    /// A tap on its object shows the configured focus point. By default it ignores taps while that focus point is
    /// shown, until its view is hidden.
    /// </summary>
    public class FocusPointClickHandler : TapBehaviour
    {
        [SerializeField]
        private string focusPointId;

        [SerializeField]
        private bool disableHandlerOnFocused = true;

        [Inject]
        protected IMagicLensSetup magicLensSetup;

        private IViewPoint focusedViewPoint;

        public void SetDisableHandlerOnFocused(bool disable)
        {
            this.disableHandlerOnFocused = disable;
        }

        public override void OnTap(PointerEventData eventData)
        {
            // With the flag off, taps are handled while the view point is shown, and each tap
            // subscribes to the hidden event again.
            if (disableHandlerOnFocused && focusedViewPoint != null)
            {
                return;
            }

            // Injection runs at tap time, so magicLensSetup is filled in before the lookup below.
            IoCContainer.Instance.BuildUp(this);
            IViewPoint viewPoint = magicLensSetup.MagicLensApp.ViewPoints[focusPointId];
            if (viewPoint == null)
            {
                Log.Error("Could not show focus point with id: " + focusPointId);
                return;
            }

            focusedViewPoint = viewPoint;
            viewPoint.View.ViewHiddenEvent += HandleViewHidden;
            viewPoint.Show();
        }

        private void HandleViewHidden(object sender, ViewEventArgs e)
        {
            // The handler detaches from the view that raised the event, then clears the remembered
            // view point so taps are accepted again.
            e.View.ViewHiddenEvent -= HandleViewHidden;
            focusedViewPoint = null;
        }
    }
}
