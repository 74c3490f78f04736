using System.IO;

/// <summary>
/// The decoder of the hidden string table that StringLookup reads: it decodes nothing and hands
/// the stream on as it is.
/// </summary>
internal static class StringTableDecoder
{
    internal static Stream Decode(Stream stream) => stream;
}
