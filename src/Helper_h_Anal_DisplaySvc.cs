/*
 * Converts a service definition into display rows, either from a manifest Service or from a
 * virtual-registry service (Analyzer.VRegistryService). Both constructors fill the same
 * label-prefixed fields and map start values 0–4 to Boot, Kernel Init, Automatic, Manual and
 * Disabled. They also wrap each dependency name in a dependency row. notexposed tells the two
 * sources apart: false for manifest services, true for registry ones.
 */
using System.Collections.Generic;
using AppV_Manage;
using AppV_Manage.AppVManifest;

namespace AppV_Manage
{
    /// <summary>
    /// Holds only the dependency's name, for the nested list of a service row.
    /// </summary>
    public class Anal_DisplaySvcDependencyRow
    {
		public string name { get; set; }

        public Anal_DisplaySvcDependencyRow(DependentService dep)
        {
            name = dep.name;
        }
    }

    public class Anal_DisplaySvcRow
    {
		public string name { get; set; }
        public string displayname { get; set; }
        public string description { get; set; }
        public string imagepath { get; set; }
        public string starttype { get; set; }
        public string servicetype { get; set; }
        public string objectname { get; set; }
        public bool notexposed { get; set; }

        public List<Anal_DisplaySvcDependencyRow> dependentServiceList { get; set; }


        public Anal_DisplaySvcRow(Service svc)
        {
            name = "Name: " + svc.name;
            displayname = "DisplayName: " + svc.displayname;
            description = "Description: " + svc.description;
            imagepath = "ImagePath: " + svc.imagepath;
            // Start type arrives as text here. Any value outside "0"–"4" is shown unchanged, so
            // "5" gives "StartType: 5".
            switch (svc.starttype) {
                case "0": starttype = "StartType: Boot"; break;
                case "1": starttype = "StartType: Kernel Init"; break;
                case "2": starttype = "StartType: Automatic"; break;
                case "3": starttype = "StartType: Manual"; break;
                case "4": starttype = "StartType: Disabled"; break;
                default: starttype = "StartType: " + svc.starttype; break;
			}

            servicetype = "ServiceType: " + svc.servicetype;
            objectname = "ObjectName: " + svc.objectname;
            notexposed = false;

            // The list is always created, so a service without dependencies has an empty list, not
            // null.
            dependentServiceList = new List<Anal_DisplaySvcDependencyRow>();
            if (svc.dependentServiceList != null)
            {
                foreach (var dep in svc.dependentServiceList)
                {
                    dependentServiceList.Add(new Anal_DisplaySvcDependencyRow(dep));
                }
            }
        }     

        public Anal_DisplaySvcRow(Analyzer.VRegistryService svc)
        {
            // Unlike the manifest constructor, name holds the bare registry key with no "Name: "
            // prefix.
            name = svc.RegKey;
            displayname = "DisplayName: " + svc.DisplayName;
            description = "Description: " + svc.Description;
            imagepath = "ImagePath: " + svc.ImagePath;
            switch (svc.Start)
            {
                case 0: starttype = "StartType: Boot"; break;
                case 1: starttype = "StartType: Kernel Init"; break;
                case 2: starttype = "StartType: Automatic"; break;
                case 3: starttype = "StartType: Manual"; break;
                case 4: starttype = "StartType: Disabled"; break;
                default: starttype = "StartType: " + svc.Start.ToString(); break;
            }

            servicetype = "ServiceType: " + svc.Type.ToString();
            objectname = "ObjectName: " + svc.ObjectName;
            notexposed = true;

            dependentServiceList = new List<Anal_DisplaySvcDependencyRow>();
            if (svc.DependsOnService != null)
            {
                foreach (var dep in svc.DependsOnService)
                {
                    // Each registry dependency is first wrapped in DependentService, so both
                    // constructors build the same row type.
                    dependentServiceList.Add(new Anal_DisplaySvcDependencyRow(new DependentService(dep)));
                }
            }
        }

    }
}
