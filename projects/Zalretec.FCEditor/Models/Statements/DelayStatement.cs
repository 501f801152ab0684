using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Models.Statements;

/// <summary>
/// Waits (<c>delay(ms)</c>).
/// </summary>
public class DelayStatement : FlowStatement
{
    /// <summary>
    /// The time to wait [ms].
    /// </summary>
    public ITypedExpression<int> Interval { get; set; }

    /// <inheritdoc/>
    protected override string CompileLine(CompilerContext context) => $"delay({Interval.Compile(context)})";
}
