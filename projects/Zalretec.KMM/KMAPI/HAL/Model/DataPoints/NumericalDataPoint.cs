/*
 * Adds scaling to integer data points: the parsed value is converted to double, multiplied by
 * Factor and passed through the formula extension.
 */
using Zalretec.Formulator;
using System;

namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public abstract class NumericalDataPoint<T> : DataPoint<T> where T : struct
    {
        public NumericalDataPoint(float? factor, string formula)
        {
            Factor = factor ?? 1.0;
            Formula = formula;
        }

        public double GetFormatedValue()
        {
            double result = double.NaN;
            // Any failure in conversion or formula leaves the result as NaN instead of throwing; a
            // raw 25 with factor 0.1 becomes 2.5 before the formula is applied.
            try
            {
                result = Convert.ToDouble(this.GetParsedValue());
                result = (result * Factor).ApplyFormula(Formula);
            }
            catch (Exception) { }

            return result;
        }

    }
}
