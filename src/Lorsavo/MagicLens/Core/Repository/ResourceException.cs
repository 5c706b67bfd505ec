using System;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// A resource could not be found or loaded.
    /// </summary>
    public class ResourceException : Exception
    {
        public ResourceException(string message)
            : base(message)
        {
        }
    }
}
