/*
 * Wraps one event log entry and, when its text contains "Removing VE from map.", pulls out the
 * package id, version id, user SID and VE id; this message carries no process id. Values are cut
 * between fixed markers and the next delimiter, once, in the constructor. Any parse exception is
 * swallowed, so the remaining fields stay null or 0.
 */
using System;

namespace AppV_Manage
{
    public class MSG_RemoveVE
    {
        public int EventId;
        public DateTime EventTime;
        public string Message;
        // components of message
        public int VeId;
        public string PackageId;
        public string VersionId;
        public string UserSID;
        //  Removing VE from map. - User VE ManagerVE id: 28, package: {f0bb7e89-c2be-44cf-8f1c-5dd6981ace28} - {0.0.0.0}, user SID: S-1-5-21-..., virtualization offline.
        public MSG_RemoveVE(int eventid, DateTime timestamp, string message)
        {
            EventId = eventid;
            EventTime = timestamp;
            Message = message;
            parseMessage(message);
        }
        private void parseMessage(string message)
        {
            if (message.Contains("Removing VE from map."))
            {
                try
                {
                    // "package: {" is 10 characters, so the id is the text between that brace and
                    // the next closing brace.
                    int pkgstart = message.IndexOf("package: {");
                    int pkgend = message.Substring(pkgstart + 10).IndexOf("}");
                    PackageId = message.Substring(pkgstart + 10, pkgend);
                    // The first "} - {" follows the package id, so the version is the text up to
                    // the next brace, for example 0.0.0.0.
                    pkgstart = message.IndexOf("} - {");
                    pkgend = message.Substring(pkgstart + 5).IndexOf("}");
                    VersionId = message.Substring(pkgstart + 5, pkgend);
                    // The SID runs to the next comma after "user SID:" and keeps the space after
                    // the colon.
                    pkgstart = message.IndexOf("user SID:");
                    pkgend = message.Substring(pkgstart + 9).IndexOf(",");
                    UserSID = message.Substring(pkgstart + 9, pkgend);
                    // The VE id ends at the first period or comma after the marker, so
                    // "VE id: 28," gives 28.
                    pkgstart = message.IndexOf("VE id:");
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
