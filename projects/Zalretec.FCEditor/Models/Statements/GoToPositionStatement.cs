using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Models.Statements;

/// <summary>
/// Moves to a position (<c>goToPos(position,mode,speed,tolerance,wait time)</c>).
/// </summary>
public class GoToPositionStatement : FlowStatement
{
    /// <summary>
    /// A number, <c>AnalogInput</c> or <c>convert(...)</c>.
    /// </summary>
    public ITypedExpression<string> Position { get; set; }

    /// <summary>
    /// The positioning mode.
    /// </summary>
    public ITypedExpression<int> Mode { get; set; }

    /// <summary>
    /// The speed limit [%].
    /// </summary>
    public ITypedExpression<int> Speed { get; set; }

    /// <summary>
    /// The tolerance of the target position.
    /// </summary>
    public ITypedExpression<int> PositionTolerance { get; set; }

    /// <summary>
    /// The longest time to wait for the position [ms].
    /// </summary>
    public ITypedExpression<int> MaximumWaitTime { get; set; }

    /// <inheritdoc/>
    protected override string CompileLine(CompilerContext context) => $"goToPos({Position.Compile(context)},{Mode.Compile(context)},{Speed.Compile(context)},{PositionTolerance.Compile(context)},{MaximumWaitTime.Compile(context)})";
}
