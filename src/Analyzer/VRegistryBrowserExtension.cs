/*
 * Plain holder of strings and flags with no behaviour of its own. The empty constructor leaves
 * every string null and every flag false, so callers must set each field before reading it.
 */
namespace AppV_Manage.Analyzer
{
    public class VRegistryBrowserExtension
    {
        public string RegKey;
        public bool islocalmachinebased;
        public bool regkeywasoverridelocal;
        public bool isX64;

        public string CLSID;
        public string buttontext;
        public string defaultvisible;
        public string script;
        public string exec;
        public string clsidextension;
        public string hoticon;
        public string icon;
        public string menustatusbar;
        public string menutext;

        public VRegistryBrowserExtension()
        { }
    }
}
