namespace Zalretec.FCEditor.Enumerations
{
    /// <summary>
    /// State of a digital output for "Do Dout" instruction.
    /// </summary>
    public enum DigitalOutputState
    {
        /// <summary>
        /// Keep this output unchanged.
        /// </summary>
        Keep,
        /// <summary>
        /// Reset this output.
        /// </summary>
        Reset,
        /// <summary>
        /// Set this output.
        /// </summary>
        Set,
        /// <summary>
        /// Toggle this output.
        /// </summary>
        Toggle
    }
}
