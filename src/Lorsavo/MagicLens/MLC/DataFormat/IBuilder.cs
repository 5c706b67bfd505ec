namespace Lorsavo.MagicLens.MLC.DataFormat
{
    /// <summary>
    /// Representes an interface of a builder for entities.
    /// </summary>
    /// <typeparam name="T">The expected type of the entitiy.</typeparam>
    public interface IBuilder<T>
    {
        /// <summary>
        /// Create an Instance of TEntityType out of the config.
        /// </summary>
        /// <returns>Instance of TEntityType.</returns>
        T Create();

        /// <summary>
        /// Link the Entity created by this IEntityCreator with the Entities that are typically XmlNodes,
        /// that are referenced within this entity by and id reference (string).
        /// </summary>
        /// <param name="app">The MagicLens app instance for global access.</param>
        /// <param name="binding">The <see cref="LateBinding"/> object.</param>
        void Link(MagicLensApp app, LateBinding binding);

        /// <summary>
        /// Gets the instance created by this creator.
        /// </summary>
        T Instance { get; }
    }
}
