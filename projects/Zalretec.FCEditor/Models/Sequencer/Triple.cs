namespace Zalretec.FCEditor.Models.Sequencer
{
    /// <summary>
    /// The three parameters of a comparison: input, mode and compare value.
    /// </summary>
    public class Triple<T1, T2, T3>
    {
        /// <summary>
        /// The value compared.
        /// </summary>
        public T1 Input { get; }

        /// <summary>
        /// The comparison (a <see cref="Enumerations.CompareMode"/> name).
        /// </summary>
        public T2 Mode { get; }

        /// <summary>
        /// The value compared with.
        /// </summary>
        public T3 CompareValue { get; }

        /// <summary>
        /// Creates the triple.
        /// </summary>
        public Triple(T1 input, T2 mode, T3 compareValue)
        {
            // The values are set only here and the properties have no setters, so a triple never
            // changes after it is created.
            Input = input;
            Mode = mode;
            CompareValue = compareValue;
        }
    }
}
