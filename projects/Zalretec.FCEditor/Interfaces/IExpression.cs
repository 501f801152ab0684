using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Interfaces
{
    /// <summary>
    /// Represents an Expression of the FreeControl language.
    /// </summary>
    public interface IExpression
    {
        /// <summary>
        /// Returns the compiled version of the expression.
        /// </summary>
        /// <param name="context">The context in which the expression is being evaluated.</param>
        /// <returns>A string containing the FreeControl code of the expression.</returns>
        string Compile(CompilerContext context);
    }
}
