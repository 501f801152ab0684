/*
 * Decodes up to eight little-endian bytes into a signed long and treats absent high bytes as zero.
 */
namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class SLongDataPoint : NumericalDataPoint<long>
    {
        public override byte Size
        {
            get { return 8; }
        }

        public SLongDataPoint(float? factor, string formula) : base(factor, formula) { }

        public override long GetParsedValue()
        {
            long result = 0;

            if (RawValue.Length >= 1) result = RawValue[0];
            // Each byte is widened to long before shifting, because an int shift by 32 or more
            // wraps its count and would put the byte in the wrong place; {0, 0, 0, 0, 1} gives
            // 4294967296.
            if (RawValue.Length >= 2) result += (long)RawValue[1] << 8;
            if (RawValue.Length >= 3) result += (long)RawValue[2] << 16;
            if (RawValue.Length >= 4) result += (long)RawValue[3] << 24;
            if (RawValue.Length >= 5) result += (long)RawValue[4] << 32;
            if (RawValue.Length >= 6) result += (long)RawValue[5] << 40;
            if (RawValue.Length >= 7) result += (long)RawValue[6] << 48;
            if (RawValue.Length >= 8) result += (long)RawValue[7] << 56;

            return result;
        }
    }
}
