/*
 * Parses strings into each integral .NET type, accepting either plain decimal text or a C-style
 * "0x"-prefixed hexadecimal literal. Each To* method chooses the style by checking the prefix and
 * passes the rest to that type's Parse, so bad text, overflow and null input throw. Each TryTo*
 * wrapper calls its To* counterpart and turns any exception into false with a zero result. Demo
 * runs the To* methods on sample literals and returns the results as one newline-joined string.
 */
using System.Collections.Generic;

namespace Zalretec.KMAPI.Model
{
    /// <summary>
    /// Dieses statische Model macht string Literale kompabiel mit C zahlen Repräsentation "0xaa" base 16
    /// </summary>
    public static class ExtensionMethod
    {
        /// <summary>
        /// String to SByte Byte SByte UShort Short UInt Int
        /// unterstützt Dezimal und C Hex Syntax "66" "0x66"
        /// wird als Dezimal oder Hex geparst
        /// </summary>
        public static sbyte ToSByte(this string str)
        {
            // The prefix check is case-sensitive and only looks at the very start, so "0X1F" or "
            // 0x1F" goes to the decimal branch and fails there; a null str throws here, before any
            // parsing.
            if (!str.StartsWith("0x"))
            {
                // The decimal path uses the default integer style and the current culture, so a
                // leading sign as in "-12" is accepted, and values outside -128..127 throw
                // OverflowException.
                return sbyte.Parse(str);
            }
            else
            {
                // Drops the two prefix characters and reads the rest as hex digits, which take no
                // sign and are read as the raw bit pattern: "0x7F" gives 127, "0x80" gives -128
                // and "0xFF" gives -1. A bare "0x" leaves an empty string and throws
                // FormatException.
                return sbyte.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
            }
        }

        /// <summary>
        /// Catches every exception from ToSByte, whether from null input, bad format or overflow,
        /// and returns false with val set to 0; since "0" also yields 0, callers must check the
        /// return value rather than val.
        /// </summary>
        public static bool TryToSByte(this string str, out sbyte val)
        {
            try
            {
                val = ToSByte(str); return true;
            }
            catch (System.Exception)
            { val = 0; return false; }
        }

        public static byte ToByte(this string str)
        {
            if (!str.StartsWith("0x"))
            {
                return byte.Parse(str);
            }
            else
            {
                // "0xFF" yields 255, while "0x100" does not fit in a byte and throws
                // OverflowException, which TryToByte reports as false.
                return byte.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
            }
        }

        public static bool TryToByte(this string str, out byte val)
        {
            try
            {
                val = ToByte(str); return true;
            }
            catch (System.Exception)
            { val = 0; return false; }
        }

        public static short ToShort(this string str)
        {
            if (!str.StartsWith("0x"))
            {
                return short.Parse(str);
            }
            else
            {
                // Uses the same bit-pattern reading as ToSByte: "0x100" is 256, "0x7FFF" is 32767
                // and "0xFFFF" is -1, while "0x10000" overflows.
                return short.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
            }
        }

        public static bool TryToShort(this string str, out short val)
        {
            try
            {
                val = ToShort(str); return true;
            }
            catch (System.Exception)
            { val = 0; return false; }
        }

        public static ushort ToUShort(this string str)
        {
            if (!str.StartsWith("0x"))
            {
                return ushort.Parse(str);
            }
            else
            {
                return ushort.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
            }
        }

        public static bool TryToUShort(this string str, out ushort val)
        {
            try
            {
                val = ToUShort(str); return true;
            }
            catch (System.Exception)
            { val = 0; return false; }
        }

        public static int ToInt(this string str)
        {
            if (!str.StartsWith("0x"))
            {
                return int.Parse(str);
            }
            else
            {
                // "0xFFFFFFFF" returns -1 and "0x80000000" returns -2147483648, whereas the
                // decimal text "2147483648" overflows.
                return int.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
            }
        }

        public static bool TryToInt(this string str, out int val)
        {
            try
            {
                val = ToInt(str); return true;
            }
            catch (System.Exception)
            { val = 0; return false; }
        }

        public static uint ToUInt(this string str)
        {
            if (!str.StartsWith("0x"))
            {
                return uint.Parse(str);
            }
            else
            {
                // The unsigned reading turns "0xFFFFFFFF" into 4294967295, the same text that
                // ToInt maps to -1.
                return uint.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
            }
        }

