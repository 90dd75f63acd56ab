using System;
using System.IO;
using System.Text;

namespace Tests.WebHelp
{
    /// <summary>
    /// Writes a minimal compiled help file: ITSF header, ITSP directory and one PMGL chunk listing the given names
    /// (contents empty), enough for the help caller to see which pages the file holds.
    /// </summary>
    internal static class ChmWriter
    {
        private const int ChunkSize = 0x1000;

        public static void Write(string path, params string[] names)
        {
            var entries = new MemoryStream();
            foreach (var name in names)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(name);
                entries.WriteByte((byte)bytes.Length);
                entries.Write(bytes, 0, bytes.Length);
                entries.Write(new byte[] { 0, 0, 0 }, 0, 3); // section, offset, length
            }

            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // ITSF header (version 3, 0x60 bytes); header section 1 (the directory) follows at 0x60.
                writer.Write(Encoding.ASCII.GetBytes("ITSF"));
                writer.Write(3);
                writer.Write(0x60);
                writer.Write(1);
                writer.Write(new byte[0x38 - 0x10]);
                writer.Write(0L);
                writer.Write(0L);
                writer.Write(0x60L);
                writer.Write((long)(0x54 + ChunkSize));
                writer.Write((long)(0x60 + 0x54 + ChunkSize));

                // ITSP directory header (0x54 bytes) with one listing chunk.
                writer.Write(Encoding.ASCII.GetBytes("ITSP"));
                writer.Write(1);
                writer.Write(0x54);
                writer.Write(0x0A);
                writer.Write(ChunkSize);
                writer.Write(2);
                writer.Write(1);
                writer.Write(-1);
                writer.Write(0);
                writer.Write(0);
                writer.Write(-1);
                writer.Write(1);
                writer.Write(new byte[0x54 - 0x30]);

                // PMGL chunk: header, entries, free space.
                writer.Write(Encoding.ASCII.GetBytes("PMGL"));
                writer.Write(ChunkSize - 0x14 - (int)entries.Length);
                writer.Write(0);
                writer.Write(-1);
                writer.Write(-1);
                writer.Write(entries.ToArray());
                writer.Write(new byte[ChunkSize - 0x14 - (int)entries.Length]);
            }
        }
    }
}
