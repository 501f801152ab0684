/*
 * Forms the base for fixed-width bit fields. The non-generic class holds the bit-name map and
 * trims incoming raw bytes to the field width. The generic layer reports the element type and
 * checks the names against the width when the point is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public abstract class BitfieldDataPoint : DataPoint
    {
        public const string UNDEFINED_STRING = "UNDEFINED";

        public Dictionary<byte, string> BitNames;

        public abstract Tuple<string, bool> this[byte indexer] { get; }

        internal override void AssignRawValue(byte[] array)
        {
            // A shorter array is ignored and the previous raw value stays in place; a longer one
            // is cut to its first Size bytes.
            if (array.Length >= Size)
            {
                RawValue = array.Take(Size).ToArray();
            }
        }

        protected BitfieldDataPoint() : base() { }
    }

    public abstract class BitfieldDataPoint<T> : BitfieldDataPoint where T : struct
    {
        public override Type Type { get { return typeof(T); } }

        public BitfieldDataPoint(IDictionary<byte, string> values)
        {
            BitNames = new Dictionary<byte, string>();

            foreach (var bit in values)
            {
                // Size is read through the derived override during construction, which works
                // because each shown override returns a constant; key 8 on an eight-bit field
                // throws a DataException.
                if (bit.Key >= Size * 8)
                    throw new System.Data.DataException(String.Format("Index {0} doesn't exist in Bitfield<{1}>",
                        bit.Key, typeof(T)));
                BitNames.Add(bit.Key, bit.Value);
            }
        }
    }
}
