using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Models.Statements;

/// <summary>
/// Sets the digital outputs (<c>DO(out1,out2)</c>).
/// </summary>
public class DigitalOutputsStatement : FlowStatement
{
    /// <summary>
    /// The <see cref="Enumerations.DigitalOutputState"/> of output 1.
    /// </summary>
    public ITypedExpression<int> DigOut1 { get; set; }

    /// <summary>
    /// The <see cref="Enumerations.DigitalOutputState"/> of output 2.
    /// </summary>
    public ITypedExpression<int> DigOut2 { get; set; }

    /// <inheritdoc/>
    protected override string CompileLine(CompilerContext context) => $"DO({DigOut1.Compile(context)},{DigOut2.Compile(context)})";
}
