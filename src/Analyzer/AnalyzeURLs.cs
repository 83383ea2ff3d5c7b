/*
 * Builds display records for the URL protocols declared in a package manifest. AnalyzeURLs opens
 * the package archive once and creates an AnalyzedURL for each protocol with a non-empty name,
 * passing the whole list, an index and the open archive. Each AnalyzedURL records whether the
 * application capabilities also list its scheme and copies the friendly name and description. It
 * also gathers a de-duplicated command list and reads the default icon bytes from the archive.
 * When the icon source is an .exe or .dll, those bytes are replaced by an extracted icon.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.IO.Compression;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// byteme stays null when there is no default icon or no archive entry matches. If extraction
    /// from an .exe or .dll fails after the read, byteme keeps the raw file bytes.
    /// </summary>
    public class AnalyzedURL
    {
        public byte[] byteme;
        public bool isOptionalViaAppCapabilities;
        public string urlname = "";
        public string friendlyname = "";
        public string description = "";
        public List<string> Commands = new List<string>();

        public AnalyzedURL(List<AppVManifest.UrlProtocol> urls, int inx, ICSharpCode.SharpZipLib.Zip.ZipFile zf,
            AnalyzeApplicationCapabilities acs)
        {
            urlname = urls[inx].name;
            // The scheme comparison is exact and case-sensitive, and the first match ends the
            // loop.
            foreach (AnalyzedAC_UrlAssociation au in acs.urls)
            {
                if (au.scheme.Equals(urlname))
                {
                    isOptionalViaAppCapabilities = true;
                    break;
                }
            }

            //setup see description
            if (urls[inx].applicationurlprotocol.friendlytypename != null)
            {
                friendlyname = urls[inx].applicationurlprotocol.friendlytypename;
            }
            if (urls[inx].applicationurlprotocol.description != null)
            {
                description = urls[inx].applicationurlprotocol.description;
            }
            if (urls[inx].applicationurlprotocol.shellcommandsHolder != null)
            {
                // The default command goes in first, stored as given. Later names are only
                // compared against it.
                if (urls[inx].applicationurlprotocol.shellcommandsHolder.DefaultCommand != null &&
                    urls[inx].applicationurlprotocol.shellcommandsHolder.DefaultCommand.Length > 0)
                    Commands.Add(urls[inx].applicationurlprotocol.shellcommandsHolder.DefaultCommand);
                if (urls[inx].applicationurlprotocol.shellcommandsHolder.shellcommands != null)
                {
                    foreach (AppVManifest.ShellCommandFtaStyle shc in urls[inx].applicationurlprotocol.shellcommandsHolder.shellcommands)
                    {
                        //shortcut command definition
                        string thiscmdtoAdd;
                        bool AlreadyHasThisOne;
                        if (shc.friendlyname != null)
                        {
                            thiscmdtoAdd = shc.friendlyname;
                            // Only the first '&' is removed. For example, "&Open" becomes "Open"
                            // and "Sa&ve" becomes "Save", while "A&B&C" becomes "AB&C".
                            int InxOf = shc.friendlyname.IndexOf('&');
                            if (InxOf == 0)
                                thiscmdtoAdd = thiscmdtoAdd.Substring(1);
                            else if (InxOf > 0)
                                thiscmdtoAdd = thiscmdtoAdd.Substring(0, InxOf) + thiscmdtoAdd.Substring(InxOf + 1);
                        }
                        else
                            thiscmdtoAdd = shc.name;
                        // Duplicates are detected by upper-case comparison, so "Open" is skipped
                        // when "OPEN" is already listed, and the first spelling seen is kept.
                        AlreadyHasThisOne = false;
                        foreach (string acm in this.Commands)
                            if (acm.ToUpper().Equals(thiscmdtoAdd.ToUpper()))
                            {
                                AlreadyHasThisOne = true;
                                break;
                            }
                        if (!AlreadyHasThisOne)
                            this.Commands.Add(thiscmdtoAdd);
                    }
                }
            }

            //Try to get the icon
            if (urls[inx].applicationurlprotocol.defaulticon != null && urls[inx].applicationurlprotocol.defaulticon.Length > 0)
            {
                string fileInArchive = "";
                try
                {
                    // Entry names are upper-cased for the match, and the .EXE and .DLL suffix test
                    // below also uses upper case. Both rely on the converted name being upper
                    // case.
                    fileInArchive = AnalStatics.Convert_FilepathToArchiveRef(urls[inx].applicationurlprotocol.defaulticon);
                    foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry ze in zf)
                    {
                        if (ze.IsFile)
                        {
                            if (ze.Name.ToUpper().Equals(fileInArchive))
                            {
                                using (Stream s = zf.GetInputStream(ze))     
                                {
                                    byteme = new Byte[ze.Size];
                                    s.Read(byteme, 0, (int)ze.Size);
                                    // The file is written to a temporary path because
                                    // System.Drawing.Icon.ExtractAssociatedIcon reads from disk.
                                    // The saved icon then replaces the raw bytes in byteme.
                                    if (fileInArchive.EndsWith(".EXE") || fileInArchive.EndsWith(".DLL"))
                                    {
                                        string tfilename = System.IO.Path.GetTempFileName();
                                        using (System.IO.FileStream fs = new FileStream(tfilename, FileMode.Create))
                                        {
                                            fs.Write(byteme, 0, (int)ze.Size);
                                            fs.Flush();
                                        }
                                        System.Drawing.Icon ico = System.Drawing.Icon.ExtractAssociatedIcon(tfilename);
                                        using (MemoryStream ms = new MemoryStream())
                                        {
                                            ico.Save(ms);
                                            ms.Flush();
                                            // Position is reset after Save so that the following
                                            // Read copies from the start of the stream.
                                            ms.Position = 0;
                                            byteme = new Byte[ms.Length];
                                            ms.Read(byteme, 0, (int)ms.Length);
                                        }
                                        File.Delete(tfilename);
                                    }
                                    // Stops at the first matching entry.
                                    break;
                                }
                            }
                        }
                    }
                }
                catch { }
            }
        }
    }

    public class AnalyzeURLs
    {
        public List<AnalyzedURL> urllist = new List<AnalyzedURL>();
        
        public AnalyzeURLs(PkgItem p, AnalyzeApplicationCapabilities acs)
        {
            // The archive is disposed only after every AnalyzedURL has been built. Each one reads
            // icons during construction and does not store the archive.
            using (var zfile = new ICSharpCode.SharpZipLib.Zip.ZipFile(p.FilePathName))
            {
                for (int i = 0; i < p.PkgAppxManifest.manifest.extensions.UrlProtocolList.Count; i++)
                {
                    // Protocols with a null or empty name are skipped, so a urllist index need not
                    // equal the matching UrlProtocolList index.
                    if (p.PkgAppxManifest.manifest.extensions.UrlProtocolList[i].name != null && p.PkgAppxManifest.manifest.extensions.UrlProtocolList[i].name.Length > 0)
                    {
                        AnalyzedURL au = new AnalyzedURL(p.PkgAppxManifest.manifest.extensions.UrlProtocolList, i, zfile, acs);
                        this.urllist.Add(au);
                    }
                }
            }
        }
    }
}
