/*
 * A tracker's two states; Paused is the enum's default value.
 */
namespace Lorsavo.MagicLens.Core.Tracker
{
    public enum TrackerStatus
    {
        Paused,
        Tracking
    }
}
