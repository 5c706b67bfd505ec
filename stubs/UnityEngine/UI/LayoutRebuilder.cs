// Stand-in for the Unity engine (UnityEngine.UI.LayoutRebuilder, with LayoutUtility's size rules): rebuilds a layout
// root as Unity does: horizontal input bottom-up, horizontal control top-down, then the same vertically. Marked
// roots are rebuilt once per frame after LateUpdate (CanvasUpdate), or at once by ForceRebuildLayoutImmediate.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        internal static readonly List<LayoutGroup> groups = new List<LayoutGroup>();
        private static readonly List<RectTransform> dirtyRoots = new List<RectTransform>();

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            Calculate(layoutRoot, 0);
            Control(layoutRoot, 0);
            Calculate(layoutRoot, 1);
            Control(layoutRoot, 1);
        }

        /// <summary>Marks the topmost layout root above the rect (up through enabled layout groups) for the next
        /// rebuild.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null)
            {
                return;
            }
            RectTransform layoutRoot = rect;
            for (RectTransform parent = rect.parent as RectTransform; parent != null && Enabled<LayoutGroup>(parent).Count > 0; parent = parent.parent as RectTransform)
            {
                layoutRoot = parent;
            }
            if (layoutRoot == rect && Enabled<ILayoutController>(rect).Count == 0)
            {
                return;
            }
            if (!dirtyRoots.Contains(layoutRoot))
            {
                dirtyRoots.Add(layoutRoot);
            }
            CanvasUpdate.EnsureHooked();
        }

        /// <summary>The frame's layout pass: groups whose size or active children changed are marked, then every
        /// marked root is rebuilt.</summary>
        internal static void RebuildDirty()
        {
            foreach (LayoutGroup group in groups.ToArray())
            {
                if (group.InputsChanged())
                {
                    MarkLayoutForRebuild((RectTransform)group.transform);
                }
            }
            RectTransform[] roots = dirtyRoots.ToArray();
            dirtyRoots.Clear();
            foreach (RectTransform root in roots)
            {
                if (root != null && root.gameObject.activeInHierarchy)
                {
                    EngineHost.Call(() => ForceRebuildLayoutImmediate(root));
                }
            }
            foreach (LayoutGroup group in groups.ToArray())
            {
                group.InputsChanged();
            }
        }

        private static List<T> Enabled<T>(Transform rect) where T : class
        {
            List<T> found = new List<T>();
            foreach (Component component in rect.GetComponents<Component>())
            {
                Behaviour behaviour = component as Behaviour;
                if (component is T && (behaviour == null || behaviour.isActiveAndEnabled))
                {
                    found.Add(component as T);
                }
            }
            return found;
        }

        private static void Calculate(RectTransform rect, int axis)
        {
            if (rect == null)
            {
                return;
            }
            List<ILayoutElement> elements = Enabled<ILayoutElement>(rect);
            if (elements.Count == 0 && rect.GetComponent<LayoutGroup>() == null)
            {
                return;
            }
            for (int i = 0; i < rect.childCount; i++)
            {
                Calculate(rect.GetChild(i) as RectTransform, axis);
            }
            foreach (ILayoutElement element in elements)
            {
                if (axis == 0)
                {
                    element.CalculateLayoutInputHorizontal();
                }
                else
                {
                    element.CalculateLayoutInputVertical();
                }
            }
        }

        private static void Control(RectTransform rect, int axis)
        {
            if (rect == null)
            {
                return;
            }
            List<ILayoutController> controllers = Enabled<ILayoutController>(rect);
            if (controllers.Count == 0)
            {
                return;
            }
            controllers.Sort((a, b) => (b is ILayoutSelfController).CompareTo(a is ILayoutSelfController));
            foreach (ILayoutController controller in controllers)
            {
                if (axis == 0)
                {
                    controller.SetLayoutHorizontal();
                }
                else
                {
                    controller.SetLayoutVertical();
                }
            }
            for (int i = 0; i < rect.childCount; i++)
            {
                Control(rect.GetChild(i) as RectTransform, axis);
            }
        }

        #region LayoutUtility

        internal static float GetMinSize(RectTransform rect, int axis)
        {
            return Property(rect, e => axis == 0 ? e.minWidth : e.minHeight);
        }

        internal static float GetPreferredSize(RectTransform rect, int axis)
        {
            return Mathf.Max(GetMinSize(rect, axis), Property(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight));
        }

        internal static float GetFlexibleSize(RectTransform rect, int axis)
        {
            return Property(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight);
        }

        /// <summary>The value of the highest-priority layout elements on the rect that set it (>= 0), the largest
        /// of them; 0 when none does.</summary>
        private static float Property(RectTransform rect, Func<ILayoutElement, float> property)
        {
            // Unity returns the default value when an enabled ILayoutIgnorer on the rect ignores
            // layout; this stub reads the elements regardless.
            float result = 0f;
            int maxPriority = int.MinValue;
            foreach (ILayoutElement element in Enabled<ILayoutElement>(rect))
            {
                int priority = element.layoutPriority;
                float value = property(element);
                if (priority < maxPriority || value < 0f)
                {
                    continue;
                }
                if (priority > maxPriority || value > result)
                {
                    result = value;
                    maxPriority = priority;
                }
            }
            return result;
        }

        #endregion
    }
}
