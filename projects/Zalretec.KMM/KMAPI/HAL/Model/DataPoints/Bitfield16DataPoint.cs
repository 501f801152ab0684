/*
 * Reads a two-byte little-endian bit field and lets callers query each of its 16 bits by position,
 * pairing the bit's configured name with whether that bit is set.
 */
using System;
using System.Collections.Generic;

namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class Bitfield16DataPoint : BitfieldDataPoint<UInt16>
    {
        public override byte Size
        {
            get { return 2; }
        }

        public override object Value
        {
            // Combines the first two bytes low byte first, so {0x34, 0x12} gives 0x1234; a null or
            // shorter array yields 0.
            get { return (ushort)((RawValue?.Length??0) >= Size ? RawValue[0] + (RawValue[1] << 8) : 0); }
        }


        public override Tuple<string, bool> this[byte indexer]
        {
            get
            {
                if (indexer >= Size * 8) throw new IndexOutOfRangeException();

                return new Tuple<string, bool>(BitNames.ContainsKey(indexer) ? BitNames[indexer] : UNDEFINED_STRING,
                    ((ushort)Value & 1 << indexer) != 0);
            }
        }

        public Bitfield16DataPoint(IDictionary<byte, string> values) : base(values) { }
        
    }
}
