/*
 * Reads a four-byte little-endian bit field and exposes each of its 32 bits by position as a name
 * and a set flag.
 */
using System;
using System.Collections.Generic;

namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class Bitfield32DataPoint : BitfieldDataPoint<UInt32>
    {
        public override byte Size
        {
            get { return 4; }
        }

        public override object Value
        {
            // Sums the four bytes low byte first. A top byte of 0x80 or more makes the int sum
            // negative, and the uint cast keeps the bit pattern in the default unchecked context,
            // so {0x01, 0, 0, 0x80} gives 0x80000001. Fewer than four bytes give 0.
            get { return (uint)((RawValue?.Length??0) >= Size ? RawValue[0] + (RawValue[1] << 8) + (RawValue[2] << 16) + (RawValue[3] << 24) : 0); }
        }


        public override Tuple<string, bool> this[byte indexer]
        {
            get
            {
                if (indexer >= Size * 8) throw new IndexOutOfRangeException();

                return new Tuple<string, bool>(BitNames.ContainsKey(indexer) ? BitNames[indexer] : UNDEFINED_STRING,
                    ((uint)Value & 1 << indexer) != 0);
            }
        }

        public Bitfield32DataPoint(IDictionary<byte, string> values) : base(values) { }
        
    }
}
