/*
 * Keeps instantiated copies of a template under a root transform and grows or shrinks the visible
 * set to Count. Raising Count reactivates pooled copies and instantiates more only past the pool's
 * size; lowering it only deactivates the extras, which are reused later.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class GridMenuObjectPool<T> where T : MonoBehaviour
    {
        private int itemCount;
        private List<T> itemPool;
        private T templateObject;
        private Transform rootTransform;

        public GridMenuObjectPool(T templateObject, Transform rootTransform, int itemCount = 0)
        {
            this.itemCount = itemCount;
            this.itemPool = new List<T>();

            this.templateObject = templateObject;
            this.rootTransform = rootTransform;

            this.UpdatePool();
        }

        public int Count
        {
            get
            {
                return this.itemCount;
            }
            set
            {
                this.itemCount = value;
                this.UpdatePool();
            }
        }

        /// <summary>
        /// Indexes the whole pool, so slots beyond Count return inactive copies, and indexes past
        /// the pool's size throw.
        /// </summary>
        public T this[int idx]
        {
            get
            {
                return this.itemPool[idx];
            }
        }

        /// <summary>
        /// With 4 pooled and Count 2, slots 0 and 1 are activated and slots 2 and 3 deactivated.
        /// With Count 6, slots 0 to 3 are activated and two new copies, named template name plus
        /// index 4 and 5, are added.
        /// </summary>
        private void UpdatePool()
        {
            int pSize = this.itemPool.Count;
            int max = Mathf.Max(pSize, this.itemCount);
            for (int i = 0; i < max; i++)
            {
                if (i < pSize && i < this.itemCount)
                {
                    this.itemPool[i].gameObject.SetActive(true);
                }
                else if (i < this.itemCount && i >= pSize)
                {
                    var go = GameObject.Instantiate(this.templateObject.gameObject);
                    go.name = this.templateObject.name + i;
                    go.transform.SetParent(this.rootTransform);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localScale = Vector3.one;

                    var item = go.GetComponent<T>();
                    this.itemPool.Add(item);
                    go.SetActive(true);
                }
                else if (i >= this.itemCount && i < pSize)
                {
                    this.itemPool[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
