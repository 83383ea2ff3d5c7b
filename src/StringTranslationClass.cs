/*
 * Converts package paths between a tokenized form and concrete folders, either inside the local
 * package cache or on the real machine. translatepaths handles strings that hold a "[{Name}]"
 * token. translateRootFormPath handles slash-separated paths that begin with "Root/". Both build
 * cache paths from the MainWindow install root plus the item's PackageId and VersionId. Each
 * StringTranslationClass owns one AV5SubList, an ordered table of token-to-folder pairs filled
 * when the instance is created. Every lookup walks that table from the start and takes the first
 * match, so table order decides which entry wins when a token is repeated.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AppV_Manage
{
    public class StringTranslationClass
    {
        /// <summary>
        /// Built by the field initializer, so the table reflects the OS bitness and the UserProfile
        /// value read when this instance is constructed.
        /// </summary>
        AV5SubList sublist = new AV5SubList();

        public StringTranslationClass()
        {
        }

        /// <summary>
        /// Replaces the first "[{...}]" token in inputstring. With ToCache true the result points
        /// into the package cache under the client install root, with a table fallback. With
        /// ToCache false the token becomes p.Archive_PVAD or a real folder from the table. Null and
        /// empty input give "". Input with no usable token also gives "", not the input, because
        /// retstring starts empty and only the token branches fill it.
        /// </summary>
        public string translatepaths(PkgItem p, string inputstring, bool ToCache = false)
        {
            if (inputstring == null)
                return "";
            if (inputstring.Length == 0)
                return "";
            string value = inputstring;
            string retstring = "";
            //
            // translate paths doesnt know if we are going to the cache or if we are going
            // from the cache.  lets write it so it does both and determines based on the true false.
            //

            int start_index = value.IndexOf("[{");
            // The +2 moves end_index just past "}]". For "[{Windows}]\a", start_index is 0 and
            // end_index is 11, so m is "[{Windows}]". For "[{ProgramFilesX86}{~}]\a", the first
            // "}]" is the one after "{~", so m holds the whole two-part token.
            int end_index = value.IndexOf("}]") + 2;
            // Only the first "[{" and the first "}]" are used. Any later token in the string
            // passes through untouched as part of the suffix.
            if (start_index >= 0 && end_index > start_index)
            {
                string m = value.Substring(start_index, end_index - start_index);
                // m ends at the first "}]", so this holds only when the token is exactly
                // "[{AppVPackageRoot}]".
                if (m.StartsWith("[{AppVPackageRoot}]"))
                {
                    if (ToCache)
                    {
                        if (start_index > 0)
                            retstring = value.Substring(0, start_index);

                        // Text before the token is kept, and text after "}]" follows "\Root\"
                        // directly. Example: "[{AppVPackageRoot}]bin\a.exe" gives <install
                        // root>\<PackageId>\<VersionId>\Root\bin\a.exe.
                        retstring = retstring + MainWindow.Get_ClientConfigPackageInstallRoot() +
                                "\\" + p.PackageId + "\\" + p.VersionId + "\\Root\\";
                        if (end_index < inputstring.Length)
                            retstring = retstring + value.Substring(end_index);
                    }
                    else
                    {
                        if (start_index > 0)
                            retstring = value.Substring(0, start_index);

                        // Outside the cache, the package root token is replaced by the item's
                        // Archive_PVAD, and the prefix and suffix stay around it.
                        retstring = retstring + p.Archive_PVAD;
                        if (end_index < value.Length)
                            retstring = retstring + value.Substring(end_index);
                    }
                }
                else if (ToCache)
                {
                    // From cache route in windows
                    string x = value.Substring(start_index + 2);
                    // Substring(start_index + 2) drops any text before the token and "[{". For
                    // "[{Windows}]\a", x is "Windows}]\a", index is 7 and
                    // tmp becomes "Windows\a".
                    int index = x.IndexOf('}');
                    string tmp = x.Substring(0, index);
                    // Everything up to and including the closing "}]" is skipped so the remainder
                    // joins directly onto the name.
                    if (end_index < value.Length) tmp += value.Substring(end_index);
                    // Unlike the other branches, any text before the token is dropped here. The
                    // result is always rooted at <install root>\<PackageId>\<VersionId>\Root\VFS\,
                    // then the token's first name and the suffix. For "[{ProgramFilesX86}{~}]\a",
                    // tmp is "ProgramFilesX86\a", so the "{~}" part is dropped as well.
                    retstring = MainWindow.Get_ClientConfigPackageInstallRoot() +
                            "\\" + p.PackageId + "\\" + p.VersionId + "\\Root\\VFS\\" +
                            tmp;

                    // Fallback only when nothing exists at the cache path; the first table entry
                    // that prefixes the token wins, and the original input after the token is
                    // appended.
                    if (!File.Exists(retstring) && !Directory.Exists(retstring))
                    {
                        // return the buildVirtualPath substitution
                        foreach (AV5SubListItem item in sublist.Items)
                        {
                            // m ends at its first "}]", and every table token also ends in "}]". A
                            // prefix match therefore means the two tokens are equal, so
                            // "[{ProgramFiles}]" never matches "[{ProgramFiles}{~}]". The test is
                            // case-sensitive. If no entry matches, the VFS cache path built above
                            // is returned.
                            if (m.StartsWith(item.variablized))
                            {
                                // The remainder is taken from inputstring after the token, so any
                                // prefix is dropped in this fallback too. Example: "[{Windows}]\a"
                                // with nothing at its cache path gives "C:\windows\a".
                                retstring = item.real + inputstring.Substring(start_index + item.variablized.Length);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // From cache route !!!!! not in windows
                    retstring = "";
                    // Here the prefix before the token is kept, unlike the cache branch.
                    if (start_index > 0)
                        retstring = value.Substring(0, start_index);
                    // If no entry matches, the token is simply removed, leaving prefix plus
                    // suffix. Example: "[{Fonts}]\a.ttf" gives "C:\windows\Fonts\a.ttf". For a
                    // token listed twice, such as "[{Desktop}]", the earlier per-user entry is the
                    // one used.
                    foreach (AV5SubListItem item in sublist.Items)
                    {
                        if (m.StartsWith(item.variablized))
                        {
                            retstring = retstring + item.real;
                            break;
                        }
                    }
                    if (end_index < value.Length)
                        retstring = retstring + value.Substring(end_index);
                }
            }
            return retstring;
        }

        /// <summary>
        /// Converts a "Root/..." path that uses forward slashes and %7B / %7D escapes for braces.
        /// Null input, and any input not starting with "Root/" (case-sensitive), is returned
        /// unchanged. A non-cache "Root/" path outside "Root/VFS/" is also returned unchanged.
        /// </summary>
        public string translateRootFormPath(PkgItem p, string inputstring, bool ToCache = false)
        {
            // here is the conversion entry
            string returnstring = inputstring;
            if (inputstring != null)
            {

                if (inputstring.StartsWith("Root/"))
                {

                    // ToCache is tested first, so any "Root/" input, VFS or not, becomes a cache
                    // path.
                    if (ToCache)
                    {
                        // The cache form keeps the whole path, "Root" included, under <install
                        // root>\<PackageId>\<VersionId>. Example: "Root/VFS/%7BX%7D/a" becomes
                        // <install root>\<PackageId>\<VersionId>\Root\VFS\{X}\a.
                        returnstring = MainWindow.Get_ClientConfigPackageInstallRoot() +
                            "\\" + p.PackageId + "\\" + p.VersionId + "\\" + inputstring.Replace('/', '\\').Replace("%7B", "{").Replace("%7D", "}");
                    }
                    else if (inputstring.StartsWith("Root/VFS/"))
                    {
                        // Substring(9) strips the nine characters of "Root/VFS/" before slashes
                        // and brace escapes are converted.
                        returnstring = inputstring.Substring(9).Replace('/', '\\').Replace("%7B", "{").Replace("%7D", "}");
                        // With no path separator after the folder name, the whole rest is the
                        // folder name.
                        int index = returnstring.IndexOf('\\');
                        if (index < 0) index = returnstring.Length;
                        string temp = returnstring.Substring(0, index);
                        // The first folder name is wrapped as a token and compared by
                        // whole-string, case-insensitive equality, so "windows" matches
                        // "[{Windows}]". A plain name such as ProgramFilesX86 can only match
                        // entries without the "{~}" part.
                        string macro = "[{" + temp + "}]";
                        string macroEXE = macro;

                        foreach (AV5SubListItem item in sublist.Items)
                        {
                            if (macro.ToUpper().Equals(item.variablized.ToUpper()))
                            {
                                macroEXE = item.real;
                                break;
                            }
                        }
                        // A matched name is replaced by the entry's path. On a 64-bit system,
                        // "Root/VFS/ProgramFilesX86/App/a.exe" gives "C:\Program Files
                        // (x86)\App\a.exe". An unmatched name stays in token form, so
                        // "Root/VFS/Unknown/a" gives "[{Unknown}]\a".
                        returnstring = macroEXE + returnstring.Substring(index);
                    }
                }
            }
            return returnstring;
        }
    }

    /// <summary>
    /// One substitution pair. variablized holds the full bracketed token, including any "{~}" part,
    /// and real holds the path put in its place.
    /// </summary>
    public class AV5SubListItem
    {
        public string variablized;
        public string real;

        public AV5SubListItem(string var, string r)
        {
            variablized = var;
            real = r;
        }


    }

    /// <summary>
    /// Items keeps insertion order. Both translation methods stop at the first matching entry, so
    /// for a token added twice, the earlier entry is the one that is used.
    /// </summary>
    public class AV5SubList
    {
        public List<AV5SubListItem> Items = new List<AV5SubListItem>();
        public AV5SubList()
        {
            // Entries whose token carries "{~}" map to short-name forms such as PROGRA~1, and
            // entries without it map to long names. On a 32-bit system the X86 tokens point at the
            // single Program Files folder.
            if (Environment.Is64BitOperatingSystem)
            {
                Items.Add(new AV5SubListItem("[{ProgramFilesX64}{~}]", @"C:\PROGRA~1"));
                Items.Add(new AV5SubListItem("[{ProgramFiles}{~}]", @"C:\PROGRA~1"));
                Items.Add(new AV5SubListItem("[{ProgramFilesCommonX64}{~}]", @"C:\PROGRA~1\COMMON~1"));
                Items.Add(new AV5SubListItem("[{ProgramFilesCommon}{~}]", @"C:\PROGRA~1\COMMON~1"));
                Items.Add(new AV5SubListItem("[{ProgramFilesX86}{~}]", @"C:\PROGRA~2"));
                Items.Add(new AV5SubListItem("[{ProgramFilesCommonX86}{~}]", @"C:\PROGRA~2\COMMON~1"));
                Items.Add(new AV5SubListItem("[{Common AppData}{~}]", @"C:\PROGRA~3"));
                Items.Add(new AV5SubListItem("[{Device MetaData Store}{~}]", @"C:\PROGRA~3\MICROS~1\Windows\DEVICE~1"));
                Items.Add(new AV5SubListItem("[{PublicGame Tasks}{~}]", @"C:\PROGRA~3\MICROS~1\Windows\GAMEEX~1"));
                Items.Add(new AV5SubListItem("[{CommonRingtones}{~}]", @"C:\PROGRA~3\MICROS~1\Windows\RINGTO~1"));
                Items.Add(new AV5SubListItem("[{Common Start Menu}{~}]", @"C:\PROGRA~3\MICROS~1\Windows\STARTM~1"));
                Items.Add(new AV5SubListItem("[{Common Programs}{~}]", @"C:\PROGRA~3\MICROS~1\Windows\STARTM~1\Programs"));
                Items.Add(new AV5SubListItem("[{Common Administrative Tools}{~}]", @"C:\PROGRA~3\MICROS~1\Windows\STARTM~1\Programs\ADMINI~1"));
                Items.Add(new AV5SubListItem("[{Common Startup}{~}]", @"C:\PROGRA~3\MICROS~1\Windows\STARTM~1\Programs\Startup"));
                Items.Add(new AV5SubListItem("[{Common Templates}{~}]", @"C:\PROGRA~3\MICROS~1\Windows\TEMPLA~1"));
            }
            else
            {
                Items.Add(new AV5SubListItem("[{ProgramFilesX86}{~}]", @"C:\PROGRA~1")); // PROGRA~1 = Program Files
                Items.Add(new AV5SubListItem("[{ProgramFiles}]", @"C:\PROGRA~1"));
                Items.Add(new AV5SubListItem("[{ProgramFilesCommonX86}{~}]", @"C:\PROGRA~1\COMMON~1")); // PROGRA~1\COMMON~1 = Program Files\Common Files
                Items.Add(new AV5SubListItem("[{ProgramFilesCommon}{~}]", @"C:\PROGRA~1\COMMON~1"));
                Items.Add(new AV5SubListItem("[{Common AppData}{~}]", @"C:\PROGRA~3"));
                Items.Add(new AV5SubListItem("[{Device MetaData Store}{~}]", @"C:\PROGRA~2\MICROS~1\Windows\DEVICE~1"));
                Items.Add(new AV5SubListItem("[{PublicGame Tasks}{~}]", @"C:\PROGRA~2\MICROS~1\Windows\GAMEEX~1"));
                Items.Add(new AV5SubListItem("[{CommonRingtones}{~}]", @"C:\PROGRA~2\MICROS~1\Windows\RINGTO~1"));
                Items.Add(new AV5SubListItem("[{Common Start Menu}{~}]", @"C:\PROGRA~2\MICROS~1\Windows\STARTM~1"));
                Items.Add(new AV5SubListItem("[{Common Programs}{~}]", @"C:\PROGRA~2\MICROS~1\Windows\STARTM~1\Programs"));
                Items.Add(new AV5SubListItem("[{Common Administrative Tools}{~}]", @"C:\PROGRA~2\MICROS~1\Windows\STARTM~1\Programs\ADMINI~1"));
                Items.Add(new AV5SubListItem("[{Common Startup}{~}]", @"C:\PROGRA~2\MICROS~1\Windows\STARTM~1\Programs\Startup"));
                Items.Add(new AV5SubListItem("[{Common Templates}{~}]", @"C:\PROGRA~2\MICROS~1\Windows\TEMPLA~1"));
            }

            // Only a 64-bit system gets separate X64 and X86 plain tokens. On 32-bit there are no
            // X64 tokens, so such a token finds no entry there.
            if (Environment.Is64BitOperatingSystem)
            {
                Items.Add(new AV5SubListItem("[{ProgramFilesX64}]", @"C:\Program Files"));
                Items.Add(new AV5SubListItem("[{ProgramFiles}]", @"C:\Program Files"));
                Items.Add(new AV5SubListItem("[{ProgramFilesX86}]", @"C:\Program Files (x86)"));
                Items.Add(new AV5SubListItem("[{ProgramFilesCommonX64}]", @"C:\Program Files\Common Files"));
                Items.Add(new AV5SubListItem("[{ProgramFilesCommon}]", @"C:\Program Files\Common Files"));
                Items.Add(new AV5SubListItem("[{ProgramFilesCommonX86}]", @"C:\Program Files (x86)\Common Files"));
            }
            else
            {
                Items.Add(new AV5SubListItem("[{ProgramFilesX86}]", @"C:\Program Files"));
                Items.Add(new AV5SubListItem("[{ProgramFiles}]", @"C:\Program Files"));
                Items.Add(new AV5SubListItem("[{ProgramFilesCommon}]", @"C:\Program Files\Common Files"));
                Items.Add(new AV5SubListItem("[{ProgramFilesCommonX86}]", @"C:\Program Files\Common Files"));
            }

            Items.Add(new AV5SubListItem("[{Common AppData}]", @"C:\ProgramData"));
            Items.Add(new AV5SubListItem("[{Device MetaData Store}]", @"C:\ProgramData\Microsoft\Windows\DeviceMetadataStore"));
            Items.Add(new AV5SubListItem("[{PublicGame Tasks}]", @"C:\ProgramData\Microsoft\Windows\GameExplorer"));
            Items.Add(new AV5SubListItem("[{CommonRingtones}]", @"C:\ProgramData\Microsoft\Windows\Ringtones"));
            Items.Add(new AV5SubListItem("[{Common Start Menu}]", @"C:\ProgramData\Microsoft\Windows\Start Menu"));
            Items.Add(new AV5SubListItem("[{Common Programs}]", @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs"));
            Items.Add(new AV5SubListItem("[{Common Administrative Tools}]", @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\Administrative Tools"));
            Items.Add(new AV5SubListItem("[{Common Startup}]", @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\Startup"));
            Items.Add(new AV5SubListItem("[{Common Templates}]", @"C:\ProgramData\Microsoft\Windows\Templates"));

            Items.Add(new AV5SubListItem("[{UserProfiles}]", @"C:\Users"));
            Items.Add(new AV5SubListItem("[{AppVAllUsersDir}{~}]", @"C:\Users\ALLUSE~1"));
            // If UserProfile is not set, userprofile is null. "[{Profile}]" then maps to null, and
            // the entries that concatenate userprofile start with the bare relative part, such as
            // "\AppData\Local".
            string userprofile = Environment.GetEnvironmentVariable("UserProfile");
            Items.Add(new AV5SubListItem("[{Profile}]", userprofile));
            Items.Add(new AV5SubListItem("[{Local AppData}]", userprofile + @"\AppData\Local"));
            Items.Add(new AV5SubListItem("[{Local AppDataLow}]", userprofile + @"\AppData\LocalLow"));

            // The Gadgets tokens are added only on 32-bit systems; on 64-bit they find no entry.
            if (!Environment.Is64BitOperatingSystem)
                Items.Add(new AV5SubListItem("[{Gadgets}{~}]", userprofile + @"\AppData\Local\MICROS~1\WINDOW~3\Gadgets"));

            Items.Add(new AV5SubListItem("[{CD Burning}{~}]", userprofile + @"\AppData\Local\MICROS~1\Windows\Burn\Burn"));
            Items.Add(new AV5SubListItem("[{GameTasks}{~}]", userprofile + @"\AppData\Local\MICROS~1\Windows\GAMEEX~1"));
            Items.Add(new AV5SubListItem("[{History}{~}]", userprofile + @"\AppData\Local\MICROS~1\Windows\History"));
            Items.Add(new AV5SubListItem("[{RingTones}{~}]", userprofile + @"\AppData\Local\MICROS~1\Windows\RINGTO~1"));
            Items.Add(new AV5SubListItem("[{Cache}{~}]", userprofile + @"\AppData\Local\MICROS~1\Windows\TEMPOR~1"));
            Items.Add(new AV5SubListItem("[{Original Images}{~}]", userprofile + @"\AppData\Local\Microsoft\Windows Photo Gallery\Original Images"));

            if (!Environment.Is64BitOperatingSystem)
                Items.Add(new AV5SubListItem("[{Gadgets}]", userprofile + @"\AppData\Local\Microsoft\Windows Sidebar\Gadgets"));

            Items.Add(new AV5SubListItem("[{GameTasks}]", userprofile + @"\AppData\Local\Microsoft\Windows\GameExplorer"));
            Items.Add(new AV5SubListItem("[{History}]", userprofile + @"\AppData\Local\Microsoft\Windows\History"));
            Items.Add(new AV5SubListItem("[{RingTones}]", userprofile + @"\AppData\Local\Microsoft\Windows\Ringtones"));
            Items.Add(new AV5SubListItem("[{Cache}]", userprofile + @"\AppData\Local\Microsoft\Windows\Temporary Internet Files"));
            Items.Add(new AV5SubListItem("[{UserProgramFiles}]", userprofile + @"\AppData\Local\Programs"));
            Items.Add(new AV5SubListItem("[{UserProgramFilesCommon}]", userprofile + @"\AppData\Local\Programs\Common"));

            Items.Add(new AV5SubListItem("[{AppData}]", userprofile + @"\AppData\Roaming"));
            Items.Add(new AV5SubListItem("[{CredentialManager}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\CREDEN~1"));
            Items.Add(new AV5SubListItem("[{Quick Launch}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\INTERN~1\QUICKL~1"));
            Items.Add(new AV5SubListItem("[{User Pinned}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\INTERN~1\QUICKL~1\USERPI~1"));
            Items.Add(new AV5SubListItem("[{ImplicitAppShortcuts}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\INTERN~1\QUICKL~1\USERPI~1\IMPLIC~1"));
            Items.Add(new AV5SubListItem("[{DpapiKeys}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Protect"));
            Items.Add(new AV5SubListItem("[{SystemCertificates}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\SYSTEM~1"));
            Items.Add(new AV5SubListItem("[{Cookies}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\Cookies"));
            Items.Add(new AV5SubListItem("[{Libraries}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\LIBRAR~1"));
            Items.Add(new AV5SubListItem("[{DocumentLibrary}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\LIBRAR~1\DOCUME~1.LIB"));
            Items.Add(new AV5SubListItem("[{MusicLibrary}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\LIBRAR~1\MUSIC~1.LIB"));
            Items.Add(new AV5SubListItem("[{PicturesLibrary}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\LIBRAR~1\PICTUR~1.LIB"));
            Items.Add(new AV5SubListItem("[{VideosLibrary}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\LIBRAR~1\VIDEOS~1.LIB"));
            Items.Add(new AV5SubListItem("[{NetHood}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\NETWOR~1"));
            Items.Add(new AV5SubListItem("[{PrintHood}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\PRINTE~1"));
            Items.Add(new AV5SubListItem("[{Recent}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\Recent"));

            Items.Add(new AV5SubListItem("[{Start Menu}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\STARTM~1"));
            Items.Add(new AV5SubListItem("[{Programs}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\STARTM~1\Programs"));
            Items.Add(new AV5SubListItem("[{Administrative Tools}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\STARTM~1\Programs\ADMINI~1"));
            Items.Add(new AV5SubListItem("[{Startup}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\STARTM~1\Programs\Startup"));
            Items.Add(new AV5SubListItem("[{SendTo}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\SendTo"));
            Items.Add(new AV5SubListItem("[{Templates}{~}]", userprofile + @"\AppData\Roaming\MICROS~1\Windows\TEMPLA~1"));

            Items.Add(new AV5SubListItem("[{CredentialManager}]", userprofile + @"\AppData\Roaming\Microsoft\Credentials"));
            Items.Add(new AV5SubListItem("[{Quick Launch}]", userprofile + @"\AppData\Roaming\Microsoft\Internet Explorer\Quick Launch"));
            Items.Add(new AV5SubListItem("[{User Pinned}]", userprofile + @"\AppData\Roaming\Microsoft\Internet Explorer\Quick Launch\User Pinned"));
            Items.Add(new AV5SubListItem("[{ImplicitAppShortcuts}]", userprofile + @"\AppData\Roaming\Microsoft\Internet Explorer\Quick Launch\User Pinned\ImplicitAppShortcuts"));
            Items.Add(new AV5SubListItem("[{DpapiKeys}]", userprofile + @"\AppData\Roaming\Microsoft\Protect"));
            Items.Add(new AV5SubListItem("[{SystemCertificates}]", userprofile + @"\AppData\Roaming\Microsoft\SystemCertificates"));
            Items.Add(new AV5SubListItem("[{Cookies}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\Cookies"));

            Items.Add(new AV5SubListItem("[{Libraries}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\Libraries"));
            Items.Add(new AV5SubListItem("[{DocumentLibrary}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\Libraries\Documents.library-ms"));
            Items.Add(new AV5SubListItem("[{MusicLibrary}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\Libraries\Music.library-ms"));
            Items.Add(new AV5SubListItem("[{PicturesLibrary}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\Libraries\Pictures.library-ms"));
            Items.Add(new AV5SubListItem("[{VideosLibrary}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\Libraries\Videos.library-ms"));
            Items.Add(new AV5SubListItem("[{NetHood}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\Network Shortcuts"));
            Items.Add(new AV5SubListItem("[{PrintHood}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\Printer Shortcuts"));
            Items.Add(new AV5SubListItem("[{Recent}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\Recent"));

            Items.Add(new AV5SubListItem("[{Start Menu}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\Start Menu"));
            Items.Add(new AV5SubListItem("[{Programs}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\Start Menu\Programs"));
            Items.Add(new AV5SubListItem("[{Administrative Tools}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\Start Menu\Programs\Administrative Tools"));
            Items.Add(new AV5SubListItem("[{Startup}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\STARTM~1\Programs\Startup"));
            Items.Add(new AV5SubListItem("[{SendTo}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\SendTo"));
            Items.Add(new AV5SubListItem("[{Templates}]", userprofile + @"\AppData\Roaming\Microsoft\Windows\Templates"));

            Items.Add(new AV5SubListItem("[{Contacts}]", userprofile + @"\Contacts"));
            Items.Add(new AV5SubListItem("[{Personal}{~}]", userprofile + @"\DOCUMEN~1"));
            Items.Add(new AV5SubListItem("[{Downloads}{~}]", userprofile + @"\DOWNLO~1"));
            // "[{Desktop}]" is added again later with the public desktop path. Since lookups take
            // the first match, this per-user path is the one returned.
            Items.Add(new AV5SubListItem("[{Desktop}]", userprofile + @"\Desktop"));
            Items.Add(new AV5SubListItem("[{ThisPCDesktopFolder}]", userprofile + @"\Desktop"));
            Items.Add(new AV5SubListItem("[{Personal}]", userprofile + @"\Documents"));
            Items.Add(new AV5SubListItem("[{Downloads}]", userprofile + @"\Downloads"));
            Items.Add(new AV5SubListItem("[{Favorites}{~}]", userprofile + @"\FAVORI~1"));
            Items.Add(new AV5SubListItem("[{Favorites}]", userprofile + @"\Favorites"));
            Items.Add(new AV5SubListItem("[{Links}]", userprofile + @"\Links"));
            Items.Add(new AV5SubListItem("[{My Music}]", userprofile + @"\Music"));
            Items.Add(new AV5SubListItem("[{Playlists}]", userprofile + @"\Music\Playlists"));
            Items.Add(new AV5SubListItem("[{My Pictures}]", userprofile + @"\Pictures"));
            Items.Add(new AV5SubListItem("[{PhotoAlbums}]", userprofile + @"\Pictures\Slide Shows"));
            Items.Add(new AV5SubListItem("[{SavedGames}{~}]", userprofile + @"\SAVEDG~1"));
            Items.Add(new AV5SubListItem("[{SavedGames}]", userprofile + @"\Saved Games"));
            Items.Add(new AV5SubListItem("[{Searches}]", userprofile + @"\Searches"));
            Items.Add(new AV5SubListItem("[{My Videos}]", userprofile + @"\Videos"));

            Items.Add(new AV5SubListItem("[{AppVAllUsersDir}]", @"C:\Users\All Users"));
            Items.Add(new AV5SubListItem("[{Public}]", @"C:\Users\Public"));
            Items.Add(new AV5SubListItem("[{Common Documents}{~}]", @"C:\Users\Public\DOCUME~1"));
            Items.Add(new AV5SubListItem("[{CommonDownloads}{~}]", @"C:\Users\Public\DOWNLO~1"));
            Items.Add(new AV5SubListItem("[{Desktop}]", @"C:\Users\Public\Desktop"));
            Items.Add(new AV5SubListItem("[{Common Documents}]", @"C:\Users\Public\Documents"));
            Items.Add(new AV5SubListItem("[{CommonDownloads}]", @"C:\Users\Public\Downloads"));
            Items.Add(new AV5SubListItem("[{PublicLibraries}{~}]", @"C:\Users\Public\LIBRAR~1"));
            Items.Add(new AV5SubListItem("[{RecordedTVLibrary}{~}]", @"C:\Users\Public\LIBRAR~1\RECORD~1.LIB"));
            Items.Add(new AV5SubListItem("[{PublicLibraries}]", @"C:\Users\Public\Libraries"));
            Items.Add(new AV5SubListItem("[{RecordedTVLibrary}]", @"C:\Users\Public\Libraries\RecordedTVLibrary-ms"));
            Items.Add(new AV5SubListItem("[{CommonMusic}]", @"C:\Users\Public\Music")); 
            Items.Add(new AV5SubListItem("[{SampleMusic}{~}]", @"C:\Users\Public\Music\SAMPLE~1"));
            Items.Add(new AV5SubListItem("[{SampleMusic}]", @"C:\Users\Public\Music\Sample Music"));
            Items.Add(new AV5SubListItem("[{CommonPictures}]", @"C:\Users\Public\Pictures")); 
            Items.Add(new AV5SubListItem("[{SamplePictures}{~}]", @"C:\Users\Public\Pictures\SAMPLE~1"));
            Items.Add(new AV5SubListItem("[{SamplePictures}]", @"C:\Users\Public\Pictures\Sample Pictures"));
            Items.Add(new AV5SubListItem("[{CommonVideos}]", @"C:\Users\Public\Videos"));
            Items.Add(new AV5SubListItem("[{SampleVideos}{~}]", @"C:\Users\Public\Videos\SAMPLE~1"));
            Items.Add(new AV5SubListItem("[{SampleVideos}]", @"C:\Users\Public\Videos\Sample Videos"));

            Items.Add(new AV5SubListItem("[{Windows}]", @"C:\windows"));
            Items.Add(new AV5SubListItem("[{Fonts}]", @"C:\windows\Fonts"));
            Items.Add(new AV5SubListItem("[{ResourceDir}{~}]", @"C:\windows\RESOUR~1"));
            Items.Add(new AV5SubListItem("[{ResourceDir}]", @"C:\windows\resources"));

            // On 64-bit, "[{SystemX86}]" maps to SysWOW64 and "[{System}]" to system32; on 32-bit
            // both map to system32.
            if (Environment.Is64BitOperatingSystem)
            {
                Items.Add(new AV5SubListItem("[{SystemX86}]", @"C:\windows\SysWOW64"));
                Items.Add(new AV5SubListItem("[{System}]", @"C:\windows\system32"));
            }
            else
            {
                Items.Add(new AV5SubListItem("[{SystemX86}]", @"C:\windows\system32"));
                Items.Add(new AV5SubListItem("[{System}]", @"C:\windows\system32"));
            }

            Items.Add(new AV5SubListItem("[{AppVSystem32Driverstore}{~}]", @"C:\windows\system32\DRIVER~1"));
            Items.Add(new AV5SubListItem("[{AppVSystem32Catroot}]", @"C:\windows\system32\catroot"));
            Items.Add(new AV5SubListItem("[{AppVSystem32Catroot2}]", @"C:\windows\system32\catroot2"));
            Items.Add(new AV5SubListItem("[{AppVSystem32DriversEtc}]", @"C:\windows\system32\drivers\etc"));
            Items.Add(new AV5SubListItem("[{AppVSystem32Driversstore}]", @"C:\windows\system32\driverstore"));
            Items.Add(new AV5SubListItem("[{AppVSystem32Logfiles}]", @"C:\windows\system32\logfiles"));
            Items.Add(new AV5SubListItem("[{AppVSystem32Spool}]", @"C:\windows\system32\spool"));

            // The drive token maps to "C:" with no trailing separator. Every fixed path in this
            // table is on drive C:, and only the entries built from userprofile depend on the
            // environment.
            Items.Add(new AV5SubListItem("[{AppVPackageDrive}]", @"C:"));
        }
    }
}
