/*
 * Reads one byte as a signed value, so 0xFF gives -1, and an empty raw array gives 0; Factor and
 * Formula apply only through GetFormatedValue.
 */
namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class SByteDataPoint : NumericalDataPoint<sbyte>
    {
        public override byte Size
        {
            get { return 1; }
        }

        public SByteDataPoint(float? factor, string formula) : base(factor, formula) { }

        public override sbyte GetParsedValue()
        {
            int result;

            if (RawValue.Length < 1) result = 0;
            else result = (sbyte)RawValue[0];

            return (sbyte)result;
        }
    }
}
