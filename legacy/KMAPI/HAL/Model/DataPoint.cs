/*
 * A DataPoint describes one field of a table reply: its encoding, its byte Size and how it is
 * displayed. Tables pass the point its slice of the reply through AssignRawValue. Value then
 * decodes RawValue on each read according to Type, and numbers also go through Formula, Factor and
 * Digits. Value needs a raw value assigned before it is read.
 */
using Zalretec.KMAPI.Model;
using System;
using System.Collections.Generic;

namespace Zalretec.KMAPI.HAL.Model
{
    /// <summary>
    /// Single Data-Point
    /// </summary>
    public class DataPoint
    {

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Set at construction, or copied from another point, and not changed by AssignRawValue.
        /// </summary>
        public DateTime Timestamp { get; private set; }

        public string Name { get; internal set; }
        public DataType Type { get; internal set; }
        public int Size { get; internal set; }
        public string Formula { get; internal set; }
        public string Unit { get; internal set; }
        public int? Digits { get; set; }
        public float Factor { get; internal set; } = 1.0f;
        public string ParamID { get; internal set; }
        /// <summary>
        /// Maps codes to text for ENU, and bit positions to names for BF_8.
        /// </summary>
        public Dictionary<int,string> List { get; internal set; }

        public bool Show { get; internal set; } = true;
        public UserLevel UserLevel { get; internal set; } = UserLevel.Standard | UserLevel.Maintainer | UserLevel.Expert | UserLevel.Admin;
        #endregion


        #region INTERNAL PROPERTIES
        public byte[] RawValue { get; private set; }
        public object Value
        {
            get
            {
                // STR-Type
                if (Type == DataType.STR_X)
                {
                    // Each byte becomes the char with the same code, so 0x41 0x42 gives 'AB'; a
                    // zero byte stays in the string.
                    var value = string.Empty;
                    for (int i = 0; i < RawValue.Length; i++)
                    {
                        value += (char)RawValue[i];
                    }
                    return value;
                }

                // ENU-Type (lookup key in list)
                if (Type == DataType.ENU)
                {
                    // Only the first byte is the key; an unlisted code 7 yields '7 <UNKNOWN>'.
                    if (!List.ContainsKey(RawValue[0])) return RawValue[0] + " <UNKNOWN>";
                    return List[RawValue[0]];
                }

                // BF-Type
                if (Type == DataType.BF_8)
                {
                    // Bit i is named by List[i], so List keys must run from 0 to Count-1; with
                    // names A and B and byte 0b10, the result is 'A=0 | B=1'.
                    var value = List[0] + '=' + (((RawValue[0] & (1 << 0)) > 0) ? 1 : 0);
                    for (int i = 1; i < List.Count; i++)
                    {
                        value += " | " + List[i] + '=' + (((RawValue[0] & (1 << i)) > 0) ? 1 : 0);
                    }
                    return value;
                }

                // Numerical Types
                long tmp = 0;

                if (Type == DataType.SI_8)
                {
                    // Casting through sbyte sign-extends, so 0xFF reads as -1.
                    tmp = (sbyte)(RawValue[0]);
                }
                else if (Type == DataType.SI_16)
                {
                    // Little-endian: bytes 0x34 0x12 give 0x1234, and the short cast makes 0xFF
                    // 0xFF read as -1.
                    tmp = (short)(RawValue[0] + (RawValue[1] << 8));
                }
                else if (Type == DataType.SI_32)
                {
                    tmp = RawValue[0] + (RawValue[1] << 8) + (RawValue[2] << 16) + (RawValue[3] << 24);
                }
                else
                {
                    // Unsigned types are assembled little-endian from the last byte down: for
                    // bytes 0x34 0x12, tmp becomes 0x12 and then 0x1234, which is 4660.
                    for (int i = RawValue.Length - 1; i >= 0; i--)
                    {
                        tmp <<= 8;
                        tmp += RawValue[i];
                    }
                }
                // The raw integer goes through Formula first; Factor then scales the result, and
                // Digits rounds it when set.
                var eval = Formulator.Logic.Formulator.ApplyFormula(tmp, Formula);
                eval *= Factor;
                return (Digits != null) ? Math.Round(eval, (int)Digits) : eval;
            }

        }
        #endregion


        #region CTOR
        /// <summary>
        /// Copies only Timestamp; every other property keeps its default.
        /// </summary>
        protected DataPoint(DataPoint other)
        {
            Timestamp = other.Timestamp;
        }

        public DataPoint()
        {
            Timestamp = DateTime.Now;
        }
        #endregion


        #region INTERNAL MEMBER
        internal void AssignRawValue(byte[] array)
        {
            // Always allocates Size bytes: a shorter array leaves trailing zeros and a longer one
            // is cut, so Size 4 with input {1,2} gives {1,2,0,0}.
            RawValue = new byte[Size];
            for (int i = 0; i < Math.Min(RawValue.Length, array.Length); i++)
            {
                RawValue[i] = array[i];
            }
        }
        #endregion
    }
}
