namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

/// <summary>
/// Marks an instruction that ends a block (redo, exit).
/// </summary>
public interface ITerminatorInstruction
{
}
