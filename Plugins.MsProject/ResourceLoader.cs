/*
 * Supplies numbers and arrays kept in an embedded resource. The first call to any getter builds
 * ResourceData once: it opens the manifest resource whose name DecodeText gives, passes it through
 * ResourceDecoder.Decode and reads four typed arrays that the getters then index. Deserialize runs
 * a caller's bytes through the same decoder and builds one array whose element type is named in
 * the stream.
 */
using System;
using System.IO;
using System.Reflection;

internal class ResourceLoader
{
    public static int GetInt(int index)
    {
        // An index out of range throws IndexOutOfRangeException; if the stored count was zero or
        // less, the array is null and any index throws NullReferenceException.
        return ResourceData.Instance.Ints[index];
    }

    public static long GetLong(int index)
    {
        return ResourceData.Instance.Longs[index];
    }

    public static float GetFloat(int index)
    {
        return ResourceData.Instance.Floats[index];
    }

    public static double GetDouble(int index)
    {
        return ResourceData.Instance.Doubles[index];
    }

    public static Array Deserialize(byte[] data)
    {
        using (Stream stream = ResourceDecoder.Decode(new MemoryStream(data)))
        {
            return ResourceData.ReadArray(stream);
        }
    }

    public static string DecodeText()
    {
        char[] chars = "ÛÂáô".ToCharArray();
        int index = chars.Length;
        // XORs every character with 152, from the last one to the first; the result is the
        // resource name.
        while (--index >= 0)
            chars[index] = (char) (chars[index] ^ 152);
        return new string(chars);
    }

    private sealed class ResourceData
    {
        private static readonly ResourceNameProvider nameProvider = new ResourceNameProvider(DecodeText);

        public static readonly ResourceData Instance = new ResourceData();

        internal int[] Ints;

        internal long[] Longs;

        internal float[] Floats;

        internal double[] Doubles;

        private ResourceData()
        {
            Stream s = ResourceDecoder.Decode(Assembly.GetExecutingAssembly().GetManifestResourceStream(nameProvider()));
            Load(s);
        }

        /// <summary>
        /// The stream must hold four sections in this order: ints, longs, floats, doubles. Each
        /// starts with a 32-bit count masked by its own constant; ints and longs are also masked
        /// per value, while floats and doubles are read as stored.
        /// </summary>
        private void Load(Stream s)
        {
            int count;
            BinaryReader br = new BinaryReader(s);
            if ((count = br.ReadInt32() ^ 930301456) > 0)
            {
                Ints = new int[count];
                // Fills from the end, so with a count of 3 the first value read goes to index 2
                // and the last to index 0.
                while (--count >= 0)
                    Ints[count] = br.ReadInt32() ^ 1503258282;
            }

            if ((count = br.ReadInt32() ^ 501450110) > 0)
            {
                Longs = new long[count];
                while (--count >= 0)
                    Longs[count] = br.ReadInt64() ^ 0x73DA4093L;
            }

            if ((count = br.ReadInt32() ^ 1428088003) > 0)
            {
                Floats = new float[count];
                while (--count >= 0)
                    Floats[count] = br.ReadSingle();
            }

            if ((count = br.ReadInt32() ^ 0x48CD767C) > 0)
            {
                Doubles = new double[count];
                while (--count >= 0)
                    Doubles[count] = br.ReadDouble();
            }
        }

        internal static Array ReadArray(Stream s)
        {
            BinaryReader br = new BinaryReader(s);
            // After the masked count come a type name and a one-byte type code; the name is read
            // even for codes 1 and 2, which do not use it.
            int count = br.ReadInt32() ^ 303778168;
            string typeName = br.ReadString();
            byte typeCode = br.ReadByte();
            if (typeCode == 1)
            {
                byte[] byteArr = new byte[count];
                br.Read(byteArr, 0, count);
                return byteArr;
            }

            if (typeCode == 2)
                return br.ReadChars(count);
            // Type.GetType with throwOnError set to true throws if the name cannot be resolved.
            Array a = Array.CreateInstance(Type.GetType(typeName, true), count);
            FillArray(typeCode, a, count, br);
            return a;
        }

        private static void FillArray(byte typeCode, Array a, int count, BinaryReader br)
        {
            for (int i = 0; i < count; i++)
            {
                object o;
                // Codes 3 to 13 each map to one BinaryReader method, and any other code throws
                // InvalidOperationException; SetValue throws if the boxed value does not fit the
                // array's element type.
                switch (typeCode)
                {
                    case 3:
                        o = br.ReadBoolean();
                        break;
                    case 4:
                        o = br.ReadDouble();
                        break;
                    case 5:
                        o = br.ReadInt16();
                        break;
                    case 6:
                        o = br.ReadInt32();
                        break;
                    case 7:
                        o = br.ReadInt64();
                        break;
                    case 8:
                        o = br.ReadSByte();
                        break;
                    case 9:
                        o = br.ReadSingle();
                        break;
                    case 10:
                        o = br.ReadUInt16();
                        break;
                    case 11:
                        o = br.ReadUInt32();
                        break;
                    case 12:
                        o = br.ReadUInt64();
                        break;
                    case 13:
                        o = br.ReadDecimal();
                        break;
                    default:
                        throw new InvalidOperationException();
                }

                a.SetValue(o, i);
            }
        }
    }

    private delegate string ResourceNameProvider();
}
