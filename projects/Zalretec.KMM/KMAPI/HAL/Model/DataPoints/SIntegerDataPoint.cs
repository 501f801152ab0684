/*
 * Decodes up to four little-endian bytes into a signed int and treats absent bytes as zero, so
 * {0x01, 0x02} gives 513.
 */
namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class SIntegerDataPoint : NumericalDataPoint<int>
    {
        public override byte Size
        {
            get { return 4; }
        }

        public SIntegerDataPoint(float? factor, string formula) : base(factor, formula) { }

        public override int GetParsedValue()
        {
            int result = 0;

            if (RawValue.Length >= 1) result = RawValue[0];
            if (RawValue.Length >= 2) result += RawValue[1] << 8;
            if (RawValue.Length >= 3) result += RawValue[2] << 16;
            // A top byte of 0x80 or more sets the sign bit, so {0, 0, 0, 0x80} gives int.MinValue.
            if (RawValue.Length >= 4) result += RawValue[3] << 24;

            return result;
        }
    }
}
