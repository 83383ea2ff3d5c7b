using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Holds the values of one service key found in the virtual registry. Numbers that were not in
    /// the key stay 0 and strings stay null.
    /// </summary>
    public class VRegistryService
    {
        public bool FoundInVirtualRegistry;
        public bool FoundInManifest;

        public string RegKey;
        public string DisplayName;
        public string Description;
        public string ImagePath;
        public string ObjectName;
        public List<string> DependsOnService;

        public uint Start;
        public uint Type;
        public uint Wow64;
        public uint DelayedAutoStart;
        public uint CountTriggers;

        public VRegistryService()
        { }
    }
}
