using System;

namespace Lorsavo.MagicLens.Experience.MultiStationBuilds
{
    /// <summary>
    /// The build settings of one station build of the app.
    /// </summary>
    [Serializable]
    public class StationBuildSetting
    {
        /// <summary>
        /// The app version of this build.
        /// </summary>
        public string itsVersion;
    }
}
