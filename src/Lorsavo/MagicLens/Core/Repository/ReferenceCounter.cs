using System.Collections.Generic;
using System.Linq;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// Counts the references held on each resource id.
    /// </summary>
    public class ReferenceCounter
    {
        private readonly Dictionary<string, int> references = new Dictionary<string, int>();

        public void AddReference(string id)
        {
            int count;
            references.TryGetValue(id, out count);
            references[id] = count + 1;
        }

        /// <summary>
        /// Drops one reference; returns true while references on the id remain.
        /// </summary>
        public bool RemoveReference(string id)
        {
            int count;
            if (!references.TryGetValue(id, out count))
            {
                return false;
            }
            if (count <= 1)
            {
                references.Remove(id);
                return false;
            }
            references[id] = count - 1;
            return true;
        }

        /// <summary>
        /// The referenced ids with their counts, e.g. "a (2), b (1)".
        /// </summary>
        public override string ToString()
        {
            return string.Join(", ", references.Select(pair => pair.Key + " (" + pair.Value + ")"));
        }
    }
}
