/*
 * Exposes a single byte as eight named bits, each read by position as its name and whether it is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class Bitfield8DataPoint : BitfieldDataPoint<Byte>
    {
        public override byte Size
        {
            get { return 1; }
        }

        public override object Value
        {
            // Uses the first stored byte, or 0 when the raw array is empty; the value is boxed as
            // byte, which matches the unboxing cast in the indexer.
            get { return RawValue.FirstOrDefault(); }
        }


        public override Tuple<string, bool> this[byte indexer]
        {
            get
            {
                if (indexer >= Size * 8) throw new IndexOutOfRangeException();

                return new Tuple<string, bool>(BitNames.ContainsKey(indexer) ? BitNames[indexer] : UNDEFINED_STRING,
                    ((byte)Value & 1 << indexer) > 0);
            }
        }

        public Bitfield8DataPoint(IDictionary<byte, string> values) : base(values) { }

    }
}
