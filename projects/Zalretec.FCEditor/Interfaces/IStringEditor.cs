namespace Zalretec.FCEditor.Interfaces
{
    /// <summary>
    /// Represents an expression of type <see cref="string"/>.
    /// </summary>
    internal interface IStringEditor
    {
        /// <summary>
        /// Sets a new value to the Expression.
        /// </summary>
        /// <param name="value">The new value.</param>
        void SetValue(string value);
    }
}
