using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Models.Statements;

/// <summary>
/// Searches the home position (<c>homing(mode,speed,input or torque,timeout)</c>).
/// </summary>
public class HomingStatement : FlowStatement
{
    /// <summary>
    /// The <see cref="Enumerations.HomingMode"/>.
    /// </summary>
    public ITypedExpression<int> Mode { get; set; }

    /// <summary>
    /// The speed [RPM].
    /// </summary>
    public ITypedExpression<int> Speed { get; set; }

    /// <summary>
    /// The sensor input, or the torque [%] when homing on stall.
    /// </summary>
    public ITypedExpression<int> DigInputOrTorque { get; set; }

    /// <summary>
    /// The time after which homing stops [ms].
    /// </summary>
    public ITypedExpression<int> TimeoutMs { get; set; }

    /// <inheritdoc/>
    protected override string CompileLine(CompilerContext context) => $"homing({Mode.Compile(context)},{Speed.Compile(context)},{DigInputOrTorque.Compile(context)},{TimeoutMs.Compile(context)})";
}
