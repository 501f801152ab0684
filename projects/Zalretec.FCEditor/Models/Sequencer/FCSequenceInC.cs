using Zalretec.KM.Framework.Sequencer;

namespace Zalretec.FCEditor.Models.Sequencer
{
    /// <summary>
    /// A sequence made by the flow-chart editor: the C functions written by the <see cref="Sequencer"/>.
    /// </summary>
    public class FCSequenceInC : SequenceInC
    {
    }
}
