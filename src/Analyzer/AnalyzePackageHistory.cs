using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Reads PackageHistory.xml from the package to tell whether the package was made by the
    /// package converter from an App-V 4.x package.
    /// </summary>
    public class AnalyzePackageHistory
    {
        public bool PackageWasConvertedFrom4x = false;

        /// <summary>
        /// Any failure opening the archive or reading the history is swallowed, so a package
        /// without a readable history reports as not converted.
        /// </summary>
        public AnalyzePackageHistory(string FilePathName)
        {
            try
            {
                using (ZipFile zf = new ZipFile(FilePathName))
                {
                    ZipEntry item = zf.GetEntry("PackageHistory.xml");
                    if (item != null && item.IsCompressionMethodSupported())
                    {
                        PackageHistroy hist;
                        using (Stream Instream = zf.GetInputStream(item))
                        {
                            hist = new PackageHistroy(Instream);
                        }
                        // Any history item written by the converter marks the whole package.
                        foreach (PackageHistoryItem hi in hist.HistoryItems)
                        {
                            PackageHistoryEngines engine;
                            if (hi.PackagingEngine != null && Enum.TryParse(hi.PackagingEngine, true, out engine)
                                && engine == PackageHistoryEngines.PackageConverter)
                            {
                                PackageWasConvertedFrom4x = true;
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
