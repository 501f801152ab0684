using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Models.Statements;

/// <summary>
/// Turns the motor at a speed (<c>rotate(speed)</c>).
/// </summary>
public class RotateStatement : FlowStatement
{
    /// <summary>
    /// A number [RPM], <c>AnalogInput</c> or <c>convert(...)</c>.
    /// </summary>
    public ITypedExpression<string> Velocity { get; set; }

    /// <inheritdoc/>
    protected override string CompileLine(CompilerContext context) => $"rotate({Velocity.Compile(context)})";
}
