using AppV_Manage.Analyzer;

namespace AppV_Manage
{
    /// <summary>
    /// Display row for one DLL in the package.
    /// </summary>
    public class Anal_DisplayDllRow
    {
        public string path { get; set; }
        public string bitness { get; set; }

        public Anal_DisplayDllRow(AnalyzedDll ad)
        {
            path = "Path: " + ad.pathname;
            bitness = "Bitness: " + ad.bitwin.exebittype.ToString();
        }
    }
}
