namespace Zalretec.FCEditor.Models.Sequencer
{
    /// <summary>
    /// Two values, e.g. the start and end index of an instruction's parameters.
    /// </summary>
    public class Couple<T1, T2>
    {
        /// <summary>
        /// The first value.
        /// </summary>
        public T1 First { get; }

        /// <summary>
        /// The last value.
        /// </summary>
        public T2 Last { get; }

        /// <summary>
        /// Creates the couple.
        /// </summary>
        public Couple(T1 first, T2 last)
        {
            // Both values are fixed here; there are no setters, so a different pair needs a new
            // instance.
            First = first;
            Last = last;
        }
    }
}
