using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Models.Statements;

/// <summary>
/// Changes a drive setting (<c>set(id,value)</c>): torques, acceleration, deceleration.
/// </summary>
public class ParametrizationStatement : FlowStatement
{
    /// <summary>
    /// The setting, a <see cref="Enumerations.MotorConfigParameterEnum"/> value.
    /// </summary>
    public ITypedExpression<int> ParamID { get; set; }

    /// <summary>
    /// The new value [%].
    /// </summary>
    public ITypedExpression<int> Value { get; set; }

    /// <inheritdoc/>
    protected override string CompileLine(CompilerContext context) => $"set({ParamID.Compile(context)},{Value.Compile(context)})";
}
