namespace Zalretec.FCEditor.Interfaces
{
    /// <summary>
    /// Represents an expression with a CLR value.
    /// </summary>
    /// <typeparam name="T">The type of the CLR value.</typeparam>
    public interface ITypedExpression<T> : IExpression
    {
        /// <summary>
        /// The expressions backing value.
        /// </summary>
        T Value { get; set; }
    }
}
