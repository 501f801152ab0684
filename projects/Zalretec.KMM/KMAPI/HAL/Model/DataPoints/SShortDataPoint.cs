/*
 * Decodes up to two little-endian bytes into a signed short, giving zero when they are absent.
 */
namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class SShortDataPoint : NumericalDataPoint<short>
    {
        public override byte Size
        {
            get { return 2; }
        }

        public SShortDataPoint(float? factor, string formula) : base(factor, formula) { }

        public override short GetParsedValue()
        {
            short result = 0;

            if (RawValue.Length >= 1) result = RawValue[0];
            // The shifted high byte is cast to short first, so {0xFF, 0xFF} adds -256 to 255 and
            // gives -1.
            if (RawValue.Length >= 2) result += (short)(RawValue[1] << 8);

            return result;
        }
    }
}
