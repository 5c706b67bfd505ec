namespace Lorsavo.MagicLens.Experience.ObjectRotation
{
    /// <summary>
    /// An input that drives a <see cref="ScreenRelativeObjectRotator"/> (e.g. drag or gyroscope).
    /// </summary>
    public interface IScreenRelativeObjectRotatorDriver
    {
        void SetEnabled(bool enabled);
    }
}
