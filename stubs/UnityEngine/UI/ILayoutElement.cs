// Stand-in for the Unity engine (UnityEngine.UI.ILayoutElement, ILayoutController, ILayoutSelfController): the
// layout roles the layout components play (internal here: the project implements none).
namespace UnityEngine.UI
{
    internal interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }

        void CalculateLayoutInputHorizontal();

        void CalculateLayoutInputVertical();
    }

    internal interface ILayoutController
    {
        void SetLayoutHorizontal();

        void SetLayoutVertical();
    }

    internal interface ILayoutSelfController : ILayoutController
    {
    }
}
