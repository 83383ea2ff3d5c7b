using System;
using System.Linq;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Describes what native bit length an CPU is. (The name is a bit confusing.)
    /// </summary>
    public enum ExeBitType : int
    {
        /// <summary>
        /// NOTPEFORMAT is set apart at 99, away from the sequential values 0 to 3.
        /// </summary>
        Unknown = 0,
        x86,
        x64,
        AnyCPU,
        NOTPEFORMAT = 99
    }

    public enum ExeWinType : int
    {
        Unknown = 0,
        Native, 
        Gui, 
        Console,
        NOTPEFORMAT = 99
    }

    /// <summary>
    /// Defines the types of supported characteristics in the PE file format.
    /// 
    /// defines they key-value descriptive keywords for each.  Values from publicly defined data structures in WinUser.h and WinNT.h
    /// </summary>
    /// <remarks>
    /// 10/31/2020 - ...of course it should be based on the FILE_HEADER.Characteristics field.... this is a quote from the 'BYTE_REVERSED_*' section -
    /// IF YOU'RE COMPILING ON x86, IGNORE THE CHARACTERISTICS WITH 'REVERSED' IN THE DESCRIPTION!    
    /// </remarks>
    public enum IMAGE_CHARACTERISTICS : int
    {
        RELOCS_STRIPPED = 0x0001,
        EXECUTABLE_IMAGE = 0x0002,
        LINE_NUMS_STRIPPED = 0x0004,
        LOCAL_SYMS_STRIPPED = 0x0008,
        AGGRESSIVE_WS_TRIM = 0x0010,
        LARGE_ADDRESS_AWARE = 0x0020,
        RESERVED1 = 0x0040,
        BYTES_REVERSED_LO = 0x0080,
        IS32BIT_MACHINE = 0x0100,
        DEBUG_STRIPPED = 0x0200,
        REMOVABLE_RUN_FROM_SWAP = 0x0400,
        NET_RUN_FROM_SWAP = 0x0800,
        SYSTEM = 0x1000,
        DLL = 0x2000,
        UP_SYSTEM_ONLY = 0x4000,
        BYTES_REVERSED_HI = 0x8000
    }

    /// <summary>
    /// Defines the types of supported DLL characteristics in the PE file format.
    /// </summary>
    public enum IMAGE_DLL_CHARACTERISTICS : int
    {
        RESERVED1 = 0x0001,
        RESERVED2 = 0x0002,
        RESERVED3 = 0x0004,
        RESERVED4 = 0x0008,
        DYNAMIC_BASE = 0x0040,
        FORCE_INTEGRETY = 0x0080,
        NX_COMPAT = 0x0100,
        NO_ISOLATION = 0x0200,
        NO_SEH = 0x0400,
        NO_BIND = 0x0800,
        RESERVED5 = 0x1000,
        WDM_DRIVER = 0x2000,
        TERMINAL_SERVER_AWARE = 0x8000
    }

    /// <summary>
    /// Defines the supported Machine types in the PE file format.
    /// 
    /// referencing the publicly-known list
    /// https://docs.microsoft.com/en-us/windows/win32/debug/pe-format#machine-types
    /// </summary>
    public enum IMAGE_MACHINETYPES : int
    {
        Unknown = 0x0000,

        I386 = 0x014c,
        R4000 =0x0166,
        WCEMIPSV2 = 0x0169,
        SH3 = 0x01a2,
        SH3DSP = 0x01a3,
        SH4 = 0x01a6,
        SH5 = 0x01a8,
        ARM = 0x01c0,
        THUMB = 0x01c2,
        ARMNT = 0x01C4,
        AM33 = 0x01d2,
        MIPS16 = 0x0266,
        MIPSFPU = 0x0366,
        MIPSFPU16 = 0x0466,
        POWERPC = 0x01f0,
        POWERPCCFP = 0x01f1,
        EBC = 0x0EBC,

        IA64 = 0x0200,
        AMD64 = 0x8664,
        ARM64 = 0xAA64,

        M32R = 0x9041,
    }

    /// <summary>
    /// Defines the supported Subsystem types in the IMAGE_OPTIONAL_HEADER32 and IMAGE_OPTIONAL_HEADER64 parts of the PE file format.
    /// </summary>
    public enum IMAGE_WINDOWS_SUBSYSTEM : int
    {
        UNKNOWN = 0,
        NATIVE = 1,
        WINDOWS_GUI = 2,
        WINDOWS_CUI = 3,
        POSIX_CUI = 7,
        WINDOWS_CE_GUI = 9,
        EFI_APPLICATION = 10,
        EFI_BOOT_SERVICE_DRIVER = 11,
        EFI_RUNTIME_DRIVER = 12,
        EFI_ROM = 13,
        XBOX = 14
    }

    /// <summary>
    /// Indicates what type of manifest information - if any - was found in the application file.
    /// </summary>
    public enum ManifestTypes : int
    {
        /// <summary>
        /// Both means Internal and External were found together. It is a separate member with the
        /// value 3, not a combination of bit flags.
        /// </summary>
        None = 0, /* this is to indicate that the file couldn't have a manifest because it wasn't a PE and/or couldn't be read. */
        Internal, /* manifest information was found inside the application., */
        External, /* no inner manifest info, but found an alternate .manifest file with the same filename (plus application extension) */
        Both /* found manifest info inside and found a .manifest file. */
    }

    /// <summary>
    /// Indicates the different admin requirement levels that can be specified in the XML structure of an embedded manifest.
    /// </summary>
    public enum ManifestRunLevels : int
    {
        NotSpecified = 0,
        AsInvoker,
        HighestAvailable,
        RequireAdministrator
    }

    /// <summary>
    /// Indicates the UI access setting that can be specified in the XML structure of an embedded manifest.
    /// </summary>
    public enum ManifestUIAcccesses : int
    {
        /// <summary>
        /// False and True are 0 and 1, so they follow a bool. NotSpecified is kept apart at 99.
        /// </summary>
        False = 0,
        True,
        NotSpecified = 99
    }

    /// <summary>
    /// Indicates the different compilers that Microsoft has released to compile 
    /// code using only the C Run-Time DLLs.
    /// </summary>
    public enum VcDesignationClasses : int
    {
        /// <summary>
        /// Each member is one more than the one before, starting from c2002 = 1, as the trailing
        /// comments show.
        /// </summary>
        unknown = 0,
        c2002 = 1,
        c2003, // = 2
        c2005, // = 3
        c2005SP1, // = 4
        c2008, // = 5
        c2008SP1, // = 6
        c2010, // = 7
        c2010SP1, // = 8
        c2012, // = 9
        c2012Update, // = 10
        c2013, // = 11
        c2013Update, // = 12
        c2015, // = 13
        c2017 // = 14
    }
}
