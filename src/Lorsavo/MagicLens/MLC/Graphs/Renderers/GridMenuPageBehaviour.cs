/*
 * Lays out one page of up to six menu items in a GridLayoutGroup, with cells taken from a pool.
 * The static helpers map global item indices and counts to pages. The layout is recomputed
 * whenever the item count or the alignment changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class GridMenuPageBehaviour : MonoBehaviour
    {
        public const int MaxItemCount = 6;

        static readonly Lorsavo.MagicLens.Core.Logger.ILogger Log = Lorsavo.MagicLens.Core.Logger.LoggerFactory.GetLoggerForClass();

        public enum ItemAlignment
        {
            Centered,
            Flow
        }

        [SerializeField]
        private GridLayoutGroup gridLayoutGroup;
        [SerializeField]
        private GridMenuItemBehaviour menuItemTemplate;

        private GridMenuObjectPool<GridMenuItemBehaviour> itemPool;

        private ItemAlignment pageAlignment;

        private Transform ItemsRoot { get { return this.gridLayoutGroup.transform; } }

        public int ItemCount
        {
            get
            {
                return this.ItemPool.Count;
            }
            set
            {
                // Clamped to [1, 6], so 0 gives one cell and 9 gives six.
                this.ItemPool.Count = Mathf.Clamp(value, 1, GridMenuPageBehaviour.MaxItemCount);
                this.UpdatePage();
            }
        }

        public ItemAlignment PageAlignment
        {
            get
            {
                return this.pageAlignment;
            }
            set
            {
                this.pageAlignment = value;
                this.UpdatePage();
            }
        }

        /// <summary>
        /// Any count below a full page is centered; six or more flow.
        /// </summary>
        public static ItemAlignment GetPageAlignment(int itemCount)
        {
            return itemCount < MaxItemCount ? ItemAlignment.Centered : ItemAlignment.Flow;
        }

        /// <summary>
        /// Integer division: index 13 is on page 2.
        /// </summary>
        public static int ItemIndexToPageIndex(int index)
        {
            return index / GridMenuPageBehaviour.MaxItemCount;
        }

        public static int ItemCountToPageCount(int items)
        {
            // 13 items need ceil(13 / 6) = 3 pages; 0 items need 0.
            return Mathf.CeilToInt(items / (float)MaxItemCount);
        }

        /// <summary>
        /// Page 2 of 13 items starts at 12 and takes min(6, 1) = 1 item. pageIndex must be below
        /// the page count, or GetRange gets a negative count and throws.
        /// </summary>
        public static List<GridMenuItem> GetPage(List<GridMenuItem> items, int pageIndex)
        {
            int startIndex = pageIndex * GridMenuPageBehaviour.MaxItemCount;
            int endIndex = Mathf.Min(GridMenuPageBehaviour.MaxItemCount, items.Count - startIndex);
            return items.GetRange(startIndex, endIndex);
        }

        private GridMenuObjectPool<GridMenuItemBehaviour> ItemPool
        {
            get
            {
                if (this.itemPool == null)
                {
                    // Created on first use with a single cell, so a pool exists even before any
                    // items are set.
                    this.itemPool = new GridMenuObjectPool<GridMenuItemBehaviour>(this.menuItemTemplate, this.ItemsRoot, 1);
                }

                return this.itemPool;
            }
        }

        /// <summary>
        /// Counts outside [1, 6] are only logged, and the page keeps its previous cells.
        /// </summary>
        public void SetMenuItems(List<GridMenuItem> items)
        {
            if (items.Count >= 1 && items.Count <= GridMenuPageBehaviour.MaxItemCount)
            {
                this.ItemCount = items.Count;
                for (int i = 0; i < items.Count; i++)
                {
                    this.ItemPool[i].SetMenuItem(items[i]);
                }
            }
            else
            {
                Log.ErrorFormat("Menu item count must be between [1,6], count:{0},", items.Count);
            }
        }

        public GridMenuItemBehaviour GetMenuItemBehaviour(int index)
        {
            return this.ItemPool[index];
        }

        // Use this for initialization
        void Awake()
        {
            this.UpdatePage();
        }

        /// <summary>
        /// Flow, or more than four cells, packs the cells from the upper left. Otherwise they are
        /// centered in fixed columns: three cells in one row of three, and one, two or four cells
        /// in two columns, so four forms a 2x2 grid.
        /// </summary>
        private void UpdatePage()
        {
            int count = this.ItemPool.Count;
            if (this.pageAlignment == ItemAlignment.Flow || count > 4)
            {
                this.gridLayoutGroup.childAlignment = TextAnchor.UpperLeft;
                this.gridLayoutGroup.constraint = GridLayoutGroup.Constraint.Flexible;
            }
            else
            {
                this.gridLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
                this.gridLayoutGroup.constraintCount = count == 3 ? 3 : 2;
                this.gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            }
        }
    }
}
