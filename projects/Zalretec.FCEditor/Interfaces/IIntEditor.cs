namespace Zalretec.FCEditor.Interfaces
{
    /// <summary>
    /// Represents an expression evaluating to an integer.
    /// </summary>
    internal interface IIntEditor
    {
        /// <summary>
        /// Sets a new Value for the Expression.
        /// </summary>
        /// <param name="value">The new Value.</param>
        void SetValue(int value);
    }
}
