/*
 * Builds test inputs in memory: a minimal registry hive and a zip standing in for an .appv
 * package. Build merges the key paths into a Node tree, then writes cells into a single hbin, each
 * subtree depth first before its parent's nk cell. The root's nk cell goes into a slot reserved at
 * 0x20, because its contents depend on every other cell. Offsets stored in cells count from the
 * start of the bin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace AppV_Manage.Tests
{
    // Builds a small regf hive (root key, lf subkey lists, vk values) and in-memory .appv zips for the tests.
    public static class TestHive
    {
        class Node
        {
            public string Name;
            /// <summary>
            /// Case-insensitive sorting merges paths that differ only in case and fixes the order
            /// of each lf list.
            /// </summary>
            public SortedDictionary<string, Node> Keys = new SortedDictionary<string, Node>(StringComparer.OrdinalIgnoreCase);
            public List<(string name, object value)> Values = new List<(string, object)>();
        }

        // key: a path under the hive root such as REGISTRY\MACHINE\SOFTWARE\X; value: string (REG_SZ),
        // int (REG_DWORD) or string[] (REG_MULTI_SZ); a null name makes only the key.
        public static byte[] Build(params (string key, string name, object value)[] entries)
        {
            Node root = new Node { Name = "ROOT" };
            foreach (var e in entries)
            {
                Node n = root;
                foreach (string part in e.key.Split('\\'))
                {
                    if (!n.Keys.TryGetValue(part, out Node c)) n.Keys[part] = c = new Node { Name = part };
                    n = c;
                }
                if (e.name != null) n.Values.Add((e.name, e.value));
            }
            var bin = new MemoryStream();
            bin.Write(Encoding.ASCII.GetBytes("hbin"), 0, 4);
            bin.SetLength(0x20);
            bin.Position = 0x20;
            // Four bytes of size, 0x4C bytes of nk up to the name, then the name: for "ROOT", 4 +
            // 76 + 4 = 84, aligned to 88.
            int rootSize = Align(4 + 0x4C + root.Name.Length);
            bin.Write(new byte[rootSize], 0, rootSize);
            byte[] rootCell = NodeCell(bin, root, 0x2C);
            bin.Position = 0x20;
            bin.Write(BitConverter.GetBytes(-rootSize), 0, 4);
            bin.Write(rootCell, 0, rootCell.Length);
            // The 0x1000-byte base block holds only its signature; the rest stays zero.
            var file = new byte[0x1000 + bin.Length];
            Encoding.ASCII.GetBytes("regf").CopyTo(file, 0);
            bin.ToArray().CopyTo(file, 0x1000);
            return file;
        }

        public static ZipFile Appv(params (string name, byte[] data)[] files)
        {
            var ms = new MemoryStream();
            // IsStreamOwner false keeps ms open when the zip writer is disposed, and the position
            // is reset so ZipFile reads from the start.
            using (var zo = new ZipOutputStream(ms) { IsStreamOwner = false })
                foreach (var f in files)
                {
                    zo.PutNextEntry(new ZipEntry(f.name));
                    zo.Write(f.data, 0, f.data.Length);
                }
            ms.Position = 0;
            return new ZipFile(ms);
        }

        /// <summary>
        /// Rounds up to a multiple of 8, e.g. 13 to 16, while 16 stays 16.
        /// </summary>
        static int Align(int n) => (n + 7) & ~7;

        static int Cell(MemoryStream bin, byte[] body)
        {
            int off = (int)bin.Length;
            int size = Align(body.Length + 4);
            bin.Position = off;
            bin.Write(BitConverter.GetBytes(-size), 0, 4);
            bin.Write(body, 0, body.Length);
            // Padding to the aligned size keeps the next cell's offset a multiple of 8.
            bin.SetLength(off + size);
            return off;
        }

        static byte[] NodeCell(MemoryStream bin, Node n, short flags)
        {
            // Each child's lists and values are appended inside the recursive call, before the
            // child's own nk cell.
            var subs = n.Keys.Values.Select(c => Cell(bin, NodeCell(bin, c, 0x20))).ToList();
            int list = -1, values = -1;
            if (subs.Count > 0)
                list = Cell(bin, new byte[] { (byte)'l', (byte)'f' }.Concat(BitConverter.GetBytes((short)subs.Count))
                    .Concat(subs.SelectMany(o => BitConverter.GetBytes(o).Concat(new byte[4]))).ToArray());
            if (n.Values.Count > 0)
                values = Cell(bin, n.Values.Select(v => ValueCell(bin, v.name, v.value)).SelectMany(BitConverter.GetBytes).ToArray());
            var nk = new MemoryStream();
            var w = new BinaryWriter(nk);
            w.Write(Encoding.ASCII.GetBytes("nk")); w.Write(flags); w.Write(0L); w.Write(0); w.Write(0);
            w.Write(subs.Count); w.Write(0); w.Write(list); w.Write(-1); w.Write(n.Values.Count); w.Write(values);
            w.Write(-1); w.Write(-1);
            // The fixed fields end before 0x48, where the name length, a class length of 0 and the
            // ASCII name follow.
            nk.SetLength(0x48); nk.Position = 0x48;
            w.Write((short)n.Name.Length); w.Write((short)0); w.Write(Encoding.ASCII.GetBytes(n.Name));
            return nk.ToArray();
        }

        static int ValueCell(MemoryStream bin, string name, object value)
        {
            int type; byte[] data;
            if (value is int i) { type = 4; data = BitConverter.GetBytes(i); }
            else if (value is string[] m) { type = 7; data = Encoding.Unicode.GetBytes(string.Concat(m.Select(s => s + "\0")) + "\0"); }
            else { type = 1; data = Encoding.Unicode.GetBytes((string)value + "\0"); }
            bool inline = data.Length <= 4;
            int dataField = inline ? BitConverter.ToInt32(data.Concat(new byte[4]).Take(4).ToArray(), 0) : Cell(bin, data);
            var vk = new MemoryStream();
            var w = new BinaryWriter(vk);
            w.Write(Encoding.ASCII.GetBytes("vk")); w.Write((short)name.Length);
            // Data of 4 bytes or less sits zero-padded in the offset field, with the length's top
            // bit set, so a DWORD gives 0x80000004; longer data gets its own cell.
            w.Write(inline ? (int)(0x80000000u | (uint)data.Length) : data.Length);
            w.Write(dataField); w.Write(type); w.Write((short)1); w.Write((short)0);
            w.Write(Encoding.ASCII.GetBytes(name));
            return Cell(bin, vk.ToArray());
        }
    }
}
