namespace Zalretec.FCEditor.Enumerations
{
    /// <summary>
    /// Determines the movement mode of an Instruction. (GoToPos)
    /// </summary>
    public enum GoToPosMode
    {
        /// <summary>
        /// Absolute position in Microsteps.
        /// </summary>
        eGOTO_ustps,
        /// <summary>
        /// Absolute angle in 1/1,000 of a degree.
        /// </summary>
        eGOTO_um_01deg,
        /// <summary>
        /// Relative position in Microsteps.
        /// </summary>
        eGOTO_ustps_Relative
    }
}
