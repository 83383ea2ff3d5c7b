/*
 * Maps a package file path to its upper-case archive entry name: forward slashes, spaces as %20, a
 * ROOT/ prefix, the package-root token dropped, and other [{...}] tokens kept as folders under
 * VFS/.
 */
namespace AppV_Manage.Analyzer
{
    public static class AnalStatics
    {
        public static string Convert_FilepathToArchiveRef(string path)
        {
            string ret = "";
            try
            {
                if (path != null)
                {
                    string p = path.Replace('\\', '/').Replace(" ", "%20");
                    ret = @"ROOT/";
                    if (p.StartsWith(@"[{AppVPackageRoot}]/"))
                        p = p.Substring(20);
                    else if (p.StartsWith(@"[{"))
                    {
                        ret += @"VFS/";
                        int endbraces = p.IndexOf('}');
                        if (endbraces > 0)
                            p = p.Substring(2, endbraces - 2) + p.Substring(endbraces + 2);
                    }
                    ret += p.ToUpper();
                }
            }
            catch
            { ret = ""; }
            return ret;
        }
    }
}
