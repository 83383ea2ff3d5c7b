using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// One Office add-in or "Options" pin entry found in the package registry.
    /// </summary>
    public class Anal_OfficePlugIn
    {
        public string OfficeApp;
        public bool IsMachine;
        /// <summary>
        /// True when the key holding the entry is "Merge With Local", false when it is
        /// "Override Local".
        /// </summary>
        public bool IsMerge;
        public bool IsDeletion;
        public string ProgId;
        public bool Isx86;
        public string FriendlyName;
        public string Manifest;
        public string Description;
    }

    /// <summary>
    /// The Office add-ins found by AnalyzeOfficePlugIns, with counts and display texts per Office
    /// application. Where an application name is taken, null means all applications.
    /// </summary>
    public class Anal_OfficePlugIns
    {
        public List<Anal_OfficePlugIn> PinList = new List<Anal_OfficePlugIn>();

        public void AddAPlugIn(string OfficeApp, bool IsMachine, bool IsMerge, bool IsDeletion, string ProgId, bool Isx86, string FriendlyName, string Manifest, string Description)
        {
            Anal_OfficePlugIn pi = new Anal_OfficePlugIn();
            pi.OfficeApp = OfficeApp;
            pi.IsMachine = IsMachine;
            pi.IsMerge = IsMerge;
            pi.IsDeletion = IsDeletion;
            pi.ProgId = ProgId;
            pi.Isx86 = Isx86;
            pi.FriendlyName = FriendlyName;
            pi.Manifest = Manifest;
            pi.Description = Description;
            PinList.Add(pi);
        }

        public int CountPlugins(string OfficeApp)
        {
            int count = 0;
            foreach (Anal_OfficePlugIn pi in PinList)
            {
                if (OfficeApp == null || pi.OfficeApp.Equals(OfficeApp))
                    count++;
            }
            return count;
        }

        public int CountOverrides(string OfficeApp)
        {
            int count = 0;
            foreach (Anal_OfficePlugIn pi in PinList)
            {
                if ((OfficeApp == null || pi.OfficeApp.Equals(OfficeApp)) && !pi.IsMerge)
                    count++;
            }
            return count;
        }

        public int CountDeletions(string OfficeApp)
        {
            int count = 0;
            foreach (Anal_OfficePlugIn pi in PinList)
            {
                if ((OfficeApp == null || pi.OfficeApp.Equals(OfficeApp)) && pi.IsDeletion)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Lists the application's add-ins one per line, as "FriendlyName (ProgId)".
        /// </summary>
        public string GetCountTooltip(string OfficeApp)
        {
            string tip = "";
            foreach (Anal_OfficePlugIn pi in PinList)
            {
                if (OfficeApp == null || pi.OfficeApp.Equals(OfficeApp))
                {
                    if (tip.Length > 0)
                        tip += "\n";
                    tip += pi.FriendlyName + " (" + pi.ProgId + ")";
                }
            }
            if (tip.Length == 0)
                tip = "No plug-ins found for " + (OfficeApp ?? "Office") + ".";
            return tip;
        }

        /// <summary>
        /// Four marks in the order HKLM-32bit, HKLM-64bit, HKCU-32bit, HKCU-64bit: "--" when no
        /// add-in was found there, "ML" for "Merge With Local" and "OL" for "Override Local".
        /// For example "ML -- -- OL".
        /// </summary>
        public string GetOverrideStory(string OfficeApp)
        {
            return GetOverrideMark(OfficeApp, true, true) + " " + GetOverrideMark(OfficeApp, true, false) + " " +
                GetOverrideMark(OfficeApp, false, true) + " " + GetOverrideMark(OfficeApp, false, false);
        }

        private string GetOverrideMark(string OfficeApp, bool IsMachine, bool Isx86)
        {
            string mark = "--";
            foreach (Anal_OfficePlugIn pi in PinList)
            {
                if ((OfficeApp == null || pi.OfficeApp.Equals(OfficeApp)) && pi.IsMachine == IsMachine && pi.Isx86 == Isx86)
                {
                    if (!pi.IsMerge)
                        return "OL";
                    mark = "ML";
                }
            }
            return mark;
        }

        public string GetOverrideToolTip()
        {
            return "The locations of the plug-in folders in the order HKLM-32bit, HKLM-64bit, HKCU-32bit, HKCU-64bit. " +
                "'--' indicates no folder present, 'ML' that the folder is present with the 'Merge With Local' property, " +
                "and 'OL' that the folder is present with the 'Override Local' property, which hides locally installed plug-ins.";
        }
    }
}
