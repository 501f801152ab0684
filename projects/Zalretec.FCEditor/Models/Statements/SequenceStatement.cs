using System.Collections.Generic;
using System.Linq;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Models.Statements;

/// <summary>
/// The statements connected to one flow output, compiled one after the other.
/// </summary>
public class SequenceStatement : IStatement
{
    private readonly List<IStatement> _Statements;

    /// <summary>
    /// Creates the sequence of the given statements.
    /// </summary>
    /// <param name="statements">The connected statements.</param>
    public SequenceStatement(IEnumerable<IStatement> statements)
    {
        // ToList copies the statements once, so later changes to the given enumerable do not
        // change what compiles.
        _Statements = statements.ToList();
    }

    /// <inheritdoc/>
    public string Compile(CompilerContext context) => string.Concat(_Statements.Select(statement => statement.Compile(context)));
}
