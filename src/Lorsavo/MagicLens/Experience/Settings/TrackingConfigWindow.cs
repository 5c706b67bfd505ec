namespace Lorsavo.MagicLens.Experience.Settings
{
    /// <summary>
    /// The window with the tracking configuration, opened from the tracker alignment window.
    /// </summary>
    public class TrackingConfigWindow : WindowBehaviour
    {
    }
}
