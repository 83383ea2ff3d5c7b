/*
 * Describes one shell extension entry: its handler type, key name and the class id it points to.
 */
namespace AppV_Manage.Analyzer
{
    public class DisplayAnalyzedShellEx
    {
        public string shex_name { get; set; }
        public string shex_type { get; set; }
        public string shex_clsId { get; set; }

        public DisplayAnalyzedShellEx(string Type, RKey ShellExNameKey)
        {
            this.shex_type = Type;
            this.shex_name = ShellExNameKey.Name;
            // A key name starting with "{" is taken as the class id itself; otherwise the id is
            // the key's empty-named value, left null when absent.
            if (shex_name.StartsWith("{"))
            {
                shex_clsId = shex_name;
            }else
            {
                if (ShellExNameKey.ChildValues != null)
                {
                    RValue thisguid = ShellExNameKey.FindValueName("");
                    if (thisguid != null)
                    {
                        shex_clsId = thisguid.GetAsString();
                    }
                }
            }
        }
        /// <summary>
        /// Builds an entry straight from a type and GUID, with an empty name.
        /// </summary>
        public DisplayAnalyzedShellEx(string Type, string sGuid)
        {
            this.shex_name = "";
            this.shex_type = Type;
            this.shex_clsId = sGuid;
        }
    }
}
