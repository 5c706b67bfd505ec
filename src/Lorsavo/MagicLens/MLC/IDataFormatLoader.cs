namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Defines an interface for data format document loader.
    /// </summary>
    public interface IDataFormatLoader
    {
        /// <summary>
        /// Load <see cref="MagicLensApp"/>.
        /// </summary>
        /// <returns>The appropriate <see cref="MagicLensApp"/> object on success, otherwise <c>null</c>.</returns>
        MagicLensApp LoadMagicLensApp();
    }
}
