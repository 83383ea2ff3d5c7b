using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace AppV_Manage
{
    /// <summary>
    /// One registry key or value of a package's virtual registry or of a user's personalisation
    /// of it. ParentSourceLocation is the real key the entry was read from. ParentDestLocation is
    /// where it goes in the tree: the full key path for the package's own registry, and the path
    /// below the personalisation key otherwise ("" for an entry directly under it). The default
    /// value of a key has the name "".
    /// </summary>
    public class LocatedVirtualRegistryKeyOrName
    {
        public bool isAKey;
        public bool isOriginal;
        public bool isNew;
        public bool isDeleted;
        public string Name;
        public string ParentSourceLocation;
        public string ParentDestLocation;
        public string TypeOfValue;
        public string ValueValue;

        public LocatedVirtualRegistryKeyOrName(string name, string parentsource, string parentdest, bool isakey, bool isoriginal, string typeofvalue, string valuevalue)
        {
            Name = name;
            ParentSourceLocation = parentsource;
            ParentDestLocation = parentdest;
            isAKey = isakey;
            isOriginal = isoriginal;
            isNew = false;
            isDeleted = false;
            TypeOfValue = typeofvalue;
            ValueValue = valuevalue;
        }
    }

    /// <summary>
    /// The registry twin of PackageFileFolderList: every key and value below a package's registry
    /// key, or below a user's personalisation key, in the order they are read (values before
    /// subkeys, each key before its contents). A key that does not exist gives no entries.
    /// Personalised entries are neither new nor deleted, so they show as updated.
    /// </summary>
    public class PackageRegistryList
    {
        public int BaseKeyCount = 0;
        public int BaseNameCount = 0;
        public List<LocatedVirtualRegistryKeyOrName> LVVRKoNs = new List<LocatedVirtualRegistryKeyOrName>();
        private bool SourceNonRoaming = false;

        public PackageRegistryList() { }

        /// <summary>
        /// fullkeypath starts with the hive, such as "HKEY_LOCAL_MACHINE\Software\...".
        /// </summary>
        public PackageRegistryList(string fullkeypath)
        {
            ProcessPackageToList(fullkeypath);
        }

        /// <summary>
        /// Adds the package's own registry. This can be called more than once to merge several
        /// packages into one list.
        /// </summary>
        public void ProcessPackageToList(string fullkeypath)
        {
            using (RegistryKey rk = OpenFullKey(fullkeypath))
            {
                if (rk != null) Add2ListRecursive(rk, fullkeypath, fullkeypath, true);
            }
        }

        public void ProcessPersonizationToList(string fullkeypath)
        {
            using (RegistryKey rk = OpenFullKey(fullkeypath))
            {
                if (rk != null) Add2ListRecursive(rk, fullkeypath, "", false);
            }
        }

        public void MarkSourceRoaming() { SourceNonRoaming = false; }
        public void MarkSourceNonRoaming() { SourceNonRoaming = true; }
        public bool IsSourceNonRoaming() { return SourceNonRoaming; }

        /// <summary>
        /// Errors are caught per subkey, so one unreadable branch does not stop its siblings.
        /// </summary>
        private void Add2ListRecursive(RegistryKey rk, string sourcepath, string destpath, bool isoriginal)
        {
            foreach (string valuename in rk.GetValueNames())
            {
                object value = rk.GetValue(valuename, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                LVVRKoNs.Add(new LocatedVirtualRegistryKeyOrName(valuename, sourcepath, destpath, false, isoriginal, rk.GetValueKind(valuename).ToString(), ValueToString(value)));
                BaseNameCount++;
            }
            foreach (string subkeyname in rk.GetSubKeyNames())
            {
                try
                {
                    using (RegistryKey sk = rk.OpenSubKey(subkeyname, false))
                    {
                        LVVRKoNs.Add(new LocatedVirtualRegistryKeyOrName(subkeyname, sourcepath, destpath, true, isoriginal, "", ""));
                        BaseKeyCount++;
                        if (sk != null)
                            Add2ListRecursive(sk, sourcepath + "\\" + subkeyname, (destpath.Length > 0 ? destpath + "\\" : "") + subkeyname, isoriginal);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Binary values show as hex bytes and multi-strings joined by "; ".
        /// </summary>
        private static string ValueToString(object value)
        {
            if (value == null) return "";
            if (value is byte[]) return BitConverter.ToString((byte[])value).Replace("-", " ");
            if (value is string[]) return String.Join("; ", (string[])value);
            return value.ToString();
        }

        /// <summary>
        /// Opens a key below HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER by its full path, read only;
        /// null when it does not exist, the path is a bare hive or the hive is another one.
        /// </summary>
        private static RegistryKey OpenFullKey(string fullkeypath)
        {
            int split = fullkeypath.IndexOf('\\');
            if (split < 0) return null;
            string hive = fullkeypath.Substring(0, split);
            RegistryKey root;
            if (hive.Equals("HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase)) root = Registry.LocalMachine;
            else if (hive.Equals("HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase)) root = Registry.CurrentUser;
            else return null;
            return root.OpenSubKey(fullkeypath.Substring(split + 1), false);
        }
    }
}