        public static bool TryToUInt(this string str, out uint val)
        {
            try
            {
                val = ToUInt(str); return true;
            }
            catch (System.Exception)
            { val = 0; return false; }
        }

        public static long ToLong(this string str)
        {
            if (!str.StartsWith("0x"))
            {
                return long.Parse(str);
            }
            else
            {
                // Sixteen F digits give -1 here, and "0x7FFFFFFFFFFFFFFF" gives long.MaxValue.
                return long.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
            }
        }

        public static bool TryToLong(this string str, out long val)
        {
            try
            {
                val = ToLong(str); return true;
            }
            catch (System.Exception)
            { val = 0; return false; }
        }

        public static ulong ToULong(this string str)
        {
            if (!str.StartsWith("0x"))
            {
                return ulong.Parse(str);
            }
            else
            {
                return ulong.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
            }
        }

        public static bool TryToULong(this string str, out ulong val)
        {
            try
            {
                val = ToULong(str); return true;
            }
            catch (System.Exception)
            { val = 0; return false; }
        }

        /// <summary>
        /// Builds a header line for each type, followed by lines of the form "literal, tab,
        /// result". Every conversion runs while the list is being initialized, so a literal that
        /// failed to parse would throw out of Demo rather than show up in the output.
        /// </summary>
        public static string Demo()
        {
            var lines = new List<string>
            {
                // SByte
                "SByte:",
                $"0\t {ToSByte("0")}",
                $"12\t {ToSByte("12")}",
                $"-12\t {ToSByte("-12")}",
                $"0x0\t {ToSByte("0x0")}",
                $"0xFF\t {ToSByte("0xFF")} [Min]",
                $"0x7F\t {ToSByte("0x7F")} [Max]",
                // Byte
                "\nByte:",
                $"0\t {ToByte("0")}",
                $"12\t {ToByte("12")}",
                $"0x0\t {ToByte("0x0")}",
                $"0xFF\t {ToByte("0xFF")} [Max]",
                // Short
                "\nShort:",
                $"0\t {ToShort("0")}",
                $"12\t {ToShort("12")}",
                $"-12\t {ToShort("-12")}",
                $"0x00\t {ToShort("0x00")}",
                $"0x100\t {ToShort("0x100")}",
                $"0xFFFF\t {ToShort("0xFFFF")} [Min]",
                $"0x7FFF\t {ToShort("0x7FFF")} [Max]",
                // UShort
                "\nUShort:",
                $"0\t {ToUShort("0")}",
                $"12\t {ToUShort("12")}",
                $"0x0\t {ToUShort("0x0")}",
                $"0xFFFF\t {ToUShort("0xFFFF")} [Max]",
                // Int
                "\nInt:",
                $"0\t {ToInt("0")}",
                $"12\t {ToInt("12")}",
                $"-12\t {ToInt("-12")}",
                $"0x00\t {ToInt("0x00")}",
                $"0x100\t {ToInt("0x100")}",
                $"0xFFFFFFFF\t {ToInt("0xFFFFFFFF")} [Min]",
                $"0x7FFFFFFF\t {ToInt("0x7FFFFFFF")} [Max]",
                // UInt
                "\nUInt:",
                $"0\t {ToUInt("0")}",
                $"12\t {ToUInt("12")}",
                $"0x0\t {ToUInt("0x0")}",
                $"0xFFFFFFFF\t {ToUInt("0xFFFFFFFF")} [Max]",
                //Long
                "\nLong:",
                $"0\t {ToLong("0")}",
                $"12\t {ToLong("12")}",
                $"-12\t {ToLong("-12")}",
                $"0x00\t {ToLong("0x00")}",
                $"0x100\t {ToLong("0x100")}",
                $"0xFFFFFFFFFFFFFFFF\t {ToLong("0xFFFFFFFFFFFFFFFF")} [Min]",
                $"0x7FFFFFFFFFFFFFFF\t {ToLong("0x7FFFFFFFFFFFFFFF")} [Max]",
                //ULong
                "\nULong:",
                $"0\t {ToULong("0")}",
                $"12\t {ToULong("12")}",
                $"0x0\t {ToULong("0x0")}",
                $"0xFFFFFFFFFFFFFFFF\t {ToULong("0xFFFFFFFFFFFFFFFF")} [Max]",
            };
            // The section headers already begin with "\n", so joining with "\n" leaves one blank
            // line between the type sections.
            return string.Join("\n", lines);
        }
    }
}
