/*
 * One row of the value grid in ViewVirtualRegistry. It holds the type icon, the value name, the
 * type name, the value rendered as text, and whether the value carries a deletion marker. The
 * constructor only copies its arguments into the properties.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32.SafeHandles;
using ICSharpCode.SharpZipLib.Zip;
using System;

namespace AppV_Manage.Analyzer
{
    public class RegValuesToDisplay
    {
        public Image IconImage { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public bool IsDeleted { get; set; }

        public RegValuesToDisplay(Image iconImage, string name, string type, string value, bool isdeleted)
        {
            this.IconImage = iconImage;
            this.Name = name;
            this.Type = type;
            this.Value = value;
            this.IsDeleted = isdeleted;
        }
    }
}
