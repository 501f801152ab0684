using Zalretec.FCEditor.Models.Compiler;

namespace Zalretec.FCEditor.Interfaces
{
    /// <summary>
    /// Represents a statement defining a FreeControl variable.
    /// </summary>
    public interface IVariableDefinition : IStatement
    {
        /// <summary>
        /// The variable defined by this statement.
        /// </summary>
        string VariableName { get; }
    }
}
