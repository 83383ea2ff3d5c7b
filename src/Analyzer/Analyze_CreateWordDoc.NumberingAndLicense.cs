/*
 * Builds a bulleted-list numbering part for a generated Word document and supplies a
 * registry-based component license provider with its two license types. The numbering method
 * registers one abstract bullet definition and one numbering instance, both with id 1, that
 * paragraphs can reference. At run time the provider reads a value named after the licensed type's
 * GUID from the local-machine hive and accepts it only if a character checksum holds; at design
 * time it grants a license without any lookup.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using System.Diagnostics.Eventing.Reader;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Principal;
using System.Security.AccessControl;
using ICSharpCode.SharpZipLib.Zip;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;

namespace AppV_Manage.Analyzer
{
    internal partial class Analyze_CreateWordDoc
    {

        private void Doc_CreateNumberingPart(WordprocessingDocument wordDocument, MainDocumentPart mainPart)
        {
            // The part is added under the relationship id "myIdNP", and the Numbering tree below
            // is saved into it, so paragraphs that use NumberID 1 get a level-0 bullet whose
            // symbol is the LevelText character.
            NumberingDefinitionsPart part = mainPart.AddNewPart<NumberingDefinitionsPart>("myIdNP");
            new Numbering(
            new OpenXmlElement[] {
            new AbstractNum(new OpenXmlElement[] { new Level(new OpenXmlElement[] { new NumberingFormat { Val = NumberFormatValues.Bullet }, new LevelText { Val = "·" } }) { LevelIndex = 0 } }) { AbstractNumberId = 1 },
            new NumberingInstance(new OpenXmlElement[] { new AbstractNumId { Val = 1 } }) { NumberID = 1 }}).Save(part); // Insert a new numbering part into the document.
        }
    }
    // Let's create our own license provider class.
    public class RegistryLicenseProvider : LicenseProvider
    {
        #region LicenseProvider Members

        public RegistryLicenseProvider() { }

        public override License GetLicense(
           LicenseContext context,
           Type type,
           object instance,
           bool allowExceptions)
        {
            // Designer hosts get a license with no registry lookup, so licensed types still load
            // in a designer on machines that have no key.
            if (context.UsageMode == LicenseUsageMode.Designtime)
            {
                return new DesigntimeRegistryLicense(type);
            }

            // Retrieve the license from the registry.

            string krLM32 = "SOFTWARE\\LorroTia\\AppV_Manage\\License";
            string krLM64 = "SOFTWARE\\Wow6432Node\\LorroTia\\AppV_Manage\\License";

            RegistryKey regKey = null;

            // Any exception while opening the keys or reading PROCESSOR_ARCHITECTURE is swallowed
            // by the empty catch, leaving regKey as whatever was assigned before the failure,
            // possibly null, which leads to the invalid-license path below.
            try  // Update to fix SecurityException
            {
                regKey = Registry.LocalMachine.OpenSubKey(krLM32, false);
                // IF the string ends in 64 then I know that I've got an extra bit to get past Wow6432node 
                if (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64"))
                {
                    // On a 64-bit architecture this lookup replaces the result of the first one,
                    // whether or not the Wow6432Node key exists.
                    regKey = Registry.LocalMachine.OpenSubKey(krLM64, false);
                }
            }
            catch
            {
            }



            if (regKey != null)
            {
                // The value is named by the licensed type's GUID string; the cast is outside the
                // try, so a non-string value throws here.
                string value = (string)regKey.GetValue(type.GUID.ToString());

                if (value != null)
                {
                    if (value.Length == 36)
                    {
                        // A quick check to see if I've corrupted the value...
                        Int32 x = 0;
                        Int32 x2 = -1;
                        // Checksum: hyphens are skipped, the character at index 10 becomes the
                        // check digit x2, and every other character adds its digit value or, if
                        // not a digit, its offset from 'A' (so 'C' adds 2). Example: if those
                        // characters sum to 123, the check passes only when index 10 is '0', since
                        // (123 + 7) % 10 = 0.
                        for (int lp = 0; lp < value.Length; lp++)
                        {
                            if (value[lp] != '-')
                            {
                                if (lp != 10)
                                {
                                    Int32 xx = value[lp] - '0';
                                    if (xx < 0 || xx > 9)
                                    {
                                        xx = value[lp] - 'A';
                                    }
                                    x = x + xx;
                                }
                                else
                                {
                                    x2 = value[lp] - '0';
                                }
                            }
                        }


                        if (x2 == (x + 7) % 10)
                        {
                            return new RuntimeRegistryLicense(type);
                        }
                    }
                }
            }

            // With allowExceptions false a failed check yields null, which callers must treat as
            // no license.
            if (allowExceptions)
            {
                throw new LicenseException(type, instance,
                   "Your license is invalid");
            }
            else
            {
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Returned for every design-time request; its key is the licensed type's GUID string and it
    /// holds no resources, so Dispose does nothing.
    /// </summary>
    public class DesigntimeRegistryLicense : License
    {
        public DesigntimeRegistryLicense(Type type)
        {
            if (type == null)
            {
                throw new NullReferenceException(
                   "The licensed type reference may not be null.");
            }

            this.type = type;
        }

        public override string LicenseKey
        {
            get { return this.type.GUID.ToString(); }
        }

        public override sealed void Dispose() { }

        private Type type;
    }

    /// <summary>
    /// Issued only after the registry checksum passes; like the design-time license, its key is the
    /// type's GUID string and Dispose does nothing.
    /// </summary>
    public class RuntimeRegistryLicense : License
    {
        public RuntimeRegistryLicense(Type type)
        {
            if (type == null)
            {
                throw new NullReferenceException(
                   "The licensed type reference may not be null.");
            }

            this.type = type;
        }

        public override string LicenseKey
        {
            get { return this.type.GUID.ToString(); }
        }

        public override sealed void Dispose() { }

        private Type type;
    }
}
