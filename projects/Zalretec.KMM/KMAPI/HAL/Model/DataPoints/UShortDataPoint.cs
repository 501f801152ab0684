/*
 * Unsigned 16-bit data point that builds its value from at most two raw bytes, taking the least
 * significant byte first.
 */
namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class UShortDataPoint : NumericalDataPoint<ushort>
    {
        public override byte Size { get { return 2; } }

        public UShortDataPoint(float? factor, string formula) : base(factor, formula)
        {
        }

        public override ushort GetParsedValue()
        {
            ushort f = 0;
            // von niederwertigstem Byte aufwärts bis zu 2 mal (für 16 Bit)
            if (this.RawValue.Length >= 1)
            {
                f = RawValue[0];
            }
            if (this.RawValue.Length >= 2)
            {
                // The shift is done in int and then cast back. A byte shifted left by 8 is at most
                // 0xFF00, so it fits: {0xCD, 0xAB} gives 0xABCD.
                f += (ushort)(RawValue[1] << 8);
            }
            return f;
        }
    }
}
