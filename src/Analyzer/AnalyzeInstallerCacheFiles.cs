/*
 * Lists the files under the package's VFS Windows\Installer folder and marks each as referenced or
 * not by the package's shortcuts and fonts, then reports the mix to the issue tracker. The
 * constructor reads zip entry names, asks CheckIfReferenced about each, spreads the referenced
 * flag to entries whose path lies inside a longer referenced path, and finally sets anyReferenced
 * and anyUnReferenced, raising one of issues 54, 55 or 56 when the list is non-empty.
 */
using AppV_Manage.AppVManifest;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.ObjectModel;
using static AppV_Manage.MainWindow;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// One installer-cache file: its zip entry name and whether anything in the package was found
    /// to point at it.
    /// </summary>
    public class anal_InstallerCacheFile
    {
        public string Path { get; set; }
        public bool ReferencedBySomething { get; set; }
        public anal_InstallerCacheFile(string path, bool Referenced)
        {
            Path = path;
            ReferencedBySomething = Referenced;
        }
    }
    public class AnalyzeInstallerCacheFiles
    {
        public ObservableCollection<anal_InstallerCacheFile> InstallerCacheFiles = new ObservableCollection<anal_InstallerCacheFile>();

        public bool anyReferenced = false;
        public bool anyUnReferenced = false;
        public AnalyzeInstallerCacheFiles(string FilePathName, AnalyzeShortcuts analyzed_shortcuts, AnalyzeFonts analyzed_fonts, PkgItem pkgitem, Analyze_IssueTracking IssueTrack)
        {

            // This zip read has no try/catch, so exceptions from opening or reading the package
            // propagate to the caller.
            using (ZipFile zipFile = new ZipFile(FilePathName))
            {
                foreach (ZipEntry zipEntry in zipFile)
                {
                    if (zipEntry.IsFile)
                    {
                        if (zipEntry.Name.ToUpper().StartsWith("ROOT/VFS/WINDOWS/INSTALLER"))
                        {
                            bool isReferenced = CheckIfReferenced(zipEntry.Name, analyzed_shortcuts, analyzed_fonts, pkgitem);
                            InstallerCacheFiles.Add(new anal_InstallerCacheFile(zipEntry.Name, isReferenced));
                        }
                    }
                }
            }
            //The below assumes all the followon items are in child directories from the current.
            foreach (anal_InstallerCacheFile p in InstallerCacheFiles)
            {
                // An unreferenced entry p inherits the flag when a referenced entry c has a longer
                // path containing p's path; since flags change during the loop, an entry marked
                // earlier can in turn mark entries later in the list.
                if (!p.ReferencedBySomething)
                {
                    foreach (anal_InstallerCacheFile c in InstallerCacheFiles)
                    {
                        if (c.ReferencedBySomething)
                        {
                            if (c.Path.Length > p.Path.Length)
                            {
                                if (c.Path.Contains(p.Path))
                                {
                                    p.ReferencedBySomething = true;
                                }
                            }
                        }
                    }
                }
            }
            foreach (anal_InstallerCacheFile p in InstallerCacheFiles)
            {
                if (p.ReferencedBySomething)
                {
                    anyReferenced = true;
                }
                else
                {
                    anyUnReferenced = true;
                }
            }
            // With no installer files no issue is raised; otherwise 54 means none referenced, 55 a
            // mix and 56 all referenced.
            if(InstallerCacheFiles.Count > 0)
            {
                if(!anyReferenced)
                {
                    IssueTrack.AddIssue(54);
                }else
                {
                    if(anyUnReferenced)
                    {
                        IssueTrack.AddIssue(55);
                    }else
                    {
                        IssueTrack.AddIssue(56);
                    }
                }
            }
            
        }
        public bool CheckIfReferenced(string name, AnalyzeShortcuts analyzed_shortcuts, AnalyzeFonts analyzed_fonts, PkgItem pkgitem)
        {
            bool retval = false;
            // Fonts are checked inside this same guard, so without at least one shortcut the
            // method returns false without looking at fonts.
            if (analyzed_shortcuts != null && analyzed_shortcuts.shortlist != null && analyzed_shortcuts.shortlist.Count > 0)
            {
                // Both sides of every comparison are translated and upper-cased first, so matching
                // ignores case.
                string checkname = MainWindow.StringTranslationClass.translateRootFormPath(pkgitem, name, true).ToUpper();

                foreach (Shortcut p in analyzed_shortcuts.shortlist)
                {
                    // Icon and target sit in separate try blocks so a translation failure on one
                    // still lets the other be tested.
                    try
                    {
                        string checkicon = MainWindow.StringTranslationClass.translatepaths(pkgitem, p.icon, true).ToUpper();
                        if (checkicon.Equals(checkname))
                        {
                            return true;
                        }
                        else
                        {
                            // Matches an icon path that is the file path plus a six-character .ICO
                            // suffix: C:\A\SETUP.EXE.0.ICO trimmed by six gives C:\A\SETUP.EXE.
                            if (checkicon.Length > 7 && checkicon.Substring(0,checkicon.Length-6).Equals(checkname) && checkicon.EndsWith(".ICO"))
                            {
                                return true;
                            }
                        }
                    }
                    catch
                    {

                    }
                    try
                    {
                        string checksource = MainWindow.StringTranslationClass.translatepaths(pkgitem, p.target, true).ToUpper();
                        if (checksource.Equals(checkname)) { return true; }
                    }
                    catch
                    {

                    }
                }
                foreach (AnalyzedFont p in analyzed_fonts.analyzedfontlist)
                {
                    try
                    {
                        string thisfontpath = MainWindow.StringTranslationClass.translateRootFormPath(pkgitem, p.Path, true).ToUpper();
                        if (checkname.Equals(thisfontpath)) { return true; }
                    }
                    catch
                    {

                    }
                }
            }

            // Reached only when nothing matched, and retval is never changed, so this returns
            // false.
            return retval;
        }
    }
}
