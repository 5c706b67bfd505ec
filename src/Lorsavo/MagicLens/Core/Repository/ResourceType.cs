using System;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// The kinds of resources a repository holds: content found in its folders (Auto), files the app writes at run
    /// time (Procedural) and recorded session packages (SESSION). The repository keeps every kind in the same
    /// folders, so a kind names what the caller looks for rather than narrowing where it is searched.
    /// </summary>
    [Flags]
    public enum ResourceType
    {
        Auto = 1,
        Procedural = 2,
        SESSION = 4,
        All = Auto | Procedural | SESSION
    }
}
