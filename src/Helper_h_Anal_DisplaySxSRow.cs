/*
 * Turns a side-by-side assembly extension into labelled display strings plus one row per payload
 * file. Each text field starts as its bare label and gets the value appended only when the value
 * is non-null. A version of "1.0" gives "Version: 1.0", and a missing one gives "Version: ".
 */
using System.Collections.Generic;
using AppV_Manage;
using AppV_Manage.AppVManifest;

namespace AppV_Manage
{
    /// <summary>
    /// Keeps only the file name of one payload file.
    /// </summary>
    public class Anal_DisplaySxSPayloadRow
    {
		public string File { get; set; }
        
        public Anal_DisplaySxSPayloadRow(SxS_PayloadFile pal)
        {
            File = pal.File;
        }
    }

    public class Anal_DisplaySxSRow
    {
		public string Name { get; set; }
        public string Type { get; set; }
        public string Language { get; set; }
        public string ProcessorArchitecture { get; set; }
        public string Version { get; set; }
        public string PublicKeyToken { get; set; }
        public string ManifestFile { get; set; }

        public List<Anal_DisplaySxSPayloadRow> payloadfiles { get; set; }


        public Anal_DisplaySxSRow(Extension_SxSAssembly sxs)
        {
            Name = "Name: ";
            Type = "Type: ";
            Language = "Language: ";
            ProcessorArchitecture = "ProcessorArchitecture: ";
            Version = "Version: ";
            PublicKeyToken = "PublicKeyToken: ";
            ManifestFile = "ManifestFile: ";

            if (sxs.Name != null)                Name += sxs.Name;            
            if (sxs.Type != null)             Type += sxs.Type;
            if (sxs.Language != null)             Language += sxs.Language;
            if (sxs.ProcessorArchitecture != null)             ProcessorArchitecture += sxs.ProcessorArchitecture;
            if (sxs.Version != null)             Version += sxs.Version;
            if (sxs.PublicKeyToken != null)             PublicKeyToken += sxs.PublicKeyToken;
            if (sxs.ManifestFile != null)             ManifestFile += sxs.ManifestFile;
            // payloadfiles is created only when the source has a list; otherwise it stays null
            // rather than empty.
            if (sxs.payloadfiles != null)
            {
                payloadfiles = new List<Anal_DisplaySxSPayloadRow>();
                foreach (var item in sxs.payloadfiles)
                {
                    payloadfiles.Add(new Anal_DisplaySxSPayloadRow(item));
                }
            }
        }    
    }
}
