using System.Collections;
using System.Collections.Generic;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// List-backed entity collection. It keeps insertion order and allows duplicates. Lookups by id
    /// scan linearly.
    /// </summary>
    public class EntityCollection<T> : ICollection<T> where T : class, IEntity
    {
        /// <summary>
        /// A new instance is returned on every access, so adding to it never affects other callers.
        /// </summary>
        public static EntityCollection<T> Empty
        {
            get { return new EntityCollection<T>(); }
        }

        private List<T> items;

        public EntityCollection()
        {
            this.items = new List<T>();
        }

        /// <summary>
        /// Gets the number of elements actually contained in the <see cref="EntityCollection{T}" />.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return this.items.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="EntityCollection{T}" /> is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly
        {
            // Delegates to List<T>, which reports false.
            get { return ((ICollection<T>)this.items).IsReadOnly; }
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(T item)
        {
            this.items.Add(item);
        }

        /// <summary>
        /// Inserts an item at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public void Insert(int index, T item)
        {
            // Index range checks and exceptions come from List<T>.Insert.
            this.items.Insert(index, item);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            this.items.Clear();
        }

        /// <summary>
        /// Determines whether the <see cref="EntityCollection{T}" /> contains the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> if the <see cref="EntityCollection{T}" /> contains the specified item; otherwise, <c>false</c>.</returns>
        public bool Contains(T item)
        {
            return this.items.Contains(item);
        }

        /// <summary>
        /// Copies the <see cref="EntityCollection{T}" /> entries to a one-dimensional array beginning at the specified index.
        /// </summary>
        /// <param name="array">The destination array.</param>
        /// <param name="arrayIndex">The index where copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Copies the items into a new array.
        /// </summary>
        /// <returns>An array containing copies of the elements of the array.</returns>
        public T[] ToArray()
        {
            return this.items.ToArray();
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> if the item is successfully removed; otherwise, <c>false</c>.</returns>
        public bool Remove(T item)
        {
            return this.items.Remove(item);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="EntityCollection{T}" /> collection.
        /// </summary>
        /// <returns>An IEnumerator that can be used to iterate through the collection.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        /// <summary>
        /// Linear scan in insertion order. With duplicate ids the earliest item wins, and when
        /// nothing matches the result is null.
        /// </summary>
        public T Get(string id)
        {
            foreach (T item in items)
            {
                if (item.Id == id)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Unlike a dictionary indexer, a missing id returns null instead of throwing.
        /// </summary>
        public T this[string id]
        {
            get
            {
                return Get(id);
            }
        }
    }
}
