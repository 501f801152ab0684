using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Models.Statements;

/// <summary>
/// Ends the initialization (<c>exit</c>).
/// </summary>
public class ExitStatement : IStatement
{
    /// <inheritdoc/>
    public string Compile(CompilerContext context) => "exit\n";
}
