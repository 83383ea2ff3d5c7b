/*
 * Wraps one event log entry (id, time and text) and, when the text contains "Adding process to
 * primary VE.", pulls out the process id, package id, version id, user SID and VE id. Each value
 * is the text after a fixed marker up to the next delimiter. Parsing runs once in the constructor.
 * A failure is caught and discarded, so the fields read before it keep their values and the rest
 * stay at default (null or 0).
 */
using System;

namespace AppV_Manage
{
    public class MSG_AddProcToVE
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
        public string vename;
        public bool venameisgroup;
        public MSG_AddProcToVE(int eventid, DateTime timestamp, string message)
        {
            EventId = eventid;
            EventTime = timestamp;
            Message = message;
            parseMessage(message);
        }
        private void parseMessage(string message)
        {
            if (message.Contains("Adding process to primary VE.")) // Adding process to primary VE.  -  PID: 7024, package: {f0bb7e89-c2be-44cf-8f1c-5dd6981ace28} - {0.0.0.0}, user SID: S-1-5-21-..., VE id: 28.
            {
                try
                {
                    // "PID: " is 5 characters, so "PID: 7024," yields 7024. If a marker is
                    // missing, IndexOf returns -1, the offsets go wrong, and the resulting
                    // exception is absorbed by the catch.
                    int pkgstart = message.IndexOf("PID: ");
                    int pkgend = message.Substring(pkgstart + 5).IndexOf(",");
                    ProcID = Convert.ToInt32(message.Substring(pkgstart + 5, pkgend));
                    pkgstart = message.IndexOf("package: {");
                    pkgend = message.Substring(pkgstart + 10).IndexOf("}");
                    PackageId = message.Substring(pkgstart + 10, pkgend);
                    // The first "} - {" comes right after the package id's closing brace, so the
                    // version is the text up to the next brace, for example 0.0.0.0.
                    pkgstart = message.IndexOf("} - {");
                    pkgend = message.Substring(pkgstart + 5).IndexOf("}");
                    VersionId = message.Substring(pkgstart + 5, pkgend);
                    // Skipping the 9 characters of "user SID:" leaves the following space, so
                    // UserSID starts with a blank.
                    pkgstart = message.IndexOf("user SID:");
                    pkgend = message.Substring(pkgstart + 9).IndexOf(",");
                    UserSID = message.Substring(pkgstart + 9, pkgend);
                    pkgstart = message.IndexOf("VE id:");
                    pkgend = message.Substring(pkgstart + 6).IndexOf(".");
                    // The slice after "VE id:" is " 28", and Convert.ToInt32 accepts the leading
                    // space.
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
