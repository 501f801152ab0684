/*
 * A pair of public, mutable bounds, with T restricted to value types.
 */
namespace Zalretec.KMM.UI.WPF.Models
{
    public struct MinMaxRange<T> where T : struct
    {
        public T Minimum;

        public T Maximum;
    }
}
