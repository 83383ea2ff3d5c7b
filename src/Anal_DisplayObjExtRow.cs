/*
 * Builds display text for an objects extension. It shows the extension's
 * IsolateLegacyListOfObjects flag and, when a NoIsolate section exists, that section's flag and
 * its object names.
 */
using System.Collections.Generic;
using System.Windows.Media;
using AppV_Manage.AppVManifest;

namespace AppV_Manage
{
    public class Anal_DisplayObjExtRow
    {
		public string IsolateLegacyListOfObjects { get; set; }

        public string NotIsolate_IsolateLegacyListOfObjects { get; set; }
        public SolidColorBrush brush_badProgID = new SolidColorBrush(Colors.Red);
        public SolidColorBrush brush_goodProgId = new SolidColorBrush(Colors.White);
        public List<string> Names { get; set; }

        public Anal_DisplayObjExtRow(ObjectsExtension ext)
        {
            IsolateLegacyListOfObjects = "IsolateLegacyList: " + ext.IsolateLegacyListOfObjects.ToString();
            Names = new List<string>();
            // Without a NoIsolate section the second flag text is empty and Names stays an empty
            // list rather than null.
            if (ext.NoIsolate != null)
            {
                NotIsolate_IsolateLegacyListOfObjects = "NotIsolated IsolateLegacyList: " + ext.NoIsolate.IsolateLegacyListOfObjects.ToString();
                foreach (var name in ext.NoIsolate.names)
                {
                    Names.Add(name);
                }
            }
            else
            {
                NotIsolate_IsolateLegacyListOfObjects = "";
            }
        }

        
    }
}
