/*
 * Shows one pooled dot per page, colors the selected page differently, and applies a shared
 * opacity as alpha. SetPageCount creates the pool, so it must be called before Opacity is set or
 * SetSelection is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class GridMenuPageIndicatorBehaviour : MonoBehaviour
    {
        static readonly Lorsavo.MagicLens.Core.Logger.ILogger Log = Lorsavo.MagicLens.Core.Logger.LoggerFactory.GetLoggerForClass();

        [SerializeField]
        private Image iconTemplate;
        [SerializeField]
        private Transform iconsRoot;

        [SerializeField]
        private Color selectedColor;
        [SerializeField]
        private Color deselectedColor;

        private GridMenuObjectPool<Image> iconPool;

        private float opacity = 1.0f;

        public float Opacity
        {
            get
            {
                return this.opacity;
            }
            // Rewrites only the alpha of each active dot and keeps its current color.
            set
            {
                this.opacity = value;
                int count = this.iconPool.Count;
                for (int i = 0; i < count; i++)
                {
                    Image icon = this.iconPool[i];
                    Color c = icon.color;
                    c.a = this.opacity;
                    icon.color = c;
                }
            }
        }

        /// <summary>
        /// The first call builds the pool with pageCount dots; later calls resize it.
        /// </summary>
        public void SetPageCount(int pageCount)
        {
            if (this.iconPool == null)
            {
                this.iconPool = new GridMenuObjectPool<Image>(this.iconTemplate, this.iconsRoot, pageCount);
            }
            else
            {
                this.iconPool.Count = pageCount;
            }
        }

        /// <summary>
        /// An index outside [0, Count) leaves every dot deselected, while each dot still gets the
        /// current opacity.
        /// </summary>
        public void SetSelection(int index)
        {
            int count = this.iconPool.Count;
            for (int i = 0; i < count; i++)
            {
                Color color = i == index ? this.selectedColor : this.deselectedColor;
                color.a = this.opacity;

                this.iconPool[i].color = color;
            }
        }
    }
}
