namespace AppV_Manage.Properties
{
    /// <summary>
    /// Strongly typed access to the strings in Resources.resx (embedded as
    /// AppV_Manage.Properties.Resources.resources).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("AppV_Manage.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>"CI Policy"</summary>
        internal static string CI_Policy_String
        {
            get { return ResourceManager.GetString("CI_Policy_String"); }
        }

        /// <summary>"Client AppxManifest File"</summary>
        internal static string CPD_Mi_ViewFileCAppX_String
        {
            get { return ResourceManager.GetString("CPD_Mi_ViewFileCAppX_String"); }
        }

        /// <summary>"Client Deployment Config File"</summary>
        internal static string CPD_Mi_ViewFileCDCF_String
        {
            get { return ResourceManager.GetString("CPD_Mi_ViewFileCDCF_String"); }
        }

        /// <summary>"Client User Config File (Global)"</summary>
        internal static string CPD_Mi_ViewFileCUCF_G_String
        {
            get { return ResourceManager.GetString("CPD_Mi_ViewFileCUCF_G_String"); }
        }

        /// <summary>"Client User Config File (User)"</summary>
        internal static string CPD_Mi_ViewFileCUCF_U_String
        {
            get { return ResourceManager.GetString("CPD_Mi_ViewFileCUCF_U_String"); }
        }

        /// <summary>"Deployment Config File"</summary>
        internal static string PUB_Mi_ViewFileDCF_String
        {
            get { return ResourceManager.GetString("PUB_Mi_ViewFileDCF_String"); }
        }

        /// <summary>"User Config File"</summary>
        internal static string PUB_MI_ViewFileUCF_String
        {
            get { return ResourceManager.GetString("PUB_MI_ViewFileUCF_String"); }
        }
    }
}
