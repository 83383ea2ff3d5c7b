/*
 * Wraps one event log entry and, when its text contains "Removing process from primary VE.",
 * parses out the process id, package id, version id, user SID and VE id. Each value is found by
 * locating a fixed marker and reading up to the next comma, brace or period. Parsing happens only
 * in the constructor. Any exception is swallowed, leaving later fields at null or 0.
 */
using System;

namespace AppV_Manage
{
    public class MSG_RemProcFromVE
    {
        public int EventId;
        public DateTime EventTime;
        public string Message;
        // components of message
        public int VeId;
        public string PackageId;
        public string VersionId;
        public string UserSID;
        public int ProcID;
        // Removing process from primary VE.  -  PID: 764, package: {f0bb7e89-c2be-44cf-8f1c-5dd6981ace28} - {0.0.0.0}, user SID: S-1-5-21-..., VE id: 28.
        public MSG_RemProcFromVE(int eventid, DateTime timestamp, string message)
        {
            EventId = eventid;
            EventTime = timestamp;
            Message = message;
            parseMessage(message);
        }
        private void parseMessage(string message)
        {
            if (message.Contains("Removing process from primary VE."))
            {
                try
                {
                    // The process id runs from just after "PID: " to the next comma, so "PID:
                    // 764," gives 764.
                    int pkgstart = message.IndexOf("PID: ");
                    int pkgend = message.Substring(pkgstart + 5).IndexOf(",");
                    ProcID = Convert.ToInt32(message.Substring(pkgstart + 5, pkgend));
                    pkgstart = message.IndexOf("package: {");
                    pkgend = message.Substring(pkgstart + 10).IndexOf("}");
                    PackageId = message.Substring(pkgstart + 10, pkgend);
                    pkgstart = message.IndexOf("} - {");
                    pkgend = message.Substring(pkgstart + 5).IndexOf("}");
                    VersionId = message.Substring(pkgstart + 5, pkgend);
                    // The SID slice starts right after the colon, so it keeps the space that
                    // follows it.
                    pkgstart = message.IndexOf("user SID:");
                    pkgend = message.Substring(pkgstart + 9).IndexOf(",");
                    UserSID = message.Substring(pkgstart + 9, pkgend);
                    // The VE id ends at the first period after the marker: "VE id: 28." gives "
                    // 28", which converts to 28 because surrounding whitespace is allowed.
                    pkgstart = message.IndexOf("VE id:");
                    pkgend = message.Substring(pkgstart + 6).IndexOf(".");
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
