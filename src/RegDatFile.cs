/*
 * Loads a registry hive stored as a zip entry into memory, checks its four-byte header signature
 * and parses it into a tree of RKey nodes under RootKey. After parsing, the constructor copies the
 * merge, override, deletion and value totals that RKey computes into public counters. OpenKey then
 * finds a key in that tree by a backslash-separated path.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.Linq;

namespace AppV_Manage
{
    public class RegDatFile
    {
        private ZipFile ZFile = null;
        private ZipEntry ZEntry = null;
        public long SizeOfRegHive = 0;
        public RKey RootKey = null;
        public int Count_OfMergeKeys = 0;
        public int Count_OfOverrideKeys = 0;
        public int Count_OfDeletionKeys = 0;
        public int Count_OfValues = 0;
        public int Count_OfDeletionValues = 0;

        public RegDatFile(ZipFile zf, ZipEntry theEntry)
        {

            byte[] onebyte = new byte[4];
            byte[] eightbytes = new byte[8];

            ZFile = zf;
            ZEntry = theEntry;


            // The entry is copied one byte at a time, exactly ZEntry.Size bytes, into a
            // MemoryStream so the parser can seek freely; the size is cast to int for the initial
            // capacity.
            using (System.IO.Stream instrm = ZFile.GetInputStream(ZEntry))
            {
                SizeOfRegHive = ZEntry.Size;
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream((int)SizeOfRegHive))
                {
                    // read all the bytes of the hive into memory.
                    for (long count = 0; count < SizeOfRegHive; count++)
                    {
                        instrm.Read(onebyte, 0, 1);
                        ms.WriteByte(onebyte[0]);
                    }
                    // move to the start
                    ms.Seek(0, System.IO.SeekOrigin.Begin);

                    byte[] magicSig = new byte[4];
                    ms.Read(magicSig, 0, 4);
                    // A header that does not match the expected four bytes throws
                    // NotSupportedException, and no tree is built.
                    if (magicSig[0] != 0x72 || magicSig[1] != 0x65 || magicSig[2] != 0x67 || magicSig[3] != 0x66)
                        throw new NotSupportedException("Bad Registry File Header");

                    // Eight header bytes are skipped, and the next eight are read into modtime as
                    // a 64-bit integer.
                    ms.Position += 8;

                    ms.Read(eightbytes, 0, 8);
                    long modtime = 0;
                    try
                    {
                        modtime = System.BitConverter.ToInt64(eightbytes, 0);
                    } catch { }
					// Moves the stream to offset 4132 (4096 + 36) before the root key is read;
					// RKey parses from the current position.
					ms.Position = 4096 + 36;

                    RootKey = new RKey(ms, null);
                }
           }
            // Counting runs after both streams are disposed, on the tree that is already built.
            count_keysandvalues();
        }

        public RKey OpenKey(string keyname)
        {
            RKey theKey = null;
            if (keyname != null && RootKey != null)
            {
                // The path is upper-cased before splitting, so "Software\Foo" becomes SOFTWARE and
                // FOO. The search starts at the root's first child with index 1, and the result is
                // null when keyname or RootKey is null.
                string[] theSubKeys = keyname.ToUpper().Split('\\');
                theKey = RootKey.ChildNodes[0].FindSubkey(theSubKeys, theSubKeys.Count(), 1);
            }           
            return theKey;
        }

        private void count_keysandvalues()
        {
            if (RootKey != null)
            {
                RootKey.count_keysandvalues();              
                Count_OfMergeKeys = RootKey.Count_OfMergeKeys;
                Count_OfOverrideKeys = RootKey.Count_OfOverrideKeys;
                Count_OfDeletionKeys = RootKey.Count_OfDeletionKeys;
                Count_OfValues = RootKey.Count_OfValues;
                Count_OfDeletionValues = RootKey.Count_OfDeletionValues;
            }
		}
    }
}
