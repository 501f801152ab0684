/*
 * Unsigned 32-bit data point that builds its value from the raw bytes, taking the least
 * significant byte first.
 */
namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class UIntegerDataPoint : NumericalDataPoint<uint>
    {
        /// <summary>
        /// Four bytes make up the full 32-bit value.
        /// </summary>
        public override byte Size { get { return 4; } }

        public UIntegerDataPoint(float? factor, string formula) : base(factor, formula)
        {
        }

        public override uint GetParsedValue()
        {
            // Uses at most the first four bytes and ignores any extra ones. Missing high bytes
            // count as zero, so {0x34, 0x12} gives 0x1234.
            uint f = 0;
            // von niederwertigstem Byte aufwärts bis zu 4 mal (für 32 Bit)
            if (this.RawValue.Length >= 1)
            {
                f = RawValue[0];
            }
            if (this.RawValue.Length >= 2)
            {
                f += (uint)RawValue[1] << 8;
            }
            if (this.RawValue.Length >= 3)
            {
                f += (uint)RawValue[2] << 16;
            }
            if (this.RawValue.Length >= 4)
            {
                f += (uint)RawValue[3] << 24;
            }
            return f;
        }
    }
}
