using UnityEngine;

namespace Lorsavo.MagicLens.Experience.MultiStationBuilds
{
    public static class ProjectUtil
    {
        /// <summary>
        /// The settings of the station build that is running: this app with its installed version.
        /// </summary>
        public static StationBuildSetting GetCurrentStationBuildSetting()
        {
            StationBuildSetting setting = new StationBuildSetting();
            setting.itsVersion = Application.version;
            return setting;
        }
    }
}
