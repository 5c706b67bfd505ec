/*
 * Animates a hierarchical menu appearing and disappearing, and opens one submenu at a time inside
 * a scroll view. Two faders drive everything. The menu fader's value sets the menu's canvas alpha
 * and slides the menu in from an offset position. The submenu fader's value goes to
 * TransformButton, which grows the content, pushes the following items down and steers the scroll
 * position. ShowSubMenu records the transforms to move, their start positions and the viewport
 * targets before fading in; HideSubMenu recomputes the targets and fades the same transforms back.
 * Awake must run before any public method, because it creates the faders and lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using Lorsavo.MagicLens.Experience.ObjectFader;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    public class HierarchicalMenuFader : MonoBehaviourWithLogger
    {
        [Inject]
        protected IUnityProvider unityProvider = null;        

        [SerializeField]
        private float duration;

        [SerializeField]
        private HierarchicalMenu menu = null;

        [SerializeField]
        private CanvasGroup menuCanvasGroup = null;

        [SerializeField]
        private ScrollRect scrollRect = null;

        [SerializeField]
        private float maxMenuHeight;
        
        [SerializeField]
        private float scrollHandleHeight;

        [SerializeField]
        private float moveOffset;

        public event EventHandler MenuVisibleEvent;

        public event EventHandler MenuHiddenEvent;

        public event EventHandler SubMenuVisibleEvent;

        public event EventHandler SubMenuHiddenEvent;

        private Fader menuFader;

        private Fader subMenuFader;        

        /// <summary>
        /// Index of the parent item whose submenu is open, or -1 when none is open.
        /// </summary>
        private int menuIndex;

        /// <summary>
        /// Full height of the open submenu's content; TransformButton scales it by the fade value.
        /// </summary>
        private float subMenuHeight;
        
        /// <summary>
        /// Target distance of the parent item below the viewport top with the submenu fully open;
        /// TransformButton interpolates from the closed target to this one.
        /// </summary>
        private float positionInViewPortOpen;

        private float positionInViewPortClosed;

        /// <summary>
        /// Parent item's distance from the content top, as the positive of its anchored y.
        /// </summary>
        private float menuItemPosition;

        private RectTransform menuTransform;
        
        private Vector2 menuStartPosition;

        private Vector2 menuEndPosition;

        /// <summary>
        /// Parallel to animateTransforms: entry i is the local position that animateTransforms[i]
        /// had when the submenu began opening.
        /// </summary>
        private List<Vector3> startPositions;

        private List<RectTransform> animateTransforms;

        public bool IsMenuVisible
        {
            get
            {
                // True while fading in, fully shown or fading out; only FADED_OUT counts as
                // hidden.
                return menuFader.FadeState != FadeState.FADED_OUT;
            }
        }

        public float SubMenuHeight
        {
            get
            {
                return subMenuHeight;
            }
        }

        public void ToggleMenu()
        {
            // A menu that is still fading out counts as hidden, so toggling it turns back into a
            // fade-in.
            if (menuFader.FadeState == FadeState.FADED_OUT || 
                menuFader.FadeState == FadeState.FADING_OUT)
            {
                ShowMenu();                  
            }
            else
            {           
                HideMenu();
            }
        }

        public void ShowMenu()
        {
            // The object is activated before the fade so the fade updates are visible;
            // HandleMenuFadeOut deactivates it again once the menu is fully faded out.
            menuTransform.gameObject.SetActive(true);
            menuFader.FadeIn(duration);
            UpdateViewPort();
        }

        public void HideMenu()
        {            
            menuFader.FadeOut(duration);
        }

        public void ToggleSubMenu(int menuIndex)
        {
            // The same index closes the open submenu. Any other index first closes the current one
            // and opens the new one from the callback. If none is open, HideSubMenu runs that
            // callback at once.
            if (this.menuIndex == menuIndex)
            {
                HideSubMenu();
            }
            else
            {
                HideSubMenu(() =>
                {                           
                    ShowSubMenu(menuIndex);
                });
            }
        }

        public void ShowSubMenu(int menuIndex)
        {
            // menuIndex must be a valid index into the parent list, and that item's SubMenu must
            // be set, or the lookups below throw.
            this.menuIndex = menuIndex;        
            startPositions.Clear();
            animateTransforms.Clear();

            HierarchicalMenuItem parentMenuItem = menu.MenuItems.MenuItems[menuIndex];
            HierarchicalMenuItems subMenuItems = parentMenuItem.SubMenu;            
            subMenuHeight = subMenuItems.ContentTransform.rect.height;
            menuItemPosition = -parentMenuItem.RectTransform.anchoredPosition.y;
            CalculateScrollRectPositions(parentMenuItem, true);
            // The mask grows by the full submenu height at once rather than step by step, so it
            // already covers the area the items move into.
            menu.MenuItems.MaskTransform.SetSizeDeltaY(menu.MenuItems.MaskTransform.rect.height + subMenuHeight);
            // The submenu content and every item after the parent move down together; items at or
            // above the parent stay where they are.
            startPositions.Add(subMenuItems.ContentTransform.localPosition);
            animateTransforms.Add(subMenuItems.ContentTransform);

            for (int i = menuIndex + 1; i < menu.MenuItems.ItemCount; ++i)
            {
                startPositions.Add(menu.MenuItems.MenuItems[i].RectTransform.localPosition);
                animateTransforms.Add(menu.MenuItems.MenuItems[i].RectTransform);
            }

            subMenuFader.FadeIn(duration);
        }

        public void HideSubMenu()
        {
            HideSubMenu(null);
        }

        public void HideSubMenu(Action callbackAction)
        {
            // With no submenu open there is nothing to animate, so the callback runs directly,
            // which lets ToggleSubMenu still open a new submenu.
            if (menuIndex < 0)
            {
                if (callbackAction != null)
                {
                    callbackAction();
                }
                
                return;
            }

            // Computed before menuIndex is cleared, because it needs the parent item. The start
            // positions recorded by ShowSubMenu are reused, so fading to 0 returns the items to
            // them.
            CalculateScrollRectPositions(menu.MenuItems.MenuItems[menuIndex], false);
            // Cleared before the fade starts, so a toggle during the fade-out already sees no
            // submenu open.
            menuIndex = -1;
            subMenuFader.FadeOut(duration, callbackAction);
        }

        public void ResetFader()
        {            
            menuIndex = -1;
            menuFader.SetFaderValue(FadeState.FADED_OUT, 0f);
            subMenuFader.SetFaderValue(FadeState.FADED_OUT, 0f);
            // Scrolls the ScrollRect to normalized position zero and puts its content back at the
            // local origin.
            scrollRect.normalizedPosition = Vector2.zero;
            scrollRect.content.transform.localPosition = Vector3.zero;
        }

        private void UpdateViewPort()
        {
            // For example, content 300 high with maxMenuHeight 400 gives a viewport of 300;
            // content 700 high is capped at 400.
            float viewPortHeight = Mathf.Min(menu.MenuItems.ContentTransform.sizeDelta.y, maxMenuHeight);
            ((RectTransform)scrollRect.transform).SetSizeDeltaY(viewPortHeight);
        }

        private void Awake()
        {
            // Must come before Fader.Create, because BuildUp is what fills unityProvider.
            IoCContainer.Instance.BuildUp(this);
            menuIndex = -1;
            menuFader = Fader.Create(unityProvider);
            menuFader.FadeInEvent += HandleMenuFadeIn;
            menuFader.FadeOutEvent += HandleMenuFadeOut;
            subMenuFader = Fader.Create(unityProvider);
            subMenuFader.FadeInEvent += HandleSubMenuFadeIn;
            subMenuFader.FadeOutEvent += HandleSubMenuFadeOut;

            menuTransform = menuCanvasGroup.GetComponent<RectTransform>();
            // The serialized anchored position is taken as the fully shown position; the start
            // position sits moveOffset above it in y.
            menuEndPosition = menuTransform.anchoredPosition;
            menuStartPosition = new Vector2(menuEndPosition.x, menuEndPosition.y + moveOffset);

            // Applies the faders' initial value to alpha and position at startup.
            UpdateMenuFader();

            startPositions = new List<Vector3>();
            animateTransforms = new List<RectTransform>();

            if (scrollRect.verticalScrollbar != null)
            {
                // ScrollRect sets the scrollbar size itself as it updates, so the fixed handle
                // size is applied again on every scroll change.
                scrollRect.onValueChanged.AddListener((Vector2 pos) =>
                                                      {
                                                          UpdateScrollHandle();
                                                      });
            }
        }

        /// <summary>
        /// Sets the two viewport targets for a parent item. An item's viewport position is its
        /// content offset minus the scroll distance, (1 - normalized) * (content height -
        /// maxMenuHeight). Example of opening: item at 300, content 600, maxMenuHeight 400,
        /// normalized 0.5 give a scroll of 100, so the closed target is 200. An item 50 high with a
        /// 200 submenu would then end at 450, which is 50 past the bottom, so the open target
        /// becomes 150.
        /// </summary>
        private void CalculateScrollRectPositions(HierarchicalMenuItem item, 
            bool openSubMenu)
        { 
            // first, lets save the current scroll rect position and height
            //
            float itemPosition = -item.RectTransform.anchoredPosition.y;
            float startContentHeight = menu.MenuItems.ContentHeight;
            float parentSubMenuHeight = item.SubMenu.ContentTransform.rect.height;
            float endContentHeight = startContentHeight + parentSubMenuHeight;
            float normalizedPosition = scrollRect.verticalNormalizedPosition;
            
            if (openSubMenu)
            {
                // while opened, we want the menu item to be visible
                //
                float itemHeight = item.RectTransform.rect.height + parentSubMenuHeight;
                // Stays -2 when the item plus its submenu is not shorter than the viewport; -2 is
                // also the floor for the open target.
                float desiredViewPortPosition = -2;
                float desiredViewPortTop = itemPosition - (1.0f - normalizedPosition) * (startContentHeight - maxMenuHeight);
                
                if (itemHeight < maxMenuHeight)
                {
                    desiredViewPortPosition = desiredViewPortTop;
                    float distanceToBottom = maxMenuHeight - (desiredViewPortTop + itemHeight);
                    
                    // The item is moved up only when it would overflow the bottom; otherwise it
                    // keeps its current place in the viewport.
                    if (distanceToBottom < 0)
                    {
                        desiredViewPortPosition += distanceToBottom;
                    }
                }
                
                positionInViewPortClosed = desiredViewPortTop;
                positionInViewPortOpen = Mathf.Max(desiredViewPortPosition, -2);
            }
            else
            {
                // When closing, both targets use the expanded content height, so the item holds
                // its viewport position while the content shrinks.
                float closedScrollRectPosition = itemPosition - (1.0f - normalizedPosition) * (endContentHeight - maxMenuHeight);
                positionInViewPortClosed = closedScrollRectPosition;
                positionInViewPortOpen = closedScrollRectPosition;
            }
        }

        private void UpdateScrollHandle()
        {
            if (scrollRect.verticalScrollbar != null)
            {
                RectTransform scrollHandle = scrollRect.verticalScrollbar.transform as RectTransform;
                // For example, a handle height of 40 on a scrollbar 400 high gives a size of 0.1.
                scrollRect.verticalScrollbar.size = scrollHandleHeight / scrollHandle.rect.height;
            }
        }

        private void OnDestroy()
        {
            // Detaches this component from both faders so they stop calling it after it is
            // destroyed.
            menuFader.FadeInEvent -= HandleMenuFadeIn;
            menuFader.FadeOutEvent -= HandleMenuFadeOut;
            subMenuFader.FadeInEvent -= HandleSubMenuFadeIn;
            subMenuFader.FadeOutEvent -= HandleSubMenuFadeOut;
        }

        private void UpdateMenuFader()
        {
            menuCanvasGroup.alpha = menuFader.FadeValue;
            // For example, an end y of 0 and a moveOffset of 20 give y 10 at fade value 0.5.
            menuTransform.anchoredPosition = Vector2.Lerp(menuStartPosition, menuEndPosition, menuFader.FadeValue);
            UpdateScrollHandle();
        }

        /// <summary>
        /// Applies a submenu fade value from 0 to 1. The content grows by that share of
        /// subMenuHeight, the viewport is refitted, the scroll is steered and the recorded
        /// transforms shift down by the same amount.
        /// </summary>
        private void TransformButton(float lerpFactor)
        {   			
			float currentSubMenuHeight = subMenuHeight * lerpFactor;
			float totalHeight = menu.MenuItems.ContentHeight + currentSubMenuHeight;
			
			menu.MenuItems.ContentTransform.SetSizeDeltaY(menu.MenuItems.ContentHeight + currentSubMenuHeight);          
            UpdateViewPort();
            
            // Scrolling is adjusted only when the content is taller than the viewport.
            if (totalHeight > maxMenuHeight)
            {
                float scrollRectPosition = Mathf.Lerp(positionInViewPortClosed, 
                                                      positionInViewPortOpen, 
                                                      lerpFactor);
                                                      
                // Inverts the viewport position formula. Continuing the example: at fade 1 the
                // total is 800 and the target is 150, so the scroll is 300 - 150 = 150 and the
                // normalized position is 1 - 150/400 = 0.625.
                scrollRect.verticalNormalizedPosition =  Mathf.Clamp01(1 - (menuItemPosition - scrollRectPosition) / (totalHeight - maxMenuHeight));
            }

            for (int i = 0; i < animateTransforms.Count; ++i)
            {
                Vector3 startPos = startPositions[i];
                // The shift is measured from the recorded start, so repeated calls don't add up.
                startPos.y -= currentSubMenuHeight;
                animateTransforms[i].localPosition = startPos;
            }
        }

        private void HandleMenuFadeIn(object sender, FadeEventArgs e)
        {
            UpdateMenuFader();

            // Every fade event refreshes the visuals, but the public event is raised only once the
            // fader reports FADED_IN.
            if (menuFader.FadeState == FadeState.FADED_IN)
            {
                OnMenuVisible();
            }
        }

        private void HandleMenuFadeOut(object sender, FadeEventArgs e)
        {   
            UpdateMenuFader();

            if (menuFader.FadeState == FadeState.FADED_OUT)
            {
                // The object is deactivated only at the end of the fade, so it stays visible while
                // fading out.
                menuTransform.gameObject.SetActive(false);
                OnMenuHidden();
            }
        }

        private void HandleSubMenuFadeIn(object sender, FadeEventArgs e)
        {            
            // Uses the value carried by the event rather than reading the fader.
            TransformButton(e.FadeValue);

            if (e.FadeState == FadeState.FADED_IN)
            {    
                OnSubMenuVisible();
            }
        }

        private void HandleSubMenuFadeOut(object sender, FadeEventArgs e)
        {
            TransformButton(e.FadeValue);

            if (e.FadeState == FadeState.FADED_OUT)
            {
                OnSubMenuHidden();
            }
        }

        private void OnMenuVisible()
        {
            // Copying the delegate to a local first keeps it from turning null between the check
            // and the call.
            EventHandler handler = MenuVisibleEvent;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnMenuHidden()
        {
            EventHandler handler = MenuHiddenEvent;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnSubMenuVisible()
        {
            EventHandler handler = SubMenuVisibleEvent;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnSubMenuHidden()
        {
            EventHandler handler = SubMenuHiddenEvent;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
