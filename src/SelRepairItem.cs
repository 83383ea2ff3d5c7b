/*
 * Holds one package or connection group offered for repair; SelectRepairDetails reads Selected,
 * isPubUser, isPubGlobal and isGroup to choose which repair commands to run for it.
 */
using System;

namespace AppV_Manage
{
    public class SelRepairItem
    {
        public Boolean inUse;
        public Boolean Selected { get; set; }
        public string Type { get; set; }
        public string DispName { get; set; }
        public string Id { get; set; }
        public string VersionId { get; set; }
        public Boolean isPubUser { get; set; }
        public Boolean isPubGlobal { get; set; }
        public string PubStat { get; set; }
        public Boolean isGroup { get; set; }
        public string GroupPriority { get; set; }


        public SelRepairItem(Boolean selected, string type, string dispname, string id, string versionid, Boolean ispubuser, Boolean ispubglobal, Boolean isgroup, string grouppriority, Boolean inuse)
        {
            Selected = selected;
            Type = type;
            DispName = dispname;
            Id = id;
            VersionId = versionid;
            isPubUser = ispubuser;
            isPubGlobal = ispubglobal;
            // PubStat is a two-character code built once here: "U" or a space, then "G" or a
            // space, so a user-only item gives "U ". Later changes to isPubUser or isPubGlobal do
            // not update it.
            string pubstat = "";
            if (isPubUser) pubstat += "U";
            else pubstat += " ";
            if (isPubGlobal) pubstat += "G";
            else pubstat += " ";
            PubStat = pubstat;
            isGroup = isgroup;
            GroupPriority = grouppriority;
            inUse = inuse;
        }
    }
}
