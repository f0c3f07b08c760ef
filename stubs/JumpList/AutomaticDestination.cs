// Stands in for the outside JumpList library: reads the DestList of an automatic-destinations jump list.
using System.Text;
using OpenMcdf;

namespace JumpList.Automatic;

public class AutomaticDestination
{
    public AutomaticDestination(byte[] rawBytes, string sourceFile)
    {
        using var root = RootStorage.Open(new MemoryStream(rawBytes));
        if (!root.TryOpenStream("DestList", out var stream))
            throw new InvalidDataException($"{sourceFile} has no DestList stream.");

        using var reader = new BinaryReader(stream);
        // Header: format version, entry count, then 24 bytes not needed here.
        var version = reader.ReadInt32();
        var count = reader.ReadInt32();
        reader.ReadBytes(24);
        for (var i = 0; i < count; i++)
        {
            // Checksum, volume and object ids, host name, entry number and an unknown field.
            reader.ReadBytes(96);
            var lastModified = DateTimeOffset.FromFileTime(reader.ReadInt64());
            // Pin status; newer versions add access count and other fields before the path.
            reader.ReadBytes(version > 1 ? 20 : 4);
            var path = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
            if (version > 1)
                reader.ReadBytes(4);
            DestListEntries.Add(new AutoDestList(path, lastModified));
        }
    }

    public List<AutoDestList> DestListEntries { get; } = new();
}

public class AutoDestList(string path, DateTimeOffset lastModified)
{
    public string Path { get; } = path;

    public DateTimeOffset LastModified { get; } = lastModified;
}
