using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;
using Zalretec.FCEditor.Models.Compiler.Error;

namespace Zalretec.FCEditor.Models.Statements;

/// <summary>
/// Branches on a digital input block or a comparison: <c>if(...)</c>, true flow, <c>else</c>, false flow, <c>endif</c>.
/// </summary>
public class ConditionStatement : IStatement
{
    /// <summary>
    /// <c>DI(...)</c> or <c>compare(...)</c>.
    /// </summary>
    public ITypedExpression<string> Condition { get; set; }

    /// <summary>
    /// The statements run when the condition is met.
    /// </summary>
    public IStatement TrueFlow { get; set; }

    /// <summary>
    /// The statements run when the condition is not met.
    /// </summary>
    public IStatement FalseFlow { get; set; }

    /// <inheritdoc/>
    public string Compile(CompilerContext context)
    {
        // The scope is pushed before the condition compiles. If that throws, the scope stays on
        // the stack and shows up in the error report.
        context.VariablesScopesStack.Push(new ScopeDefinition("Condition"));
        string condition = Condition?.Compile(context);
        if (string.IsNullOrEmpty(condition))
        {
            throw new CompilerException("The condition has no input.");
        }
        // The scope is popped before the flows compile, so their scopes are not nested under
        // "Condition".
        context.VariablesScopesStack.Pop();

        // A null flow adds nothing and leaves an empty branch between the keywords.
        return $"if({condition})\n" + TrueFlow?.Compile(context) + "else\n" + FalseFlow?.Compile(context) + "endif\n";
    }
}
