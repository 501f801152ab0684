namespace Zalretec.KMM.Model.Serial
{
    /// <summary>
    /// Sub-commands of the converter's extended write command ("Wx#0D#XL1[$command]#XL4[$data32]#CK"),
    /// given as its first parameter.
    /// </summary>
    public enum SubCommands : byte
    {
        /// <summary>
        /// Writes the device control register (bit 0: answer like the older converter firmware).
        /// </summary>
        BackwardCompatibility = 0x01,
    }
}
