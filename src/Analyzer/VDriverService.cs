using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Holds the values of one driver service key (an ImagePath ending in ".sys") found in the
    /// virtual registry.
    /// </summary>
    public class VDriverService
    {
        public bool FoundInVirtualRegistry;

        public string RegKey;
        public string DisplayName;
        public string Description;
        public string ImagePath;
        public string ObjectName;
        public List<string> DependsOnService;

        public uint Start;
        public uint Type;
        public uint Wow64;

        public VDriverService()
        { }
    }
}
