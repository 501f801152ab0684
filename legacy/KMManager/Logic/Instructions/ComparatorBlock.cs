/*
 * Builds the C boolean expression text for a comparison. A string Input is compared directly with
 * CompareValue. A nested ComparatorBlock Input is printed recursively, then joined by && with a
 * second comparison on the inner block's own Input. Other or null Input yields an empty string.
 * ConditionInstruction places the result inside an if.
 */
using Zalretec.KMManager.Model;

namespace Zalretec.KMManager.Logic.Instructions
{
    public class ComparatorBlock
    {
        public object Input { get; set; }
        public CompareMode Mode { get; set; }
        public string CompareValue { get; set; }

        public string PrintConditionInC()
        {
            // Input is digital
            if (Input is string input)
            {
                // Any Mode outside these five cases adds no operator, so input and CompareValue
                // are simply concatenated.
                switch (Mode)
                {
                    case CompareMode.IsLessThan:
                        input += " < ";
                        break;
                    case CompareMode.IsLessThanEqual:
                        input += " <= ";
                        break;
                    case CompareMode.IsEqual:
                        input += " == ";
                        break;
                    case CompareMode.IsGreaterThanEqual:
                        input += " >= ";
                        break;
                    case CompareMode.IsGreaterThan:
                        input += " > ";
                        break;
                }

                return input + CompareValue;
            }

            // Input is analog
            else if(Input is ComparatorBlock analogInput)
            {
                // Example: inner Input "a", IsGreaterThan, "500" gives "a > 500". Outer
                // IsGreaterThan, "10" then gives "(a > 500) && (a  > 10)", with both sides testing
                // the inner input.
                var condition = $"({analogInput.PrintConditionInC()}) && ({analogInput.Input} ";

                switch (Mode)
                {
                    case CompareMode.IsLessThan:
                        condition += " < ";
                        break;
                    case CompareMode.IsLessThanEqual:
                        condition += " <= ";
                        break;
                    case CompareMode.IsEqual:
                        condition += " == ";
                        break;
                    case CompareMode.IsGreaterThanEqual:
                        condition += " >= ";
                        break;
                    case CompareMode.IsGreaterThan:
                        condition += " > ";
                        break;
                }

                // This overwrites Input with the inner block's Input, so any later call on this
                // block takes the branch chosen by that value's type.
                Input = analogInput.Input;
                return condition + CompareValue + ")";
            }

            // Input is empty
            return string.Empty;
        }
    }
}
