namespace Zalretec.FCEditor.Models.Sequencer
{
    /// <summary>
    /// The parts of a flow-chart sequence, in the order of the codes given to <see cref="Sequencer.CompileSequence"/>.
    /// </summary>
    public enum SequenceFunction
    {
        /// <summary>
        /// Runs once at start; ends with exit.
        /// </summary>
        Init = 0,
        /// <summary>
        /// Runs over and over; ends with redo.
        /// </summary>
        Sequence = 1,
        /// <summary>
        /// Runs on an error; ends with exit.
        /// </summary>
        Error = 2
    }
}
