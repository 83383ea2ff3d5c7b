/*
 * Plain data holders with public fields and no methods, in two groups: virtual-environment entries
 * and browser helper object entries. An Extension_BrowserHelperObject nests a BHO_Registration,
 * which holds a BHO_Location with separate BHO_X86 and BHO_X64 records of identical shape.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace AppV_Manage
{
    namespace AppVManifest
    {
        #region Virtual Environment

        public class Object
        {
            public string name;
            public bool notisolate = false;
        }

        public class EnvironmentVariableIncludeChange
        {
            /// <summary>
            /// Starts false, so a new entry is not an include until a caller sets it.
            /// </summary>
            public bool isInclude = false;
            public string name;
            public string value;
        }

        #endregion

        #region BrowserHelperObjects

        public class BHO_X86
        {
            public string register;
            public string name;
            public string noexplorerdword;
        }

        public class BHO_X64
        {
            public string register;
            public string name;
            public string noexplorerdword;
        }

        public class BHO_Location
        {
            public BHO_X86 x86;
            public BHO_X64 x64;
        }

        public class BHO_Registration
        {
            public string id;

            public BHO_Location location;
        }


        public class Extension_BrowserHelperObject
        {
            public string subcategory;
            /// <summary>
            /// Created with the object, so callers can add to it at once; every other reference
            /// field here starts null.
            /// </summary>
            public List<string> unknownsubcaretories = new List<string>();
            public BHO_Registration registration;
            public ComObject com;
        }

        #endregion
    };
}
