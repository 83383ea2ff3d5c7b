/*
 * Scans the package zip's entry names under ROOT/VFS/WINDOWS/ASSEMBLY without unpacking anything.
 * It counts GAC DLLs per GAC folder, plus native-image DLLs and EXEs and their .aux companions for
 * the v2 and v4 NativeImages folders. Each native image or aux entry is filed into NiAuxPair
 * records, so entries of one pair can arrive in either order. After the scan, a count mismatch
 * between native images and aux files in any of the four categories sets the missing-aux warning
 * and raises issue 38. All counts and the pair list are filled only in the constructor and are
 * read through getters afterwards.
 */
using ICSharpCode.SharpZipLib.Zip;

using System;
using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Links a native-image entry to its .aux entry; either path stays null until its partner has
    /// been seen in the zip.
    /// </summary>
    public class NiAuxPair
    {
        /// <summary>
        /// Full zip entry name in its stored case; the lookup helpers compare these
        /// case-sensitively.
        /// </summary>
        public string NiFilepath;
        public string AuxFilepath;
        public NiAuxPair(string ni, string aux)
        {
            NiFilepath = ni;
            AuxFilepath = aux;
        }
    }

    public class AnalyzeDotNetFiles
    {
        //PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v4.0.30319_32/watson.logfile/98f3c8a516532c717241466cf1f6fb2c/watson.logfile.NI.exe
        //PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v4.0.30319_32/watson.logfile/98f3c8a516532c717241466cf1f6fb2c/watson.logfile.NI.exe.aux
        //PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/GAC/WindowsBase/3.0.0.0__31bf3856ad364e35/WindowsBase.dll


        //PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/GAC_32/watson.logfile/1.0.0.0__ecde94fd032c2ed7/watson.logfile.dll
        //PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/GAC_64/watson.logfile/1.0.0.0__ecde94fd032c2ed7/watson.logfile.dll
        //PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v2.0.50727_32/BCSRpcCodeGeneratorUI/86cf6d0f8dd6eb1efcb9f1386cac15d1/BCSRpcCodeGeneratorUI.NI.dll
        //PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v2.0.50727_32/BCSRpcCodeGeneratorUI/86cf6d0f8dd6eb1efcb9f1386cac15d1/BCSRpcCodeGeneratorUI.NI.dll.aux
        //PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v2.0.50727_64/BCSRpcCodeGeneratorUI/86cf6d0f8dd6eb1efcb9f1386cac15d1/BCSRpcCodeGeneratorUI.NI.dll
        //PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v2.0.50727_64/BCSRpcCodeGeneratorUI/86cf6d0f8dd6eb1efcb9f1386cac15d1/BCSRpcCodeGeneratorUI.NI.dll.aux

        //PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v4.0.30319_64/watson.logfile/98f3c8a516532c717241466cf1f6fb2c/watson.logfile.NI.exe
        //PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v4.0.30319_64/watson.logfile/98f3c8a516532c717241466cf1f6fb2c/watson.logfile.NI.exe.aux

        /*
        // .net 4.0 modern items... very nice all-in-one location for fusion
        PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/GAC/watson.logcore/2.4.0.0__ecde94fd032c2ed7/watson.logcore.dll
        PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/GAC/watson.logfile/1.0.0.0__ecde94fd032c2ed7/watson.logfile.dll
        PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v4.0.30319_32/watson.logfile/98f3c8a516532c717241466cf1f6fb2c/watson.logfile.NI.exe // aux companion
        PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v4.0.30319_32/watson.logfile/98f3c8a516532c717241466cf1f6fb2c/watson.logfile.NI.exe.aux
        PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v4.0.30319_64/watson.logfile/98f3c8a516532c717241466cf1f6fb2c/watson.logfile.NI.exe // aux companion
        PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v4.0.30319_64/watson.logfile/98f3c8a516532c717241466cf1f6fb2c/watson.logfile.NI.exe.aux
        // .net 2.x items... safe to say that .NET 2 is dead for it being included in the GAC in  this manner
        PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/GAC_32/watson.logfile/1.0.0.0__ecde94fd032c2ed7/watson.logfile.dll // is what appears
        PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/GAC_64/watson.logfile/1.0.0.0__ecde94fd032c2ed7/watson.logfile.dll // is what appears
        PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v2.0.50727_32/BCSRpcCodeGeneratorUI/86cf6d0f8dd6eb1efcb9f1386cac15d1/BCSRpcCodeGeneratorUI.NI.dll  // aux companion
        PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v2.0.50727_32/BCSRpcCodeGeneratorUI/86cf6d0f8dd6eb1efcb9f1386cac15d1/BCSRpcCodeGeneratorUI.NI.dll.aux
        PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v2.0.50727_64/BCSRpcCodeGeneratorUI/86cf6d0f8dd6eb1efcb9f1386cac15d1/BCSRpcCodeGeneratorUI.NI.dll  // aux companion
        PKGROOT_ROOT/VFS/WINDOWS/ASSEMBLY/NativeImages_v2.0.50727_64/BCSRpcCodeGeneratorUI/86cf6d0f8dd6eb1efcb9f1386cac15d1/BCSRpcCodeGeneratorUI.NI.dll.aux

        */
        private int _Num_GAC_dll = 0;
        /// <summary>
        /// The GAC counters count only entries ending in .DLL under the matching GAC folder; they
        /// have no part in the missing-aux warning.
        /// </summary>
        private int _Num_GAC_32_dll = 0;
        private int _Num_GAC_64_dll = 0;
        private int _Num_GAC_MSIL_dll = 0;
        /// <summary>
        /// The NI counters form four pairs (v2 dll, v2 exe, v4 dll, v4 exe), each compared with its
        /// aux counter at the end of the constructor.
        /// </summary>
        private int _Num_NI_V2_dll = 0;
        private int _Num_NI_V2_dll_aux = 0;
        private int _Num_NI_V2_exe = 0;
        private int _Num_NI_V2_exe_aux = 0;
        private int _Num_NI_V4_dll = 0;
        private int _Num_NI_V4_dll_aux = 0;
        private int _Num_NI_V4_exe = 0;
        private int _Num_NI_V4_exe_aux = 0;

        /// <summary>
        /// Set only at the end of the constructor, when any of the four NI and aux count pairs
        /// differ.
        /// </summary>
        private bool _Warning_MisingAux = false;

        public int Num_GAC_dll
        {
            get { return _Num_GAC_dll; }
        }
        public int Num_GAC_32_dll
        {
            get { return _Num_GAC_32_dll; }
        }
        public int Num_GAC_64_dll
        {
            get { return _Num_GAC_64_dll; }
        }
        public int Num_GAC_MSIL_dll
        {
            get { return _Num_GAC_MSIL_dll; }
        }
        public int Num_NI_V2_dll
        {
            get { return _Num_NI_V2_dll; }
        }
        public int Num_NI_V2_dll_aux
        {
            get { return _Num_NI_V2_dll_aux; }
        }
        public int Num_NI_V2_exe
        {
            get { return _Num_NI_V2_exe; }
        }
        public int Num_NI_V2_exe_aux
        {
            get { return _Num_NI_V2_exe_aux; }
        }

        public int Num_NI_V4_dll
        {
            get { return _Num_NI_V4_dll; }
        }
        public int Num_NI_V4_dll_aux
        {
            get { return _Num_NI_V4_dll_aux; }
        }
        public int Num_NI_V4_exe
        {
            get { return _Num_NI_V4_exe; }
        }
        public int Num_NI_V4_exe_aux
        {
            get { return _Num_NI_V4_exe_aux; }
        }

        /// <summary>
        /// Holds one record per NI or aux entry that found no partner already in the list; entries
        /// that did find one fill in its empty slot instead.
        /// </summary>
        private List<NiAuxPair> _NIAux_FileList = new List<NiAuxPair>();
        public List<NiAuxPair> NIAux_FileList
        {
            get { return _NIAux_FileList; }
        }

        /// <summary>
        /// Based on counts alone, so it can stay false even if the list holds unpaired records, as
        /// long as each category's totals match.
        /// </summary>
        public bool Warning_MissingAux
        {
            get { return _Warning_MisingAux; }
        }

        /// <summary>
        /// Finds the record whose aux path is this NI path plus ".aux", i.e. the aux entry came
        /// first; returns null if none exists.
        /// </summary>
        private NiAuxPair FindNiHomeInList(string ni)
        {
            // The suffix is lower case and Equals is case-sensitive, so an aux stored as ".AUX"
            // would not match here.
            string comp = ni + ".aux";
            foreach (NiAuxPair nap in _NIAux_FileList)
            {
                if (nap.AuxFilepath != null)
                {
                    if (comp.Equals(nap.AuxFilepath))
                        return nap;
                }
            }
            return null;
        }
        /// <summary>
        /// Finds the record whose NI path equals this aux path without its last four characters,
        /// i.e. the NI entry came first; returns null if none exists.
        /// </summary>
        private NiAuxPair FindAuxHomeInList(string aux)
        {
            // Example: "ROOT/.../x.NI.dll.aux" becomes "ROOT/.../x.NI.dll".
            string comp = aux.Substring(0, aux.Length - 4);
            foreach (NiAuxPair nap in _NIAux_FileList)
            {
                if (nap.NiFilepath != null)
                {
                    if (comp.Equals(nap.NiFilepath))
                        return nap;
                }
            }
            return null;
        }

        /// <summary>
        /// Any failure opening or reading the zip is swallowed, leaving whatever was counted up to
        /// that point; the count comparison below still runs on those partial totals.
        /// </summary>
        public AnalyzeDotNetFiles(string FilePathName, Analyze_IssueTracking IssueTrack)
        {
            try
            {
                // Reads only the zip's central directory through its entries, so no file data is
                // inflated.
                using (ZipFile zf = new ZipFile(FilePathName))
                {

                    foreach (ZipEntry zite in zf)
                    {
                        // Directory entries are skipped, and only .EXE, .DLL and .AUX names go
                        // further.
                        if (zite.IsFile)
                        {
                            // PKGROOT/ROOT/VFS/WINDOWS/ASSEMBLY/GAC -- .dll location                     
                            if ((zite.Name.ToUpper().EndsWith(".EXE") || zite.Name.ToUpper().EndsWith(".DLL") || zite.Name.ToUpper().EndsWith(".AUX"))
                                )
                            {
                                // search for ROOT\VFS\WINDOWS\ASSEMBLY  Install time global assembly cache
                                if (zite.Name.ToUpper().StartsWith("ROOT/VFS/WINDOWS/ASSEMBLY"))
                                {
                                    // Drops the 25-character "ROOT/VFS/WINDOWS/ASSEMBLY" prefix,
                                    // so temp starts at the next slash, e.g.
                                    // "/GAC_32/Foo/1.0__k/Foo.dll".
                                    string temp = zite.Name.Substring(25).ToUpper();

                                    // The trailing slash keeps "/GAC/" from matching "/GAC_32",
                                    // "/GAC_64" and "/GAC_MSIL", which are tested after it.
                                    if (temp.StartsWith("/GAC/"))
                                    {
                                        if (temp.EndsWith(".DLL"))
                                            _Num_GAC_dll++;
                                        continue;
                                    }
                                    else if (temp.StartsWith("/GAC_32"))
                                    {
                                        if (temp.EndsWith(".DLL"))
                                            _Num_GAC_32_dll++;
                                        continue;
                                    }
                                    else if (temp.StartsWith("/GAC_64"))
                                    {
                                        if (temp.EndsWith(".DLL"))
                                            _Num_GAC_64_dll++;
                                        continue;
                                    }
                                    else if (temp.StartsWith("/GAC_MSIL"))
                                    {
                                        if (temp.EndsWith(".DLL"))
                                            _Num_GAC_MSIL_dll++;
                                        continue;
                                    }
                                    else if (temp.StartsWith("/NATIVEIMAGES_V2"))
                                    {
                                        // Names are tested from the shortest suffix down, but
                                        // ".NI.DLL" cannot match an aux name, since ".NI.DLL.AUX"
                                        // ends in ".AUX".
                                        if (temp.EndsWith(".NI.DLL"))
                                        {
                                            _Num_NI_V2_dll++;
                                            // An aux entry seen earlier gets its NI path filled;
                                            // otherwise a new half-empty record waits for the aux.
                                            NiAuxPair nap = FindNiHomeInList(zite.Name);
                                            if (nap != null)
                                                nap.NiFilepath = zite.Name;
                                            else
                                                _NIAux_FileList.Add(new NiAuxPair(zite.Name, null));
                                            continue;
                                        }
                                        else if (temp.EndsWith(".NI.DLL.AUX"))
                                        {
                                            _Num_NI_V2_dll_aux++;
                                            // Mirrors the NI case: fills the NI-first record if
                                            // one exists, or adds an aux-only record.
                                            NiAuxPair nap = FindAuxHomeInList(zite.Name);
                                            if (nap != null)
                                                nap.AuxFilepath = zite.Name;
                                            else
                                                _NIAux_FileList.Add(new NiAuxPair(null, zite.Name));
                                            continue;
                                        }
                                        else if (temp.EndsWith(".NI.EXE"))
                                        {
                                            _Num_NI_V2_exe++;
                                            NiAuxPair nap = FindNiHomeInList(zite.Name);
                                            if (nap != null)
                                                nap.NiFilepath = zite.Name;
                                            else
                                                _NIAux_FileList.Add(new NiAuxPair(zite.Name, null));
                                            continue;
                                        }
                                        else if (temp.EndsWith(".NI.EXE.AUX"))
                                        {
                                            _Num_NI_V2_exe_aux++;
                                            NiAuxPair nap = FindAuxHomeInList(zite.Name);
                                            if (nap != null)
                                                nap.AuxFilepath = zite.Name;
                                            else
                                                _NIAux_FileList.Add(new NiAuxPair(null, zite.Name));
                                            continue;
                                        }
                                    }
                                    else if (temp.StartsWith("/NATIVEIMAGES_V4"))
                                    {
                                        // The v4 branch repeats the v2 logic with the v4 counters;
                                        // a NativeImages folder matching neither prefix is not
                                        // counted.
                                        if (temp.EndsWith(".NI.DLL"))
                                        {
                                            _Num_NI_V4_dll++;
                                            NiAuxPair nap = FindNiHomeInList(zite.Name);
                                            if (nap != null)
                                                nap.NiFilepath = zite.Name;
                                            else
                                                _NIAux_FileList.Add(new NiAuxPair(zite.Name, null));
                                            continue;
                                        }
                                        else if (temp.EndsWith(".NI.DLL.AUX"))
                                        {
                                            _Num_NI_V4_dll_aux++;
                                            NiAuxPair nap = FindAuxHomeInList(zite.Name);
                                            if (nap != null)
                                                nap.AuxFilepath = zite.Name;
                                            else
                                                _NIAux_FileList.Add(new NiAuxPair(null, zite.Name));
                                            continue;
                                        }
                                        else if (temp.EndsWith(".NI.EXE"))
                                        {
                                            _Num_NI_V4_exe++;
                                            NiAuxPair nap = FindNiHomeInList(zite.Name);
                                            if (nap != null)
                                                nap.NiFilepath = zite.Name;
                                            else
                                                _NIAux_FileList.Add(new NiAuxPair(zite.Name, null));
                                            continue;
                                        }
                                        else if (temp.EndsWith(".NI.EXE.AUX"))
                                        {
                                            _Num_NI_V4_exe_aux++;
                                            NiAuxPair nap = FindAuxHomeInList(zite.Name);
                                            if (nap != null)
                                                nap.AuxFilepath = zite.Name;
                                            else
                                                _NIAux_FileList.Add(new NiAuxPair(null, zite.Name));
                                            continue;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch { }
            // Compares totals per category, e.g. 3 v4 NI DLLs with 2 v4 NI DLL aux files sets the
            // warning.
            if(_Num_NI_V2_dll != _Num_NI_V2_dll_aux
                || _Num_NI_V2_exe != _Num_NI_V2_exe_aux
                || _Num_NI_V4_dll != _Num_NI_V4_dll_aux
                || _Num_NI_V4_exe != _Num_NI_V4_exe_aux)
            {
                // The flag and the issue are raised together, once per scan, however many
                // categories differ.
                _Warning_MisingAux = true;
                IssueTrack.AddIssue(38);
            }

        }
    }
}
