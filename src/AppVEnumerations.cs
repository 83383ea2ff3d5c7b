using System;
using System.Linq;

namespace AppV_Manage
{
    #region Enums specific to the Virtual Registry analysis
    /// <summary>
    ///     Registry value types, plus the markers for deleted values and deleted or overriding keys.
    /// </summary>
    /// <remarks>
    ///     9/26/2018 - I got tired of constantly having Sonar complain about having to use
    ///                 integer bitmasks in code.  So I made these enum constants, then 
    ///                 went in and changed them all to use the display version instead.
    /// </remarks>
    internal enum REG_VALUETYPES : int
    {
        REG_NONE = 0,
        REG_SZ = 1,
        REG_EXPAND_SZ = 2,
        REG_BINARY = 3,
        REG_DWORD = 4,
        REG_DWORD_BIG_ENDIAN = 5,
        REG_LINK = 6,
        REG_MULTI_SZ = 7,
        REG_RESOURCE_LIST = 8,
        REG_FULL_RES_DESC = 9,
        REG_RES_REQ = 10,
        REG_QWORD = 11,
        /// <summary>
        /// The marker values sit above bit 15, so they can share the type field with a base type.
        /// The viewer masks with 65535 to recover the base type.
        /// </summary>
        ParentKeyIsDeleted = 65536,
        /// <summary>
        /// The viewer reads deleted values from ValueHas_Deletion or the 65536 bit, and uses this
        /// member only for the display text.
        /// </summary>
        ThisValueNameIsDeleted = 131072,
        ParentKeyIsOverrideLocal = 262144
    }
    #endregion

    #region Enums for the Analyze App-V package support
    /// <summary>
    /// Designates where the .ico or the .exe file was found with the path that we are pointing to.
    /// </summary>
    public enum AppPathSource
    {
        /// <summary>
        /// Default value, this is an error condition -- we should not be using this value anywhere.
        /// </summary>
        UNKNOWN = 0,
        /// <summary>
        /// The path used for a shortcut was retrieved from the target URI in the AppxManifest file.
        /// </summary>
        AppVManifest = 1,
        /// <summary>
        /// The path used for a shortcut was retrieved from the deployment config file.
        /// </summary>
        DeploymentConfig = 2,
        /// <summary>
        /// The path used for a shortcut was retrieved from the user config file.
        /// </summary>
        UserConfig = 3
    }

    /// <summary>
    /// Represents the data that we get from a PowerShell command line for getting at the path information
    /// that the AppVManifest.xml is unable or unwilling to provide for us automatically.
    /// </summary>
    public enum RegistryDest
    {
        UNKNOWN = 0,
        HKLM = 1,
        HKCU = 2
    }
    #endregion



    public enum CodeIntegrityLevels
    {
        None = 0,
        Hash,
        FileName,
        SignedVersion,
        Publisher,
        FilePublisher,
        LeafCertificate,
        PcaCertificate,
        RootCertificate,
        WHQL,
        WHQLPublisher,
        WHQLFilePublisher
    }

    public enum CodeIntegrityModes
    {
        None = 0,
        Deny
    }

    /// <summary>
    /// The backing type is uint so that DeletedPending, which is above int.MaxValue, fits. The
    /// numbers are not in the same order as the declared names.
    /// </summary>
    public enum PackageState : uint
    {
        Unknown = 0,
        StagedComplete = 1,
        Mounted = 3,
        Deleted = 2,
        /// <summary>
        /// This value has its high bit set, so it only fits a uint.
        /// </summary>
        DeletedPending = 2147942703u
    }

    /// <summary>
    /// A generic label-value pair
    /// </summary>
    public interface IItem
    {
        string Label { get; }
        string Value { get; }
    }

    /// <summary>
    /// A structure for reading in the PkgApp visual elements structure in the AppXManifest.XML
    /// </summary>
    public struct PkgAppVisualElement
    {
        public string Name;

        public string Version;

        public string Icon;

        public string Description;
    }

    /// <summary>
    /// The role tab features can be mostly 'edit'=able, mostly locked in 'hidden' mode, or locked but 'read only'
    /// </summary>
    public enum RoleTabFeatureSetting
    {
        Edit = 0,
        ReadOnly,
        Hidden
    }

    /// <summary>
    /// Numbering starts at 1, so the members are 1, 2 and 3, and 0 is not a named member.
    /// </summary>
    public enum SelRepairTypes
    {
        /// <summary>
        /// This is used for munging the registry.dat file.
        /// </summary>
        Extensions_Only = 1,
        Data_Only,
        Both
    }

    public enum SelRepairScopes
    {
        None = 0,
        UserOnly,
        GlobalOnly,
        Both
    }

    public enum PendingTypes
    {
        UnknownType = 0,
        UnpublishPackage = 1,
        UnpublishGroup,
        RemovePackage,
        RemoveGroup
    }


}

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Numbering starts at 1, so a default value of 0 matches none of the members.
    /// </summary>
    public enum AnalIssueType
    {
        Error = 1,
        Warning,
        Info
    }

    public enum PackageHistoryEngines
    {
        unknown = 0,
        PackageConverter = 1,
        Sequencer = 2
    }

    public enum PackageHistorySaveModes
    {
        unknown = 0,
        eSaveAs = 1
    }

    /// <summary>
    /// The member values are the bit counts themselves, so a value can be shown as a number
    /// directly.
    /// </summary>
    public enum PackageHistoryOSBitness
    {
        unknown = 0,
        ThirtyTwo = 32,
        SixtyFour = 64
    }
}
