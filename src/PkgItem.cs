using System.Collections.Generic;

namespace AppV_Manage
{
    /// <summary>
    /// One App-V package, either read from a .appv file on a share or content store, or
    /// reported by the App-V client. The share scan fills the identity, paths, archive sizes and
    /// counts, manifest and history; the client state is copied on by the background reader.
    /// </summary>
    public class PkgItem
    {
        // Identity and location
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string PackageId { get; set; }
        public string VersionId { get; set; }
        public string Version { get; set; }
        public string FilePathName { get; set; }
        public string RelativePathName { get; set; }
        public string UNCPath { get; set; }

        /// <summary>
        /// The folder of this package in the client's package cache: install root\PackageId\VersionId.
        /// </summary>
        public string PackageCacheLocation
        {
            get { return MainWindow.Get_ClientConfigPackageInstallRoot() + "\\" + PackageId + "\\" + VersionId; }
        }

        // Client state
        public string PubState { get; set; }
        public bool IsAtClient { get; set; }
        public bool IsInContentStore { get; set; }
        public bool IsPublishedGlobally { get; set; }
        public bool IsPublishedToUser { get; set; }
        public bool IsInAnyConnGroup { get; set; }
        public List<string> ConnGroupNames { get; set; }
        public bool InUse { get; set; }
        public bool IsLoading { get; set; }
        public bool HasAssetIntelligence { get; set; }

        // Percent of files that are currently loaded for this package
        public uint PercentLoaded { get; set; }
        public ulong PackageSize { get; set; }

        public bool UserPending { get; set; }

        public bool GlobalPending { get; set; }

        public string PendingState { get; set; }

        // Dynamic configuration files found beside the .appv file
        public List<string> DeploymentCfgFile { get; set; }
        public List<string> UserCfgFile { get; set; }

        // Package content
        public AppXManifest PkgAppxManifest { get; set; }
        public PackageHistroy PkgHist { get; set; }
        public string Archive_PVAD { get; set; }

        // Archive sizes
        public long Archive_Size { get; set; }
        public ulong Archive_SizeUncompressed { get; set; }
        public long Archive_CentralDirectorySize { get; set; }
        public long Archive_NumberEntries { get; set; }
        public int Archive_LongestEntriesFilepathLength { get; set; }
        public long Archive_PackageHistoryCompressed { get; set; }
        public long Archive_PackageHistoryUnCompressed { get; set; }
        public long Archive_ManifestCompressed { get; set; }
        public long Archive_ManifestUnCompressed { get; set; }
        public long Archive_BlockMapCompressed { get; set; }
        public long Archive_BlockMapUnCompressed { get; set; }
        public long Archive_FilesystemMetadataCompressed { get; set; }
        public long Archive_FilesystemMetadataUnCompressed { get; set; }
        public long Archive_StreamMapCompressed { get; set; }
        public long Archive_StreamMapUnCompressed { get; set; }
        public long Archive_RegistryCompressed { get; set; }
        public long Archive_RegistryUnCompressed { get; set; }
        public long Archive_Registry64Compressed { get; set; }
        public long Archive_Registry64UnCompressed { get; set; }
        public long Archive_SequencerTemplateCompressed { get; set; }
        public long Archive_SequencerTemplateUnCompressed { get; set; }

        // Counts from the manifest and the file system metadata
        public int Archive_NumAppIDs { get; set; }
        public int Archive_NumActiveX { get; set; }
        public int Archive_NumApplicationCapabilities { get; set; }
        public int Archive_NumAppPaths { get; set; }
        public int Archive_NumBPL { get; set; }
        public int Archive_NumCom { get; set; }
        public int Archive_NumComInternal { get; set; }
        public int Archive_NumComExternal { get; set; }
        public int Archive_NumComInterfaces { get; set; }
        public int Archive_NumComFlotsam { get; set; }
        public int Archive_NumComx86 { get; set; }
        public int Archive_NumComx64 { get; set; }
        public int Archive_NumEnv { get; set; }
        public int Archive_NumFonts { get; set; }
        public int Archive_NumFTA { get; set; }
        public int Archive_NumProto { get; set; }
        public int Archive_NumObjects { get; set; }
        public int Archive_NumServices { get; set; }
        public int Archive_NumShellEx { get; set; }
        public int Archive_NumShortcuts { get; set; }
        public int Archive_NumSxS { get; set; }
        public int Archive_NumSoftwareClients { get; set; }
        public int Archive_NumEmptyDirs { get; set; }
        public int Archive_NumOpaqueDirs { get; set; }

        // Shell extension handler counts
        public int Archive_NumColumnHandlers { get; set; }
        public int Archive_NumContextHandlers { get; set; }
        public int Archive_NumCopyHookHandlers { get; set; }
        public int Archive_NumDataObjectHandlers { get; set; }
        public int Archive_NumDragDropHandlers { get; set; }
        public int Archive_NumDropTargethandlers { get; set; }
        public int Archive_NumIconHandlers { get; set; }
        public int Archive_NumIconOverlayHandlers { get; set; }
        public int Archive_NumImageHandlers { get; set; }
        public int Archive_NumInfoTipHandlers { get; set; }
        public int Archive_NumPropertySheetHandlers { get; set; }
        public int Archive_NumThumbNailImageHandlers { get; set; }
        public int Archive_NumShellLinkAnsiHandlers { get; set; }
        public int Archive_NumShellLinkHandlers { get; set; }
        public int Archive_NumOtherHandlers { get; set; }

        public PkgItem()
        {
            ConnGroupNames = new List<string>();
            DeploymentCfgFile = new List<string>();
            UserCfgFile = new List<string>();
        }

        /// <summary>
        /// Builds a fixed two-character flag: the first is "U" or a space for user pending, the
        /// second is "G" or a space for global pending.
        /// </summary>
        public void updatePendingStateField()
        {
            string s;
            if (UserPending)
            {
                s = "U";
            }
            else
            {
                s = " ";
            }

            if (GlobalPending)
            {
                s = s + "G";
            }
            else
            {
                s = s + " ";
            }

            PendingState = s;
        }
    }
}
