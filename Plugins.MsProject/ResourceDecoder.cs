using System.IO;

/// <summary>
/// The decoder of the hidden resource that ResourceLoader reads: it decodes nothing and hands the
/// stream on as it is.
/// </summary>
internal static class ResourceDecoder
{
    internal static Stream Decode(Stream stream) => stream;
}
