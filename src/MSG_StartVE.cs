using System;

namespace AppV_Manage
{
    /// <summary>
    /// Fields are filled only for the "Adding VE to map." form of the message, and otherwise stay
    /// at their defaults.
    /// </summary>
    public class MSG_StartVE
    {
        public int EventId;
        public DateTime EventTime;
        public string Message;
        // components of message
        public int VeId;
        public string PackageId;
        public string VersionId;
        public string UserSID;
        public string vename;
        public bool venameisgroup;
        // "Starting Virtual Environment - VE id: 28. - 
        //  Adding VE to map. -  VE id: 28, package: {f0bb7e89-c2be-44cf-8f1c-5dd6981ace28} - {0.0.0.0}, user SID: S-1-5-21-..., virtualization offline.
        //  User VE Manager started."
        public MSG_StartVE(int eventid, DateTime timestamp, string message)
        {
            EventId = eventid;
            EventTime = timestamp;
            Message = message;
            parseMessage(message);
        }
        private void parseMessage(string message)
        {
            if (message.Contains("Adding VE to map.")) // "Adding VE to map." signifies that this is the completion of loading
            {
                try
                {
                    // Each field is taken from after its marker up to the next delimiter. The
                    // offset 10 is the length of "package: {", and 5 is the length of "} - {".
                    int pkgstart = message.IndexOf("package: {");
                    int pkgend = message.Substring(pkgstart + 10).IndexOf("}");
                    PackageId = message.Substring(pkgstart + 10, pkgend);
                    pkgstart = message.IndexOf("} - {");
                    pkgend = message.Substring(pkgstart + 5).IndexOf("}");
                    VersionId = message.Substring(pkgstart + 5, pkgend);
                    // The SID keeps the space that follows "user SID:".
                    pkgstart = message.IndexOf("user SID:");
                    pkgend = message.Substring(pkgstart + 9).IndexOf(",");
                    UserSID = message.Substring(pkgstart + 9, pkgend);
                    pkgstart = message.IndexOf("VE id:");
                    // The VE id ends at the first period or comma after the marker, so both
                    // "VE id: 28." and "VE id: 28," give 28.
                    pkgend = message.Substring(pkgstart + 6).IndexOfAny(new char[] { '.', ',' });
                    VeId = Convert.ToInt32(message.Substring(pkgstart + 6, pkgend));
                }
                catch (Exception e)
                {
                    String errmsg = e.Message;
                }
            }
        }
    }
}
