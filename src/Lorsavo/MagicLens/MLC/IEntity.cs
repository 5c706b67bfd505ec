namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Interface that describes entities.
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// Gets the unique id of this entity.
        /// </summary>
        string Id { get; }

    }

}
