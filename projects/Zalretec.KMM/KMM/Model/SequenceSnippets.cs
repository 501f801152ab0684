/*
 * Holds text parts used in sequence compilation for a device. AnalogInputValue stays null until it
 * is set.
 */
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.Model.Devices;

namespace Zalretec.KMM.Model
{
    public class SequenceSnippets
    {
        #region Constructors
        public SequenceSnippets() { }
        #endregion

        #region Properties
        public string AnalogInputValue { get; set; }

        #endregion
    }
}
