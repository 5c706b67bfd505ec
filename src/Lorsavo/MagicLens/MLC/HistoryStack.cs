/*
 * Keeps executable entries in a list used as a stack, with the top at the end, and enumerates them
 * from oldest to newest. Push and Pop always raise EventChanged, even for a Pop on an empty stack,
 * which returns null. Remove and RemoveHistoryAfter raise it only when they actually remove
 * something. RemoveHistoryInBetween raises it whenever both items are found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class HistoryStack : IEnumerable<IExecutable>
    {
        private readonly List<IExecutable> history;

        public event EventHandler EventChanged;
        public int Count { get { return history.Count; } }

        public HistoryStack()
        {
            history = new List<IExecutable>();
        }

        public void Push(IExecutable historyItem)
        {
            history.Add(historyItem);
            OnChanged();
        }

        public IExecutable Pop()
        {
            var item = Peek();
            if (item != null)
            {
                // The item is the last element, so LastIndexOf returns Count - 1 and removes the
                // top even when the same instance also appears lower down.
                history.RemoveAt(history.LastIndexOf(item));
            }
            OnChanged();
            return item;
        }

        public IExecutable Peek()
        {
            if (history.Count > 0)
            {
                return history[history.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// List.Remove drops only the first occurrence of the item.
        /// </summary>
        public void Remove(IExecutable historyItem)
        {
            if (history.Remove(historyItem))
            {
                OnChanged();
            }
        }

        /// <summary>
        /// Keeps the last occurrence of the item, drops every entry above it and returns how many
        /// went. Example: [A, B, C, D] with B gives index 1 and removes 4 - 1 - 1 = 2 entries, C
        /// and D. A missing item, or the item on top, returns 0 with no event.
        /// </summary>
        public int RemoveHistoryAfter(IExecutable historyItem)
        {
            int result = 0;
            int index = history.LastIndexOf(historyItem);
            if (index == -1 || index == (history.Count - 1))
            {
                return result;
            }
            result = history.Count - index - 1;

            history.RemoveRange(index + 1, result);

            OnChanged();
            return result;
        }

        public int RemoveHistoryInBetween(IExecutable from, IExecutable to)
        {
            int result = 0;
            int fromIndex = history.LastIndexOf(from);
            int toIndex = history.LastIndexOf(to);
            if (fromIndex == -1 || toIndex == -1)
            {
                return result;
            }

            // Removes only the entries strictly between the last occurrences of the two items, in
            // either order. Example: from at 2 and to at 5 give min 2 and max 4, removing indexes
            // 4 and 3. Adjacent or identical items remove nothing but still raise EventChanged.
            int min = Mathf.Min(fromIndex, toIndex);
            int max = Mathf.Max(fromIndex, toIndex) - 1;

            // Loop downwards to properly remove items
            for (int i = max; i > min; i--)
            {
                history.RemoveAt(i);
                result++;
            }
            OnChanged();
            return result;
        }

        public IEnumerator<IExecutable> GetEnumerator()
        {
            return history.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return history.GetEnumerator();
        }

        private void OnChanged()
        {
            var handler = EventChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
