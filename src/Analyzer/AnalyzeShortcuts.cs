/*
 * Scans a package's manifest shortcuts, flags suspicious file names and targets, and collects each
 * shortcut's description and icon bytes from the package archive. descriptionlist and iconlist are
 * filled in step with shortlist, so index i in each refers to the same shortcut; an empty string
 * or null fills any gap. Each flag that was set adds one issue after the loop. An exception
 * outside the per-icon try, including failure to open the archive, abandons the rest: the lists
 * may end up shorter than shortlist and no issues are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.Compression;

namespace AppV_Manage.Analyzer
{
    public class AnalyzeShortcuts
    {
        public List<AppVManifest.Shortcut> shortlist;
        public List<string> descriptionlist = new List<string>();
        public List<Byte[]> iconlist = new List<byte[]>();
        public bool HasABadShortcut_Space;
        public bool HasABadShortcut_Pct;
        public bool HasABadShortcut_CmdBat;
        public bool HasABadShortcut_Reg;

        public AnalyzeShortcuts(PkgItem p, Analyze_IssueTracking IssueList)
        {
            shortlist = p.PkgAppxManifest.manifest.extensions.ShortcutList;
            try
            {
                // The archive is opened once and searched again for each shortcut's icon.
                using (var ss = new ICSharpCode.SharpZipLib.Zip.ZipFile(p.FilePathName))
                {
                    foreach (AppVManifest.Shortcut thisshort in shortlist)
                    {
                        // Only a trailing space in the name before ".lnk" is flagged; leading
                        // spaces are not.
                        if (thisshort.file.EndsWith(" .lnk", StringComparison.OrdinalIgnoreCase))
                            HasABadShortcut_Space = true;
                        // The target checks run for every shortcut. A null target throws and ends
                        // the whole scan through the outer catch.
                        if (thisshort.target.Contains("%"))
                            HasABadShortcut_Pct = true;
                        if (thisshort.target.ToUpper().EndsWith(".BAT") || thisshort.target.ToUpper().EndsWith(".CMD"))
                            HasABadShortcut_CmdBat = true;
                        if (thisshort.target.ToUpper().EndsWith(".REG"))
                            HasABadShortcut_Reg = true;

                        string fileInArchive = "";

                        if (thisshort.description != null)
                            descriptionlist.Add(thisshort.description);
                        else
                            descriptionlist.Add("");
                        //find the relative location of the icon within the zip archive
                        Byte[] thisIconBytes = null;
                        try
                        {
                            // Archive entry names are upper-cased before comparison, so a match
                            // needs the converted icon path to be upper case as well.
                            fileInArchive = AnalStatics.Convert_FilepathToArchiveRef(thisshort.icon);
                            foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry ze in ss)
                            {
                                if (ze.IsFile)
                                {
                                    if (ze.Name.ToUpper().Equals(fileInArchive))
                                    {
                                        using (Stream stream9 = ss.GetInputStream(ze))     // file = icon
                                        {
                                            thisIconBytes = new Byte[ze.Size];
                                            stream9.Read(thisIconBytes, 0, (int)ze.Size);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                        // Added even when no entry matched or the read failed, which keeps
                        // iconlist aligned with descriptionlist and shortlist.
                        iconlist.Add(thisIconBytes);
                    }
                }

                if (HasABadShortcut_Space)
                    IssueList.AddIssue(4);
                if (HasABadShortcut_Pct)
                    IssueList.AddIssue(47);
                if (HasABadShortcut_CmdBat)
                    IssueList.AddIssue(48);
                if (HasABadShortcut_Reg)
                    IssueList.AddIssue(53);
                
            }
            catch { }
        }
    }
}
