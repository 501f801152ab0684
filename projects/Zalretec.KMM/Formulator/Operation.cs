/*
 * Operator kinds produced by tokenizing and folded by precedence during evaluation.
 */
namespace Zalretec.Formulator
{
    public enum Operation
    {
        Addition,
        Subtraction,
        Multiplication,
        Division,
        And,
        Or,
        Potenzial
    }
}
