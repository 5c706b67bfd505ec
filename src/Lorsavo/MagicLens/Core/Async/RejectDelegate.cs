using System;

namespace Lorsavo.MagicLens.Core.Async
{
    /// <summary>
    /// Rejects a promise with the error that stopped it.
    /// </summary>
    public delegate void RejectDelegate(Exception error);
}
