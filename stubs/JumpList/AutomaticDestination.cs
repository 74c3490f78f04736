// Stand-in for the JumpList package (not served): reads the DestList stream of an
// automatic-destinations jump list, a compound file, through OpenMcdf.
using System.Collections.Generic;
using System.IO;
using System.Text;
using OpenMcdf;

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public AutomaticDestination(byte[] rawBytes, string sourceFile)
        {
            using var root = RootStorage.Open(new MemoryStream(rawBytes));
            using var reader = new BinaryReader(root.OpenStream("DestList"), Encoding.Unicode);
            var version = reader.ReadInt32();
            var count = reader.ReadInt32();
            reader.ReadBytes(24);
            for (var i = 0; i < count; i++)
            {
                // Checksum, volume and file ids, host name, entry number, access count and time,
                // pin status; later versions add 16 bytes before the path and 4 after it.
                reader.ReadBytes(0x70);
                if (version > 1)
                    reader.ReadBytes(16);
                var path = new string(reader.ReadChars(reader.ReadUInt16()));
                if (version > 1)
                    reader.ReadBytes(4);
                DestListEntries.Add(new DestListEntry { Path = path });
            }
        }

        public List<DestListEntry> DestListEntries { get; } = new();
    }

    public class DestListEntry
    {
        public string Path { get; init; }
    }
}
