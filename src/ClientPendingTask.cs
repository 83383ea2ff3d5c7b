/*
 * Turns a name/value pair that describes a pending client action into a typed task. The name picks
 * the action kind, and the value is split on underscores into an id, a version id and an optional
 * third part.
 */
using System.Linq;

namespace AppV_Manage
{
    public class ClientPendingTask
        {
        public PendingTypes PendingType;
        public string Id;
        public string VersionId;
        public string extra;

        public ClientPendingTask(string name, string value)
            {
            // Matching ignores case, so "removepackage" and "RemovePackage" both map to
            // RemovePackage; any other name becomes UnknownType instead of throwing.
            switch(name.ToUpper())
                {
                case "UNPUBLISHPACKAGE":
                    PendingType = PendingTypes.UnpublishPackage;
                    break;
                case "UNPUBLISHGROUP":
                    PendingType = PendingTypes.UnpublishGroup;
                    break;
                case "REMOVEPACKAGE":
                    PendingType = PendingTypes.RemovePackage;
                    break;
                case "REMOVEGROUP":
                    PendingType = PendingTypes.RemoveGroup;
                    break;
                default:
                    PendingType = PendingTypes.UnknownType;
                    break;
                }

            // The value needs at least one underscore, or strs[1] throws; with "p_v_x_y", Id is
            // "p", VersionId "v", extra "x", and "y" is dropped.
            string[] strs = value.Split(new char[] { '_' });
            Id = strs[0];
            VersionId = strs[1];
            if (strs.Count() > 2)
                extra = strs[2];
            }
        }
}
