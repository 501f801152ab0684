namespace Zalretec.FCEditor.Enumerations
{
    /// <summary>
    /// State of a digital inputs for "If DIN GOTO" instruction.
    /// </summary>
    public enum DigitalInputState
    {
        /// <summary>
        /// Ignore state of this input.
        /// </summary>
        Ignore,
        /// <summary>
        /// Continue executing, if this input is low.
        /// </summary>
        Low,
        /// <summary>
        /// Continue executing, if this input is high.
        /// </summary>
        High,
        /// <summary>
        /// Continue executing if this input is rising.
        /// </summary>
        Rising,
        /// <summary>
        /// Continue executing if this input is falling.
        /// </summary>
        Falling
    }
}
