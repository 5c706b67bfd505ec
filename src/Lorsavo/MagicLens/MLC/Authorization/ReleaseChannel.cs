namespace Lorsavo.MagicLens.MLC.Authorization
{
    /// <summary>
    /// Describes the release channel used by the application and content updates.
    /// </summary>
    public enum ReleaseChannel
    {
        /// <summary>
        /// The internal channel is mainly for developments where the Agency admins are allowed to choose the released version by moving the version link.
        /// </summary>
        Internal = 0,

        /// <summary>
        /// The release channel is used for productive applications where new updates were tested internally. Only allowed for company admins.
        /// </summary>
        Release = 1,

        /// <summary>
        /// The test channel is mainly for staging where the Agency admins shoul be able to choose the staging version of an application by moving the staging link.
        /// </summary>
        Test = 2
    }
}
