using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Models.Statements;

/// <summary>
/// Takes the current position as zero (<c>zeroPosition()</c>).
/// </summary>
public class SetPositionToZeroStatement : FlowStatement
{
    /// <inheritdoc/>
    protected override string CompileLine(CompilerContext context) => "zeroPosition()";
}
