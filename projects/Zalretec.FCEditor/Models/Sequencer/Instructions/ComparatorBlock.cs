/*
 * Turns a tree of comparisons into one C condition string. A block's Input is either a string
 * operand or another ComparatorBlock, and PrintConditionInC recurses through the nested blocks.
 * Each level joins the inner condition with && to a new comparison against the inner block's own
 * Input. Printing a nested block also replaces its Input with the inner block's Input, so a second
 * call on the same object does not print the first result again.
 */
using Zalretec.FCEditor.Enumerations;

namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

public class ComparatorBlock
{
    public object Input { get; set; }
    public CompareMode Mode { get; set; }
    public string CompareValue { get; set; }

    public string PrintConditionInC()
    {
        string conditionInC = string.Empty;

        // Check if we have an input string object
        if (Input is string) {
            // Simple case: Input "speed", Mode GreaterThan and CompareValue "10" give "speed >
            // 10". A Mode outside the five listed adds no operator.
            conditionInC = Input as string;
            switch (Mode) {
                case CompareMode.SmallerThan:
                    conditionInC += " < ";
                    break;

                case CompareMode.SmallerOrEqual:
                    conditionInC += " <= ";
                    break;

                case CompareMode.Equal:
                    conditionInC += " == ";
                    break;

                case CompareMode.GreaterOrEqual:
                    conditionInC += " >= ";
                    break;

                case CompareMode.GreaterThan:
                    conditionInC += " > ";
                    break;
            }

            return conditionInC + CompareValue;
        }

        // Check if we have a comparator object
        if (Input is ComparatorBlock comparatorBlock) {
            // The recursive call runs before comparatorBlock.Input is read, so {1} sees the Input
            // that call left behind. If the inner block prints "a < 5" and this block has Mode
            // GreaterThan and CompareValue 1, the result is "(a < 5) && (a  > 1)", with two spaces
            // because the format ends in a space.
            conditionInC = string.Format("({0}) && ({1} ", comparatorBlock.PrintConditionInC(), comparatorBlock.Input);

            switch (Mode) {
                case CompareMode.SmallerThan:
                    conditionInC += " < ";
                    break;

                case CompareMode.SmallerOrEqual:
                    conditionInC += " <= ";
                    break;

                case CompareMode.Equal:
                    conditionInC += " == ";
                    break;

                case CompareMode.GreaterOrEqual:
                    conditionInC += " >= ";
                    break;

                case CompareMode.GreaterThan:
                    conditionInC += " > ";
                    break;
            }

            // Takes over the inner block's already flattened Input in place of the nested block.
            Input = comparatorBlock.Input;
            return conditionInC + CompareValue + ")";
        }

        // Any other Input, including null, yields an empty string.
        return conditionInC;
    }
}
