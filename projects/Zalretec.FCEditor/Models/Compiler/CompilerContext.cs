using System.Collections.Generic;

namespace Zalretec.FCEditor.Models.Compiler;

/// <summary>
/// The state of one compilation of a statement tree into FreeControl text.
/// </summary>
public class CompilerContext
{
    #region Properties

    /// <summary>
    /// The statements being compiled, innermost on top. After a <see cref="Error.CompilerException"/> it shows where the problem is.
    /// </summary>
    public Stack<ScopeDefinition> VariablesScopesStack { get; } = new Stack<ScopeDefinition>();

    #endregion Properties
}

/// <summary>
/// One entry of <see cref="CompilerContext.VariablesScopesStack"/>.
/// </summary>
public class ScopeDefinition
{
    /// <summary>
    /// The user facing name of the statement.
    /// </summary>
    public string Identifier { get; }

    /// <summary>
    /// Creates a scope for the named statement.
    /// </summary>
    /// <param name="identifier">The user facing name of the statement.</param>
    public ScopeDefinition(string identifier)
    {
        // Stored without checks, so a null or empty identifier appears unchanged when the stack is
        // read to show where compilation stopped.
        Identifier = identifier;
    }
}
