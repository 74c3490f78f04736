/*
 * Loads a string table from an embedded resource once, on first use, and returns its strings by
 * integer key; Resource gets its resource names here.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringLookup
{
    public static string Lookup(int key)
    {
        return StringTable.Instance.Get(key);
    }

    public static string DecodeChars(int key)
    {
        char[] array = "ûÀÖþø".ToCharArray();
        int num = array.Length;
        while ((num -= 1) >= 0)
        {
            // XORs each character with 144 and the key; the table passes 0 to get its manifest
            // resource name.
            array[num] = (char)(array[num] ^ 144 ^ key);
        }
        return new string(array);
    }

    private sealed class StringTable
    {
        private static readonly StringDecoder decoder;

        public static readonly StringTable Instance;

        private Dictionary<int, string> strings;

        static StringTable()
        {
            decoder = DecodeChars;
            Instance = new StringTable();
        }

        private StringTable()
        {
            Stream stream = StringTableDecoder.Decode(Assembly.GetExecutingAssembly().GetManifestResourceStream(decoder(0)));
            strings = new Dictionary<int, string>();
            BinaryReader binaryReader = new BinaryReader(stream);
            long length = stream.Length;
            while (stream.Position < length)
            {
                // Each key comes from the string's starting offset in the stream, so callers must
                // use keys built by the same formula; reading stops when the stream ends.
                strings.Add(((int)stream.Position + 57) ^ 34377, binaryReader.ReadString());
            }
        }

        public string Get(int key)
        {
            // A key that is not in the table throws KeyNotFoundException.
            return strings[key];
        }
    }

    private delegate string StringDecoder(int p0);
}
