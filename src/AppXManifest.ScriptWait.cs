/*
 * Builds a ScriptWait by reading every remaining node of the given reader and copying the Timeout
 * and RollbackOnError attributes of WAIT elements into it as raw strings. Element names pass
 * through ElementStripAndUpper before the comparison with "WAIT". Any other element goes to
 * Unknown4Debug and is logged at level 11. Node types other than element, attribute, whitespace
 * and end element go to Unknown4DebugType.
 */
using AppV_Manage.AppVManifest;
using System;
using System.Xml;
using System.Xml.XPath;
using static AppV_Manage.MainWindow;

namespace AppV_Manage
{
    public partial class AppXManifest
    {
        public ScriptWait ParseScriptWait(XmlReader xS)
        {
            ScriptWait sw = new ScriptWait();
            // The loop runs until Read returns false, so it uses up the whole reader it is given;
            // when several WAIT elements appear, the attributes of the last one win.
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        if (ElementStripAndUpper(xS.Name) == "WAIT")
                        {
                            try
                            {
                                // XmlReader.GetAttribute returns null for a missing attribute, so
                                // an absent Timeout stores null. The separate try blocks mean a
                                // failure on one attribute still lets the other be read.
                                string getAttTimeout = xS.GetAttribute("Timeout");
                                sw.timeout = getAttTimeout;
                            }
                            catch (Exception ex)
                            {
                                ManifestDebugToLog(10, "AppXManifest:Script Wait Timeout ERR=" + ex.Message);
                            }
                            try
                            {
                                string getAttRollback = xS.GetAttribute("RollbackOnError");
                                sw.rollback = getAttRollback;
                            }
                            catch (Exception ex)
                            {
                                ManifestDebugToLog(10, "AppXManifest:Script Wait Rollback ERR=" + ex.Message);
                            }
                        }
                        else
                        {
                            Unknown4Debug(xS.Name);
                            ManifestDebugToLog(11, "AppXManifest:ScriptWait Unknown element=" + xS.Name);
                        }
                        break;
                    case XmlNodeType.Attribute: break;
                    case XmlNodeType.Whitespace: break;
                    case XmlNodeType.EndElement: break;
                    default: Unknown4DebugType(xS.NodeType.ToString()); break;
                }
            }
            return sw;
        }
    }
}
