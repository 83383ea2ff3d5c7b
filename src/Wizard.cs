/*
 * Declares two small data holders: a pair of source and target names for user registry redirects,
 * and a wrapper exposing one string through a Detail property, initialized by the constructor.
 */
using Depends4Net;
using Gat.Controls;
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Principal;


namespace AppV_Manage
{
    public class UserRegistryRedirects
    {
        public String SourceName;
        public String TargetName;
    }

    public class DetailDisplayString
    {
        private string detail;
        public string Detail
        {
            get
            {
                return detail;
            }
            set
            {
                detail = value;
            }
        }
        public DetailDisplayString(string info)
        {
            Detail = info;
        }

    }
}
