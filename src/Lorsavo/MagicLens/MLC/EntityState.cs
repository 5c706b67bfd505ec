namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Entity lifecycle. Initialized, Loading and Loaded cover data loading, then FadingIn,
    /// Visible, FadingOut and Hidden form the show/hide cycle. Hidden keeps the data loaded, so a
    /// hidden entity can be shown again without another load. The values are explicit, so
    /// reordering members keeps their numbers.
    /// </summary>
    public enum EntityState
    {
        /// <summary>
        /// The 'initialized' state of an entity.
        /// </summary>
        /// <remarks>
        /// Set after invocation of Initialize.
        /// The entity isn't yet loaded so the data content may be invalid.
        /// </remarks>
        Initialized=0,

        /// <summary>
        /// The 'loading' state of an entity.
        /// </summary>
        /// <remarks>
        /// Set after Start or Show to indicate an async load in progress.
        /// Load may complete before or after data loading.
        /// </remarks>
        Loading=1,

        /// <summary>
        /// The 'loaded' state of an entity where data was loaded.
        /// </summary>
        /// <remarks>
        /// Entity is fully loaded and may be started or shown.
        /// </remarks>
        Loaded=2,

        /// <summary>
        /// The start of a 'show' transition.
        /// </summary>
        FadingIn=3,

        /// <summary>
        /// The 'show'n state of the entity.
        /// </summary>
        /// <remarks>
        /// Entity is visible and ready for interaction.
        /// </remarks>
        Visible=4,

        /// <summary>
        /// The start of a 'hide' transition.
        /// </summary>
        FadingOut=5,

        /// <summary>
        /// The 'hidden' state of the entity.
        /// </summary>
        /// <remarks>
        /// Entity has been hidden but is still loaded and ready to show.
        /// </remarks>
        Hidden=6
    }
}
