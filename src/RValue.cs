/*
 * Decodes one value record from the hive stream that RKey reads and converts its bytes on request.
 * The constructor reads the fixed header, the name and the data, fetching the data from a second
 * location when it is longer than four bytes. It leaves the stream wherever that last read ended,
 * so RKey seeks again before each value. The Get methods interpret Data by the low 16 bits of
 * ValueType or by a fixed width. They return null or zero rather than throw for lengths or
 * failures they don't handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AppV_Manage
{
    public class RValue
    {
        public Int16 NameLength;
        public Int32 DataLength;
        public Int32 ValueType;
        public string Name;
        public byte[] Data;

        /// <summary>
        /// Set from bit 0x00020000 of ValueType; the low 16 bits of that field hold the type that
        /// GetAsString switches on.
        /// </summary>
        public bool ValueHas_Deletion;

        /// <summary>
        /// Precondition: s is at the value's signature bytes.
        /// </summary>
        public RValue(MemoryStream s)
        {
            byte[] md = new byte[4];

            s.Read(md, 0, 2);
            if ((md[0] != 0x76) && (md[1] != 0x6B))
            {
                throw new NotSupportedException("bad value header");
            }

            s.Read(md, 0, 2);
            NameLength = BitConverter.ToInt16(md, 0);

            s.Read(md, 0, 4);
            // Clears the top bit of the little-endian length, so DataLength is never negative; for
            // example, bytes 10 00 00 80 give 16.
            if (md[3] > 0x7F)
            {
                md[3] = (byte)(md[3] - 0x80);
            }
            DataLength = BitConverter.ToInt32(md, 0);

            // smd holds either the data itself or an offset to it, depending on DataLength.
            byte[] smd = new byte[4];
            s.Read(smd, 0, 4);

            s.Read(md, 0, 4);
            ValueType = BitConverter.ToInt32(md, 0);

            // Skips four bytes; the name starts right after them.
            s.Position += 4; // skip unk data

            if (NameLength > 0)
            {
                byte[] nameBytes = new byte[NameLength];
                s.Read(nameBytes, 0, NameLength);
                Name = Encoding.UTF8.GetString(nameBytes);
            }
            else
            {
                Name = "";
            }

            // Lengths 0 to 4 take the four inline bytes as Data, so Data.Length is 4 here whatever
            // DataLength says.
            if (DataLength < 5) // inline data
            {
                Data = smd;
            }
            else
            {
                // Longer data is read from its own offset, counted from 0x1000 plus four like
                // every other offset, for exactly DataLength bytes.
                s.Position = 0x1000 + BitConverter.ToInt32(smd, 0) + 4;
                Data = new byte[DataLength];
                s.Read(Data, 0, DataLength);
            }
            if ((ValueType & 0x00020000) != 0)
            {
                ValueHas_Deletion = true;
            }
        }

        /// <summary>
        /// Returns null when DataLength is 0 or when any conversion throws.
        /// </summary>
        public string GetAsString()
        {
            if (DataLength > 0)
            {
                try
                {
                    string data = null;
                    // The three string types are decoded as UTF-16LE; a REG_MULTI_SZ comes back as
                    // one string with embedded nulls, and unknown types are decoded as UTF-8.
                    switch ((REG_VALUETYPES)(ValueType & 0x0000ffff))
                    {
                        case REG_VALUETYPES.REG_SZ:
                            data = Encoding.Unicode.GetString(Data);
                            break;
                        case REG_VALUETYPES.REG_EXPAND_SZ:
                            data = Encoding.Unicode.GetString(Data);
                            break;
                        case REG_VALUETYPES.REG_MULTI_SZ:
                            data = Encoding.Unicode.GetString(Data);
                            break;
                        case REG_VALUETYPES.REG_NONE:
                            data = "";
                            break;
                        case REG_VALUETYPES.REG_BINARY:
                        case REG_VALUETYPES.REG_DWORD:
                        case REG_VALUETYPES.REG_QWORD:
                            // Numeric and binary types are chosen by length rather than type. Four
                            // bytes become a decimal UInt32, eight bytes a decimal UInt64, and any
                            // other length uppercase hex with two digits per byte, so 16 bytes
                            // give 32 characters.
                            if (DataLength == 4)
                            {
                                UInt32 val = GetAsUInt32();
                                data = val.ToString();
                            }
                            else if (DataLength == 8)
                            {
                                UInt64 val = GetAsUInt64();
                                data = val.ToString();
                            }
                            else
                            {
                                data = "";
                                foreach (byte b in Data)
                                {
                                    data += b.ToString("X2");
                                }
                            }
                            break;

                        default:
                            data = Encoding.UTF8.GetString(Data);
                            break;
                    }

                    // Trims at most two trailing nulls; for example, "a\0b\0\0" becomes "a\0b".
                    if ((data != null) && data.EndsWith("\0"))
                    {
                        data = data.Substring(0, data.Length - 1);
                        if ((data != null) && (data.EndsWith("\0")))
                        {
                            // strip both nulls from Microsoft string storage instances
                            data = data.Substring(0, data.Length - 1);
                        }
                    }

                    return data;
                }
                catch
                {
                    return null;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Decodes Data as UTF-16LE and splits it on nulls, dropping empty pieces. For example,
        /// "a\0b\0\0" gives ["a","b"]. Zero length or a decoding failure gives null.
        /// </summary>
        public List<string> GetAsMultiString()
        {
            if (DataLength > 0)
            {
                try
                {
                    string data = Encoding.Unicode.GetString(Data);

                    if (data != null)
                    {
                        string[] parts = data.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                        List<String> retlist = new List<string>();
                        foreach (string s in parts)
                        {
                            retlist.Add(s);
                        }
                        return retlist;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Reads in machine byte order through BitConverter; any length other than 4 gives 0, which
        /// looks the same as a stored 0.
        /// </summary>
        public UInt32 GetAsUInt32()
        {
            if ( (DataLength == 4) )
            {
                return BitConverter.ToUInt32(Data, 0);
            }
            return 0;
        }

        public UInt64 GetAsUInt64()
        {
            if ( (DataLength == 8) )
            {
                return BitConverter.ToUInt64(Data, 0);
            }
            return 0;
        }

        /// <summary>
        /// True only for a 4-byte value equal to exactly 1, so 2 gives false.
        /// </summary>
        public bool GetAsBool()
        {
            if ((DataLength == 4))
            {
                UInt32 v = BitConverter.ToUInt32(Data, 0);
                if (v == 1) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the stored array itself, so changes a caller makes are seen by this value.
        /// </summary>
        public byte[] GetAsByteArray()
        {
            return Data;
        }

    }
}
