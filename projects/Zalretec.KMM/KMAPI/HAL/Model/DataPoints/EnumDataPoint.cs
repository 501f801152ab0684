/*
 * Maps a signed integer read from raw bytes onto a sorted table of names, returning the number
 * together with its name or the UNKNOWN marker.
 */
using System;
using System.Collections.Generic;

namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class EnumDataPoint : DataPoint<Tuple<Int32, string>>
    {
        public const string UNKNOWN_VALUE_STRING = "UNKNOWN";

        public override byte Size
        {
            get { return 1; }
        }

        public SortedDictionary<int, string> Enumerations { get; internal set; }

        public EnumDataPoint(IDictionary<int, string> values)
        {
            Enumerations = new SortedDictionary<int, string>();
            foreach (var enumerator in values)
            {
                // Keys are narrowed to sbyte before they are stored, so 255 is stored as -1, which
                // lines up with the sign-extended one-byte reading; two keys that narrow to the
                // same value make Add throw.
                Enumerations.Add((sbyte)enumerator.Key, enumerator.Value);
            }
        }

        public override Tuple<int, string> GetParsedValue()
        {
            int value = 0;
            // Only lengths 1, 2 and 4 are decoded, little-endian with the top byte sign-extended;
            // any other length, including zero, yields 0. Example: {0x34, 0xFF} gives -1, shifted
            // to -256, plus 0x34, so -204.
            if (RawValue.Length == 1)
            {
                value = (sbyte)RawValue[0];
            }
            else if (RawValue.Length == 2)
            {
                value = (sbyte)RawValue[1];
                value <<= 8;
                value += RawValue[0];
            }
            else if (RawValue.Length == 4)
            {
                value = (sbyte)RawValue[3];
                value <<= 24;
                value += RawValue[0] + (RawValue[1] << 8) + (RawValue[2] << 16);
            }
            return new Tuple<int, string>(value, Enumerations.ContainsKey(value) ? Enumerations[value] : UNKNOWN_VALUE_STRING);
        }
    }
}
