/*
 * Reads an eight-byte little-endian bit field and exposes each of its 64 bits by position as a
 * name and a set flag.
 */
using System;
using System.Collections.Generic;

namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class Bitfield64DataPoint : BitfieldDataPoint<UInt64>
    {
        public override byte Size
        {
            get { return 8; }
        }

        public override object Value
        {
            // Each byte after the first is widened to long before shifting, so shifts of 32 and
            // more keep their bits. The long sum is then cast to ulong, so a top byte of 0xFF
            // still yields the full pattern. Fewer than eight bytes give 0.
            get { return (ulong)((RawValue?.Length ?? 0) >= Size ? RawValue[0] + ((long)RawValue[1] << 8) + ((long)RawValue[2] << 16) + ((long)RawValue[3] << 24) + ((long)RawValue[4] << 32) + ((long)RawValue[5] << 40) + ((long)RawValue[6] << 48) + ((long)RawValue[7] << 56) : 0); }
        }


        public override Tuple<string, bool> this[byte indexer]
        {
            get
            {
                if (indexer >= Size * 8) throw new IndexOutOfRangeException();

                return new Tuple<string, bool>(BitNames.ContainsKey(indexer) ? BitNames[indexer] : UNDEFINED_STRING,
                    ((ulong)Value & (ulong)1 << indexer) != 0);
            }
        }

        public Bitfield64DataPoint(IDictionary<byte, string> values) : base(values) { }
        
    }
}
