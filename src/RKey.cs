/*
 * Parses a key record and, recursively, every key below it from one in-memory hive stream. The
 * result is a tree in which each RKey holds its subkeys, its values as RValue objects and a link
 * to its parent. Offsets stored in records count from position 0x1000 of the stream, and each read
 * seeks to that point plus four bytes. One shared MemoryStream is therefore repositioned
 * throughout, and callers must not rely on its position after a constructor returns. The finished
 * tree is searched by name, walked upward to build backslash paths, tallied by count_keysandvalues
 * and walked pre-order by the Enumerate methods, which pass one growing string through the
 * recursion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AppV_Manage
{
    /// <summary>
    /// Fields from Rheader to Name are filled in record order by the constructor; the tree links,
    /// flags and counters below them are derived after parsing.
    /// </summary>
    public class RKey
    {
        /// <summary>
        /// Bytes 0 and 1 must match the signature checked in the constructor, and byte 2 decides
        /// isRootKey.
        /// </summary>
        public byte[] Rheader = new byte[4];

        public bool isRootKey;
        public long Timestamp;
        public int unk1;
        public int ParentOffset;
        public int SubKeysCount;
        public int SubkeysVolitileCount;
        /// <summary>
        /// Offset of the subkey list, counted from 0x1000, or -1 when the key has no list; in that
        /// case ChildNodes stays null.
        /// </summary>
        public int LfRecordOffset;
        public int LfRecorVolitileCount;
        public int LfValuesCount;
        /// <summary>
        /// LfValueListOffset of -1 means no values are read, but ChildValues is still an empty
        /// list; LfValuesCount is the number of 4-byte offsets read from that list.
        /// </summary>
        public int LfValueListOffset;
        public int SecurityKeyOffset;
        public int ClassnameOffset;
        /// <summary>
        /// NameLength is the byte count of the UTF-8 name that follows the fixed part, at start +
        /// 0x48; the class name's bytes are never read, only their length.
        /// </summary>
        public Int16 NameLength;
        public Int16 ClassNameLength;
        public int unk2;
        public string Name;


        /// <summary>
        /// Null when LfRecordOffset is -1. Otherwise it holds children in list order, with the
        /// lists behind an index list flattened into this one.
        /// </summary>
        public List<RKey> ChildNodes;
        public List<RValue> ChildValues;

        /// <summary>
        /// Null for the key parsed first; GetFullName walks this chain upward.
        /// </summary>
        public RKey ParentNodeKey;

        /// <summary>
        /// Set only from this key's unnamed values; if both bits are present, only the deletion
        /// marker is set.
        /// </summary>
        public bool KeyHas_DeletionMarker;
        public bool KeyHas_OverrideLocal;
        /// <summary>
        /// These stay zero until count_keysandvalues runs, after which they hold totals for the
        /// whole subtree, this key included.
        /// </summary>
        public int Count_OfMergeKeys;
        public int Count_OfOverrideKeys;
        public int Count_OfDeletionKeys;
        public int Count_OfValues;
        public int Count_OfDeletionValues;

        
        /// <summary>
        /// Precondition: s is positioned at the record's two signature bytes. The parent is stored
        /// before any child is built so that children can link back, and each child is parsed by a
        /// nested call, so recursion depth equals tree depth.
        /// </summary>
        public RKey(MemoryStream s, RKey parent)
        {
            byte[] md = new byte[4];
            byte[] mlong = new byte[8];

            ParentNodeKey = parent;

            s.Read(Rheader, 0, 4);
            // Only the first two bytes are checked; a mismatch throws before any other field is
            // filled, and the exception leaves every enclosing constructor too.
            if ((Rheader[0] != 0x6E) || (Rheader[1] != 0x6B))
            {
                throw new NotSupportedException("Bad Root Node Header");
            }

            // start is the byte just after the four-byte header, and all fixed offsets below count
            // from it.
            Int64 start = s.Position;

            isRootKey = Rheader[2] == 0x2C;

            // An 8-byte timestamp and ten 4-byte ints follow in sequence, ending 0x30 bytes past
            // start.
            s.Read(mlong, 0, 8);
            Timestamp = BitConverter.ToInt64(mlong, 0);

            s.Read(md, 0, 4);
            unk1 = BitConverter.ToInt32(md, 0);
            s.Read(md, 0, 4);
            ParentOffset = BitConverter.ToInt32(md, 0);
            s.Read(md, 0, 4);
            SubKeysCount = BitConverter.ToInt32(md, 0);
            s.Read(md, 0, 4);
            SubkeysVolitileCount = BitConverter.ToInt32(md, 0);
            s.Read(md, 0, 4);
            LfRecordOffset = BitConverter.ToInt32(md, 0);
            s.Read(md, 0, 4);
            LfRecorVolitileCount = BitConverter.ToInt32(md, 0);
            s.Read(md, 0, 4);
            LfValuesCount = BitConverter.ToInt32(md, 0);
            s.Read(md, 0, 4);
            LfValueListOffset = BitConverter.ToInt32(md, 0);
            s.Read(md, 0, 4);
            SecurityKeyOffset = BitConverter.ToInt32(md, 0);
            s.Read(md, 0, 4);
            ClassnameOffset = BitConverter.ToInt32(md, 0);

            // The seek skips the bytes between start + 0x30 and start + 0x40, which are not read.
            s.Position = start + 0x40;
            s.Read(md, 0, 4);
            unk2 = BitConverter.ToInt32(md, 0);

            s.Position = start + 0x44;
            s.Read(md, 0, 2);
            NameLength = BitConverter.ToInt16(md, 0);
            s.Read(md, 0, 2);
            ClassNameLength = BitConverter.ToInt16(md, 0);

            // A zero or negative length gives an empty Name.
            if (NameLength > 0)
            {
                byte[] mbytes = new byte[NameLength];
                s.Read(mbytes, 0, NameLength);
                Name = Encoding.UTF8.GetString(mbytes);
            }
            else
            {
                Name = "";
            }

            if (LfRecordOffset != -1)
            {
                // A list record holds two signature bytes, an Int16 entry count and then the
                // entries.
                s.Position = 0x1000 + LfRecordOffset + 4;

                s.Read(md, 0, 2);
                // This format uses 8-byte entries: a 4-byte offset plus four bytes read into
                // hashbytes but not used.
                if ((md[0] == 0x6C) && ((md[1] == 0x66) || (md[1] == 0x68)))
                {
                    s.Read(md, 0, 2);
                    Int16 numsubkeys = BitConverter.ToInt16(md, 0);

                    // A count that differs from the key's own SubKeysCount throws, which aborts
                    // the whole parse.
                    if (numsubkeys != SubKeysCount)
                    {
                        throw new NotSupportedException("SubKey counts do not match");
                    }

                    // listbase is kept because each child constructor moves the stream, so every
                    // entry's position is recomputed from it; entry 2 is at listbase + 16.
                    long listbase = s.Position;


                    ChildNodes = new List<RKey>();
                    for (int i = 0; i < numsubkeys; i++)
                    {
                        s.Position = listbase + (i * 8);
                        s.Read(md, 0, 4);
                        int doff = BitConverter.ToInt32(md, 0);
                        byte[] hashbytes = new byte[4];
                        s.Read(hashbytes, 0, 4);

                        s.Position = 0x1000 + doff + 4;
                        ChildNodes.Add(new RKey(s, this));
                    }
                    // Leaves the stream just past the list, for example listbase + 24 for three
                    // entries.
                    s.Position = listbase + (numsubkeys * 8);
                }
                else if ((md[0] == 0x6C) && (md[1] == 0x69))
                {
                    // This format uses 4-byte entries holding only offsets, with the same count
                    // check.
                    s.Read(md, 0, 2);
                    Int16 numsubkeys = BitConverter.ToInt16(md, 0);

                    if (numsubkeys != SubKeysCount)
                    {
                        throw new NotSupportedException("SubKey counts do not match");
                    }

                    long listbase = s.Position;

                    ChildNodes = new List<RKey>();
                    for (int i = 0; i < numsubkeys; i++)
                    {
                        s.Position = listbase + (i * 4);
                        s.Read(md, 0, 4);
                        int doff = BitConverter.ToInt32(md, 0);

                        s.Position = 0x1000 + doff + 4;
                        ChildNodes.Add(new RKey(s, this));
                    }
                    s.Position = listbase + (numsubkeys * 4);
                }
                else if ((md[0] == 0x72) && (md[1] == 0x69))
                {
                    // Each entry of this index list points to another list whose keys are appended
                    // to the same ChildNodes; here the count is not compared with SubKeysCount.
                    s.Read(md, 0, 2);
                    Int16 numsubkeys = BitConverter.ToInt16(md, 0);

                    long listbase = s.Position;

                    ChildNodes = new List<RKey>();
                    for (int i = 0; i < numsubkeys; i++)
                    {
                        s.Position = listbase + (i * 4);
                        s.Read(md, 0, 4);
                        int doff = BitConverter.ToInt32(md, 0);

                        s.Position = 0x1000 + doff + 4;

                        s.Read(md, 0, 2);
                        // Each sublist must carry one of the two leaf signatures handled above;
                        // anything else throws.
                        if ((md[0] == 0x6C) && ((md[1] == 0x66) || (md[1] == 0x68)))
                        {
                            s.Read(md, 0, 2);
                            Int16 nsubkeys = BitConverter.ToInt16(md, 0);
                            long index_listbase = s.Position;

                            for (int j = 0; j < nsubkeys; j++)
                            {
                                // index_listbase plays the same role for a sublist that listbase
                                // plays for the outer list, because nested constructors move the
                                // stream.
                                s.Position = index_listbase + (j * 8);
                                s.Read(md, 0, 4);
                                int coff = BitConverter.ToInt32(md, 0);
                                byte[] hashbytes = new byte[4];
                                s.Read(hashbytes, 0, 4);

                                s.Position = 0x1000 + coff + 4;
                                ChildNodes.Add(new RKey(s, this));
                            }
                        }
                        else if ((md[0] == 0x6C) && (md[1] == 0x69))
                        {
                            s.Read(md, 0, 2);
                            Int16 nsubkeys = BitConverter.ToInt16(md, 0);
                            long index_listbase = s.Position;

                            for (int j = 0; j < nsubkeys; j++)
                            {
                                s.Position = index_listbase + (j * 4);
                                s.Read(md, 0, 4);
                                int coff = BitConverter.ToInt32(md, 0);

                                s.Position = 0x1000 + coff + 4;

                                ChildNodes.Add(new RKey(s, this));
                            }

                        }
                        else
                        {
                            throw new NotSupportedException("Bad Node Header under RI type.");
                        }
                    }
                    // Leaves the stream just past the index list's 4-byte entries.
                    s.Position = listbase + (numsubkeys * 4);
                }
                else
                {
                    // Any other list signature stops the parse with an exception.
                    throw new NotSupportedException("something crappy happened");
                }
            }

            // Allocated before the offset check, so ChildValues is never null after construction.
            ChildValues = new List<RValue>();
            if (LfValueListOffset != -1)
            {
                s.Position = 0x1000 + LfValueListOffset + 4;
                for (int i = 0; i < LfValuesCount; i++)
                {
                    // The position is recomputed for each entry because the RValue constructor
                    // moves the stream. For example, i = 3 reads the offset at 0x1000 +
                    // LfValueListOffset + 16.
                    s.Position = 0x1000 + LfValueListOffset + 4 + (i * 4);

                    s.Read(md, 0, 4);
                    int voff = BitConverter.ToInt32(md, 0);
                    s.Position = 0x1000 + voff + 4;
                    RValue v = new RValue(s);
                    ChildValues.Add(v);
                    // Only a value with an empty name marks the key. Bit 0x00010000 is tested
                    // before 0x00040000, so it wins when both are set; these bits differ from the
                    // 0x00020000 bit RValue uses for its own ValueHas_Deletion.
                    if (v.Name.Length == 0)
                    {
                        if ((v.ValueType & 0x00010000) != 0)
                        {
                            KeyHas_DeletionMarker = true;
                        }
                        else if ((v.ValueType & 0x00040000) != 0)
                        {
                            KeyHas_OverrideLocal = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches case-insensitively by upper-casing both names and returns the first match in
        /// ChildNodes order. It returns null for a null name, a key without subkeys, or no match.
        /// </summary>
        public RKey FindSubkey(string name)
        {
            RKey v = null;

            if (name != null)
            {
                if (ChildNodes != null)
                {
                    string uname = name.ToUpper();

                    foreach (RKey k in ChildNodes)
                    {
                        if (uname.Equals(k.Name.ToUpper())) return k;
                    }
                }
            }

            return v;
        }

        /// <summary>
        /// Resolves parts[currentPart] here, then recurses into the match until index totalParts -
        /// 1. For example, with {"MACHINE","Software"}, totalParts 2 and currentPart 0, the call
        /// finds MACHINE and then returns its Software child. A miss at any level returns null, and
        /// totalParts must not exceed parts.Length.
        /// </summary>
        public RKey FindSubkey(string[] parts, int totalParts, int currentPart)
        {
            RKey v = null;

            v = FindSubkey(parts[currentPart]);

            if ((v != null) && (currentPart < (totalParts - 1)))
            {
                return v.FindSubkey(parts, totalParts, currentPart + 1);
            }

            return v;
        }

        public RValue FindValueName(string name)
        {
            RValue v = null;

            if (name != null)
            {
                // An empty name or "@" selects the unnamed value, found by NameLength 0; other
                // names are compared case-insensitively, and a null name returns null.
                if ((name.Length == 0) || name.Equals("@"))
                {
                    if (ChildValues != null)
                    {
                        foreach (RValue rv in ChildValues)
                        {
                            if (rv.NameLength == 0) return rv;
                        }
                    }

                    return null;
                }

                string uname = name.ToUpper();

                foreach (RValue rv in ChildValues)
                {
                    if (uname.Equals(rv.Name.ToUpper())) return rv;
                }
            }

            return v;
        }

        /// <summary>
        /// Builds the path by prepending ancestor names, stopping below a parent whose name is
        /// exactly "REGISTRY". For example, Run under Software under MACHINE under REGISTRY gives
        /// "Software\Run" and then "MACHINE\Software\Run". A null or empty inName yields the key's
        /// path alone.
        /// </summary>
        public string GetFullName(string inName)
        {
            string fullName = Name;

            if (inName != null && inName.Length > 0)
            {
                fullName = fullName + "\\" + inName;
            }

            if (ParentNodeKey != null)
            {
                // The comparison is case-sensitive, and the REGISTRY parent and every key above it
                // are left out of the path.
                if (!ParentNodeKey.Name.Equals("REGISTRY"))
                {
                    fullName = ParentNodeKey.GetFullName(fullName);
                }
            }

            return fullName;
        }

        /// <summary>
        /// Counts this key once, in exactly one key category using the same precedence as the
        /// flags, and splits its values by ValueHas_Deletion. It then adds each child's totals
        /// after computing them. Counters are only added to, never reset, so a second call on the
        /// same tree adds everything again. For example, a plain key with one deleted child gives
        /// Merge 1 and Deletion 1.
        /// </summary>
        public void count_keysandvalues()
        {
            if (KeyHas_DeletionMarker)
            {
                Count_OfDeletionKeys++;
            }
            else if (KeyHas_OverrideLocal)
            {
                Count_OfOverrideKeys++;
            }
            else
            {
                Count_OfMergeKeys++;
            }

            if (ChildValues != null)
            {
                foreach (RValue v in ChildValues)
                {
                    if (v.ValueHas_Deletion) Count_OfDeletionValues++;
                    else Count_OfValues++;
                }
            }

            if (ChildNodes != null)
            {
                foreach (RKey k in ChildNodes)
                {
                    k.count_keysandvalues();
                    Count_OfMergeKeys += k.Count_OfMergeKeys;
                    Count_OfOverrideKeys += k.Count_OfOverrideKeys;
                    Count_OfDeletionKeys += k.Count_OfDeletionKeys;
                    Count_OfValues += k.Count_OfValues;
                    Count_OfDeletionValues += k.Count_OfDeletionValues;
                }
            }
        }

        /// <summary>
        /// Pre-order walk that appends "&lt;NativeOrWow&gt; DELETED KEY: &lt;path&gt;" for each
        /// marked key, putting a newline only between entries, and returns the accumulated text.
        /// </summary>
        public string EnumerateDeletedKeys(string NativeOrWow, string sInVal)
        {
            string sOutVal = sInVal;

            if (KeyHas_DeletionMarker)
            {
                if (sOutVal != "")
                {
                    sOutVal += "\n";
                }

                sOutVal += NativeOrWow + " DELETED KEY: " + GetFullName(null);
            }

            if (ChildNodes != null)
            {
                foreach (RKey k in ChildNodes)
                {
                    sOutVal = k.EnumerateDeletedKeys(NativeOrWow, sOutVal);
                }
            }

            return sOutVal;
        }

        /// <summary>
        /// Each line uses GetFullName(v.Name), so the value name becomes the last path segment; an
        /// unnamed value yields the key's path alone.
        /// </summary>
        public string EnumerateDeletedValues(string NativeOrWow, string sInVal)
        {
            string sOutVal = sInVal;

            if (ChildValues != null)
            {
                foreach (RValue v in ChildValues)
                {
                    if (v.ValueHas_Deletion)
                    {
                        if (sOutVal != "")
                        {
                            sOutVal += "\n";
                        }

                        sOutVal += NativeOrWow + " DELETED VALUE: " + GetFullName(v.Name);
                    }
                }
            }

            if (ChildNodes != null)
            {
                foreach (RKey k in ChildNodes)
                {
                    sOutVal = k.EnumerateDeletedValues(NativeOrWow, sOutVal);
                }
            }

            return sOutVal;
        }

        public string EnumerateOverrideKeys(string NativeOrWow, string sInVal)
        {
            string sOutVal = sInVal;

            if (KeyHas_OverrideLocal)
            {
                if (sOutVal != "")
                {
                    sOutVal += "\n";
                }

                sOutVal += NativeOrWow + " OVERRIDE KEY: " + GetFullName(null);
            }

            if (ChildNodes != null)
            {
                foreach (RKey k in ChildNodes)
                {
                    sOutVal = k.EnumerateOverrideKeys(NativeOrWow, sOutVal);
                }
            }

            return sOutVal;
        }

        /// <summary>
        /// Lists keys carrying neither marker, but only when their path starts with "MACHINE" or
        /// "USER", case-sensitively.
        /// </summary>
        public string EnumerateMergeKeys(string NativeOrWow, string sInVal)
        {
            string sOutVal = sInVal;

            if (!KeyHas_OverrideLocal && !KeyHas_DeletionMarker)
            {
                string fullname = GetFullName(null);
                // Children are visited whatever this test says, so a parent that is filtered out
                // does not hide its descendants.
                if (fullname.StartsWith("MACHINE") || fullname.StartsWith("USER"))
                {
                    if (sOutVal != "")
                    {
                        sOutVal += "\n";
                    }

                    sOutVal += NativeOrWow + " MERGE KEY: " + fullname;
                }
            }

            if (ChildNodes != null)
            {
                foreach (RKey k in ChildNodes)
                {
                    sOutVal = k.EnumerateMergeKeys(NativeOrWow, sOutVal);
                }
            }

            return sOutVal;
        }

        /// <summary>
        /// Lists every value without ValueHas_Deletion, in the same pre-order and with the same
        /// separator rules as the other Enumerate methods.
        /// </summary>
        public string EnumerateNormalValues(string NativeOrWow, string sInVal)
        {
            string sOutVal = sInVal;

            if (ChildValues != null)
            {
                foreach (RValue v in ChildValues)
                {
                    if (!v.ValueHas_Deletion)
                    {
                        if (sOutVal != "")
                        {
                            sOutVal += "\n";
                        }

                        sOutVal += NativeOrWow + " VALUE: " + GetFullName(v.Name);
                    }
                }
            }

            if (ChildNodes != null)
            {
                foreach (RKey k in ChildNodes)
                {
                    sOutVal = k.EnumerateNormalValues(NativeOrWow, sOutVal);
                }
            }

            return sOutVal;
        }


    }
}
