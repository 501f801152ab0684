using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Interfaces
{
    /// <summary>
    /// Represents a statement in a FreeControl program.
    /// </summary>
    public interface IStatement
    {
        /// <summary>
        /// Returns the compiled version of the statement.
        /// </summary>
        /// <param name="context">The context in which the statement is being evaluated.</param>
        /// <returns>A string containing the FreeControl code of the expression.</returns>
        string Compile(CompilerContext context);
    }
}
