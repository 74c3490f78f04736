using System.IO;

/// <summary>
/// The decoder of the hidden resource that ResourceLoader reads: it decodes nothing and hands the
/// stream on as it is.
/// </summary>
internal static class v
{
    internal static Stream dg(Stream stream) => stream;
}
