using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Models.Literals;

/// <summary>
/// A text expression, e.g. <c>AnalogInput</c>, <c>DI(1,0,0,0,0)</c> or <c>compare(...)</c>.
/// </summary>
public class StringLiteral : ITypedExpression<string>
{
    /// <inheritdoc/>
    public string Value { get; set; }

    /// <inheritdoc/>
    public string Compile(CompilerContext context) => Value ?? string.Empty;
}
