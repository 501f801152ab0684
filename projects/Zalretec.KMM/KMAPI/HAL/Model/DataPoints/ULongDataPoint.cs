/*
 * Unsigned 64-bit data point that builds its value from up to eight raw bytes, taking the least
 * significant byte first.
 */
namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class ULongDataPoint : NumericalDataPoint<ulong>
    {
        public override byte Size { get { return 8; } }

        public ULongDataPoint(float? factor, string formula) : base(factor, formula)
        {
        }

        public override ulong GetParsedValue()
        {
            // Each byte present adds its value shifted left by eight times its position, so {0x01,
            // 0x00, 0x02} gives 0x020001. Missing high bytes stay zero.
            ulong f = 0;
            // von niederwertigstem Byte aufwärts bis zu max. 8 mal (für 64 Bit)
            if (this.RawValue.Length >= 1)
            {
                f = RawValue[0];
            }
            if (this.RawValue.Length >= 2)
            {
                f += (ulong)RawValue[1] << 8;
            }
            if (this.RawValue.Length >= 3)
            {
                f += (ulong)RawValue[2] << 16;
            }
            if (this.RawValue.Length >= 4)
            {
                f += (ulong)RawValue[3] << 24;
            }
            if (this.RawValue.Length >= 5)
            {
                // Each byte is cast to ulong before it is shifted, because shifting an int by 32
                // or more would wrap the shift count.
                f += (ulong)RawValue[4] << 32;
            }
            if (this.RawValue.Length >= 6)
            {
                f += (ulong)RawValue[5] << 40;
            }
            if (this.RawValue.Length >= 7)
            {
                f += (ulong)RawValue[6] << 48;
            }
            if (this.RawValue.Length >= 8)
            {
                // Bytes past the eighth are ignored.
                f += (ulong)RawValue[7] << 56;
            }
            return f;
        }
    }
}
