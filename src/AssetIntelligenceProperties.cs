/*
 * Holds one set of software product properties as sixteen public string fields. Each field starts
 * as an empty string rather than null.
 */
namespace AppV_Manage
{
    public class AssetIntelligenceProperties
    {
        public string SoftwareCode = "";
        public string ProductName = "";
        public string ProductVersion = "";
        public string Publisher = "";
        public string ProductID = "";
        public string Language = "";
        public string ChannelCode = "";
        public string InstallDate = "";
        public string RegisteredUser = "";
        public string InstalledLocation = "";
        public string CM_DSLID = "";
        /// <summary>
        /// Version parts, service pack and install date are kept as text, so nothing here parses
        /// numbers or dates.
        /// </summary>
        public string VersionMajor = "";
        public string VersionMinor = "";
        public string ServicePack = "";
        public string UpgradeCode = "";
        public string OsComponent = "";
    }
}
