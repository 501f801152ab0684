namespace Zalretec.FCEditor.Interfaces
{
    /// <summary>
    /// Marks a ViewModel as an enumerated element.
    /// </summary>
    internal interface IEnumeratedViewModel
    {
        /// <summary>
        /// The user facing identifier.
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// The unique identifier (e.g subroutine ID).
        /// </summary>
        uint ID { get; set;  }
    }
}
