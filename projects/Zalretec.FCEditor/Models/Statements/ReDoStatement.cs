using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Models.Statements;

/// <summary>
/// Starts the sequence again (<c>redo</c>).
/// </summary>
public class ReDoStatement : IStatement
{
    /// <inheritdoc/>
    public string Compile(CompilerContext context) => "redo\n";
}
