using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Models.Statements;

/// <summary>
/// A statement of one FreeControl line, followed by the statements of the next node.
/// </summary>
public abstract class FlowStatement : IStatement
{
    /// <summary>
    /// The statements that follow (the node connected to "Out").
    /// </summary>
    public IStatement Flow { get; set; }

    /// <summary>
    /// Returns the FreeControl line of this statement, without line break.
    /// </summary>
    /// <param name="context">The context in which the statement is being evaluated.</param>
    protected abstract string CompileLine(CompilerContext context);

    /// <inheritdoc/>
    public string Compile(CompilerContext context) => CompileLine(context) + "\n" + (Flow?.Compile(context) ?? string.Empty);
}
