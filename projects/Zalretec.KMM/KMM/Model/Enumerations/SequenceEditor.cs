/*
 * Sequence editor kinds: CEditor is 0, FlowChartEditor is 1.
 */
namespace Zalretec.KMM.Model.Enumerations
{
    public enum SequenceEditor
    {
        CEditor = 0x00,
        FlowChartEditor = 0x01
    }
}
