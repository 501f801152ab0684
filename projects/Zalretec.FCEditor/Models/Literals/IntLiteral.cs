using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Models.Literals;

/// <summary>
/// An integer constant, e.g. the value of an editor.
/// </summary>
public class IntLiteral : ITypedExpression<int>
{
    /// <inheritdoc/>
    public int Value { get; set; }

    /// <inheritdoc/>
    public string Compile(CompilerContext context) => Value.ToString();
}
