using AppV_Manage.AppVManifest;
using System;
using System.Linq;


namespace AppV_Manage.Analyzer
{
     /// <summary>
     /// Flags DCOM use in a package by checking each manifest COM object's AppIds against the
     /// native and Wow registry hives; the result is reported as issues 28 and 29.
     /// </summary>
     public class AnalyzeCOM
    {

        public bool HasDCOM = false;
        public bool HasRemoteDCOM = false;
        public bool HasLocalDCOM = false;
        public AnalyzeCOM(PkgItem p, RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueTrack)
        {
            // first pass is get a list of all the incoming DCOM/CLSIDs                           
            foreach (ComObject co in p.PkgAppxManifest.manifest.extensions.ComObjectlist)
            {
                // Only COM objects that declare an AppId count as DCOM; a null or empty AppIdList
                // is skipped.
                if (co.AppIdList != null && co.AppIdList.Count() > 0)
                {
                    HasDCOM = true;
                    foreach (ComAppId ad in co.AppIdList)
                    {
                        // One AppId can only set one flag, but a package with several AppIds can
                        // set both the remote and the local flag.
                        if (Analyze_VAppId_ForDCOMRemoteServer(ad.name, RegdFile_SeqNative, RegdFile_SeqWow))
                            HasRemoteDCOM = true;
                        else
                            HasLocalDCOM = true;
                    }
                }
            }
            // Each issue is added at most once per package, however many AppIds matched.
            if (HasRemoteDCOM)
                IssueTrack.AddIssue(28);
            if (HasLocalDCOM)
                IssueTrack.AddIssue(29);
        }
        /// <summary>
        /// Returns true when the APPID subkey for this name has a RemoteServerName value in either
        /// hive; a null hive is skipped. A name and a brace-wrapped GUID are looked up the same way,
        /// and a null name finds no key.
        /// </summary>
        private bool Analyze_VAppId_ForDCOMRemoteServer(string appid, RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow)
        {
            //AppID format is {4839DDB7-58C2-48F5-8283-E1D1807D0D7D}
            if (RegdFile_SeqNative != null)
            {
                // AppIds are looked up as children of Classes\APPID; a missing key or a key with
                // no children falls through to the Wow hive.
                RKey AppIDSubKey = RegdFile_SeqNative.OpenKey(@"Registry\Machine\Software\Classes\APPID");
                if (AppIDSubKey != null && AppIDSubKey.ChildNodes != null)
                {
                    RKey mykey = AppIDSubKey.FindSubkey(appid);
                    if (mykey != null)
                    {
                        //x86 path, look for remote server string here
                        if (mykey.FindValueName("RemoteServerName") != null)
                            return true;
                    }
                }
            }

            //50/50 chance the other was the resulting dword switch, so will check the other one here

            if (RegdFile_SeqWow != null)
            { 
                // The Wow hive is checked the same way, so a remote server entry in either hive is
                // enough.
                RKey AppIDSubKey = RegdFile_SeqWow.OpenKey(@"Registry\Machine\Software\Classes\APPID");
                if (AppIDSubKey != null && AppIDSubKey.ChildNodes != null)
                {
                    RKey mykey = AppIDSubKey.FindSubkey(appid);
                    if (mykey != null)
                    {
                        //x64 path, look for remote server string here
                        if (mykey.FindValueName("RemoteServerName") != null)
                            return true;
                    }
                }
            }
            // No RemoteServerName in either hive, or both hives null, counts as a local server.
            return false;
        }

    }
}
