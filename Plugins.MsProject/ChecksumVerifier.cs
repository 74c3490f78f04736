/*
 * Hashes chosen sections of this module's loaded image and ends the process when the result
 * differs from a word stored in that image. VerifyChecksum walks the PE section table, mixes each
 * matching section's words through a four-word rolling state, and compares the final state word
 * with the stored word; FailFastOnMismatch ends the process.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

internal class ChecksumVerifier
{
    internal static unsafe void VerifyChecksum()
    {
        Module mo = typeof(ChecksumVerifier).Module;
        byte* b = (byte*) Marshal.GetHINSTANCE(mo).ToPointer();
        // An invalid module handle comes back as -1, and then no check runs.
        if ((nint) b == -1)
            return;
        string fqn = mo.FullyQualifiedName;
        bool isDynamic = fqn.Length > 0 && fqn[0] == '<';
        byte* ntHeaders = b + *(uint*) (b + 60);
        ushort countSections = *(ushort*) (ntHeaders + 6);
        ushort optionalHeaderSize = *(ushort*) (ntHeaders + 20);
        uint* section = (uint*) (ntHeaders + 24 + optionalHeaderSize);
        uint num1 = 1881421552U;
        uint num2 = 1654472543U;
        uint num3 = 1499006643U;
        uint num4 = 359651104U;
        uint stored = 0U;
        for (int i = 0; i < countSections; i++)
        {
            // Each 40-byte section header starts with an 8-byte name, read here as two words and
            // multiplied into one key; afterwards section points at the size field.
            uint nameLow = *section++;
            uint nameKey = nameLow * *section++;
            if (nameKey == 2381882584U || nameKey == 1118119882U)
            {
                uint hops = *section >> 2;
                // Module names that start with '<' make this use the section's raw file offset
                // (section[3]) in place of its virtual address (section[1]).
                uint* data = (uint*) (b + (isDynamic ? section[3] : section[1]));
                if (nameKey == 2381882584U)
                {
                    data += 2;
                    hops -= 2U;
                    hops -= 27U;
                }

                for (uint n = 0U; n < hops; n++)
                {
                    uint next = (num1 ^ *data++) + (num2 + num3) + num4;
                    num1 = num2;
                    num2 = num3;
                    num3 = num4;
                    num4 = next;
                }

                if (nameKey == 2381882584U)
                {
                    for (uint n = 0U; n < 27U; n++)
                        stored = *data++;
                }
            }

            // Skips the remaining eight words, so section points at the next 40-byte header.
            section += 8;
        }

        if (stored != num4)
            FailFastOnMismatch();
    }

    internal static void FailFastOnMismatch()
    {
        Environment.FailFast(null);
    }
}
