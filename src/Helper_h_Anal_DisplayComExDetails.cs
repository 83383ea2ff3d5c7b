/*
 * Holds COM display data in three layers. Single entries (implementation, AppId, ProgId) have
 * setters that store label-prefixed text. ItemLV-derived containers collect those entries in
 * lists, and Anal_DisplayComExDetails holds lists of the containers under a title. Callers call
 * only the setters for values they have, add entries to a container and assign container lists to
 * the root. GetToolTip then walks all three lists and prints each property that is not null.
 */
using System.Collections.Generic;

namespace AppV_Manage
{
    /// <summary>
    /// One implemented category. Id and Name stay null until their setters run, and GetToolTip
    /// relies on that null to skip unset values.
    /// </summary>
    public class Anal_DisplayComExDetail_Implementation
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
  
        public Anal_DisplayComExDetail_Implementation()
        {
            Id = null;
            Name = null;
        }
        
        public void SetId(string Value)
        {
            // The label is stored with the value, so SetId("X") makes Id "Id: X". Even a null
            // Value gives the non-null text "Id: ".
            Id = "Id: " + Value;
        }
        public void SetName(string Value)
        {
            Name = "Name: " + Value;
        }
    }

    /// <summary>
    /// Container for implementations, inheriting Label and Value from ItemLV; the list starts empty
    /// rather than null.
    /// </summary>
    public class Anal_DisplayComExDetail_Implementations: ItemLV
    {
        public  List<Anal_DisplayComExDetail_Implementation> Implementations { get; set; }
      
        public Anal_DisplayComExDetail_Implementations()
        {
            Implementations = new List<Anal_DisplayComExDetail_Implementation>();
         
        }

        public void AddImp(Anal_DisplayComExDetail_Implementation imp)
        {
            Implementations.Add(imp);
        }
    }

    /// <summary>
    /// AppId entry; it follows the same null-until-set pattern as the implementation entry and adds
    /// a RunAs text.
    /// </summary>
    public class Anal_DisplayComExDetail_AppId
    {
        public  string Id { get; private set; }
        public  string Name { get; private set; }
        public  string RunAs { get; private set; }

        public Anal_DisplayComExDetail_AppId()
        {
            Id = null;
            Name = null;
            RunAs = null;
        }

        public  void SetId(string Value)
        {
            Id = "Id: " + Value;
        }
        public  void SetName(string Value)
        {
            Name = "Name: " + Value;
        }
        public  void SetRunAs(string Value)
        {
            RunAs = "RunAs: " + Value;
        }
    }


    public class Anal_DisplayComExDetail_AppIds: ItemLV
    {
        public List<Anal_DisplayComExDetail_AppId> AppIds { get; set; }

        public Anal_DisplayComExDetail_AppIds()
        {
            AppIds = new List<Anal_DisplayComExDetail_AppId>();

        }

        public void AddAid(Anal_DisplayComExDetail_AppId aid)
        {
            AppIds.Add(aid);
        }
    }

    /// <summary>
    /// ProgId entry with six optional texts, each set by its own setter with its own label; SetSEFP
    /// uses the label StdFileEditingProtocol.Server.
    /// </summary>
    public class Anal_DisplayComExDetails_ProgId
    {
        public string ClassId { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }

        public string CurrentVersionProgId { get; private set; }
     
        public string InsertableObject { get; private set; }

        public string StdFileEditingProtocol { get; private set; }

        public Anal_DisplayComExDetails_ProgId()
        {
            ClassId = null;
            Name = null;
            Description = null;
            CurrentVersionProgId = null;
            InsertableObject = null;
			StdFileEditingProtocol = null;
		}

      

        public void SetClassId(string Value)
        {
            ClassId = "ClassId: " + Value;
        }
        public void SetName(string Value)
        {
            Name = "Name: " + Value;
        }
        public void SetDescrption(string Value)
        {
            Description = "Description: " + Value;
        }
        public void SetCVP(string Value)
        {
            CurrentVersionProgId = "CurrentVersionProgID: " + Value;
        }
        public void SetInsertableObject(string Value)
        {
            InsertableObject = "InsertableObject: " + Value;
        }
		public void SetSEFP(string Value)
		{
			StdFileEditingProtocol = "StdFileEditingProtocol.Server: " + Value;
		}
	}
    
    public class Anal_DisplayComExDetails_ProgIds: ItemLV
    {
        public List<Anal_DisplayComExDetails_ProgId> ProgIDs { get; set; }

        public Anal_DisplayComExDetails_ProgIds()
        {
            ProgIDs = new List<Anal_DisplayComExDetails_ProgId>();
        }

        public void AddProGid(Anal_DisplayComExDetails_ProgId progid)
        {
            ProgIDs.Add(progid);
        }
    }


    public class Anal_DisplayComExDetails: ItemLV
    {
        public string RootTitle { get; private set; }

        /// <summary>
        /// Computed from RootTitle on every read. A title of "ProgIds" reads "ProgIds Available
        /// (Hover for ToolTip)".
        /// </summary>
        public string RootTitleGui {
            get { return RootTitle + " Available (Hover for ToolTip)"; }
        }


        
        
        /// <summary>
        /// All three lists start null from the constructor. The tooltip treats null and empty alike
        /// and leaves that section out.
        /// </summary>
        public List<Anal_DisplayComExDetail_AppIds> AppIDs { get; set; }
        public List<Anal_DisplayComExDetail_Implementations> ImplCategories { get; set; }       
        public List<Anal_DisplayComExDetails_ProgIds> ProgIDs { get; set; }

        public string GetToolTip
        {
            get
            {
                // Text is built section by section: ProgIDs, then Implementations, then AppIds.
                // Each section has its own try/catch, so an exception in one section keeps what
                // was already added and the next section still runs.
                string tt = "";

               
                try
                {
                    if (ProgIDs != null && ProgIDs.Count > 0)
                    {
                        tt += "ProgIDs:\n";
                        foreach (var progIds in ProgIDs)
                        {
                            foreach (var p in progIds.ProgIDs)
                            {
                                // Values already contain their setter's label, so a ProgId set
                                // with SetName("X") prints as "  Name: Name: X".
                                if (p.Name != null) tt += "  Name: " + p.Name + "\n";
                                if (p.Description != null) tt += "    Description: " + p.Description + "\n";
                                if (p.ClassId != null) tt += "    ClassId: " + p.ClassId + "\n";
                                if (p.CurrentVersionProgId != null) tt += "    CurrentVersionProdId: " + p.CurrentVersionProgId + "\n";
                                if (p.InsertableObject != null) tt += "    InsertableObject: " + p.InsertableObject + "\n";
								if (p.StdFileEditingProtocol != null) tt += "    StdFileEditingProtocol: " + p.StdFileEditingProtocol + "\n";
							}
                        }
                    }
                }
                catch { }

             
                if (ImplCategories != null && ImplCategories.Count > 0)
                {
                    try
                    {
                        tt += "Implementations:\n";
                        foreach (var impCats in ImplCategories)
                        {
                            foreach (var i in impCats.Implementations)
                            {
                                // Each implementation is one line: a two-space indent, then Id and
                                // Name if set. An entry with neither gives a blank indented line.
                                tt += "  ";
                                if (i.Id != null) tt += "Id=" + i.Id + " ";
                                if (i.Name != null) tt += "Name=" + i.Name;
                                tt += "\n";
                            }
                        }
                    }
                    catch { }
                }

                if (AppIDs != null && AppIDs.Count > 0)
                {
                    try
                    {
                        tt += "AppIds:\n";
                        foreach (var appIds in AppIDs)
                        {
                            foreach (var a in appIds.AppIds)
                            {
                                if (a.Name != null) tt += "  Name: " + a.Name + "\n";
                                if (a.Id != null) tt += "    Id= " + a.Id + "\n";
                                if (a.RunAs != null) tt += "    RunAs= " + a.RunAs + "\n";
                            }
                        }
                    }
                    catch { }
                }

             
                return tt;
            }
        }

        /// <summary>
        /// Only the title is set here; callers assign the three lists afterwards.
        /// </summary>
        public Anal_DisplayComExDetails(string title)
        {
            RootTitle = title;
            AppIDs = null;
            ImplCategories = null;
            ProgIDs = null;
        }

    }
}
