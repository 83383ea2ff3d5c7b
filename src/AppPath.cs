using System.Collections.Generic;

namespace AppV_Manage
{
    /// <summary>
    /// One AppPath registration: the alias name, the path of the application it starts, an
    /// optional string pre-pended to the Path variable, and where the entry came from.
    /// </summary>
    public class AppPath
    {
        public string Name { get; set; }
        /// <summary>
        /// The ApplicationPath, which is the default value of the App Paths key.
        /// </summary>
        public string Default { get; set; }
        /// <summary>
        /// The PathEnvironmentVariablePrefix.
        /// </summary>
        public string Paths { get; set; }
        public string AppId { get; set; }
        public string CanAcceptURL { get; set; }
        public string SaveURL { get; set; }
        public AppPathSource Source { get; set; }
        public RegistryDest Dest { get; set; }

        public AppPath(AppPathSource source, string name, string applicationPath, string pathEnvPrefix, string appId, string canAcceptURL, string saveURL, RegistryDest dest)
        {
            Source = source;
            Name = name;
            Default = applicationPath;
            Paths = pathEnvPrefix;
            AppId = appId;
            CanAcceptURL = canAcceptURL;
            SaveURL = saveURL;
            Dest = dest;
        }
    }

    /// <summary>
    /// The AppPath entries of a package manifest, in document order.
    /// </summary>
    public class AppPathList
    {
        public List<AppPath> _AppPathList = new List<AppPath>();

        public void AddNew(AppPath ap)
        {
            _AppPathList.Add(ap);
        }
    }
}
