namespace Lorsavo.MagicLens.Core.SystemUtils
{
    /// <summary>
    /// Facts about the installed app and the device it runs on.
    /// </summary>
    public interface IDeviceInfo
    {
        /// <summary>
        /// The app's short version string, e.g. "1.4.2".
        /// </summary>
        string BundleVersionShort { get; }
    }
}
