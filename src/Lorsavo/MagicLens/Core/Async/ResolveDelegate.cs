namespace Lorsavo.MagicLens.Core.Async
{
    /// <summary>
    /// Resolves a promise with its value.
    /// </summary>
    public delegate void ResolveDelegate<T>(T value);
}
