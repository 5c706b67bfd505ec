namespace Lorsavo.MagicLens.MLC.Session
{
    /// <summary>
    /// Kind of action recorded for an entity in a session log entry.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Action on show functions.
        /// </summary>
        Show,

        /// <summary>
        /// Action on hide functions.
        /// </summary>
        Hide,
        
        /// <summary>
        /// Action on custom entries.
        /// </summary>
        Custom
    }
}
