/*
 * Reads the first raw byte as an unsigned value from 0 to 255, or 0 when the raw array is empty;
 * scaling happens only in GetFormatedValue.
 */
namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class UByteDataPoint : NumericalDataPoint<byte>
    {
        public override byte Size
        {
            get { return 1; }
        }

        public UByteDataPoint(float? factor, string formula) : base(factor, formula) { }

        public override byte GetParsedValue()
        {
            int result;

            if (RawValue.Length < 1) result = 0;
            else result = RawValue[0];

            return (byte)result;
        }
    }
}
