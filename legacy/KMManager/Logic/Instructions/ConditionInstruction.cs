using Zalretec.KMManager.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.KMManager.Logic.Instructions
{
    /// <summary>
    /// One step that tests a condition. When it holds the step advances; otherwise it jumps past
    /// the true branch. Condition is either a ComparatorBlock or a List&lt;DigitalInputState&gt;.
    /// </summary>
    public class ConditionInstruction : Instruction
    {
        private byte _InputSetMask;
        private byte _InputAdaptedMask;
        private byte _FlankSetMask;
        private bool _IsFlankInstruction;

        public override int NumOfCases => 1;
        public object Condition { get; }
        
        // Count all false steps 
        public int FalseCounter { get; private set; }

        public ConditionInstruction(object condition)
        {
            Condition = condition;
        }

        /// <summary>
        /// Element i of the list controls bit i. Example: [Active, Low, Inactive] gives set mask
        /// 0x05, compare mask 0x05 and flank mask 0x01. An empty list gives 0x00 masks, so the test
        /// is always true.
        /// </summary>
        private string DefineNeededMasks()
        {
            // Digital condition
            if (Condition is List<DigitalInputState> digitalConditionAsList)
            {
                string inputMask = string.Empty;
                string inputSetMask = string.Empty;
                string flankMask = string.Empty;

                for (int i = 0; i < digitalConditionAsList.Count; i++)
                {
                    // Input mask has to be defined as first (first bit in variable)! 
                    // So always add bigger values to the front of the mask
                    inputSetMask = (digitalConditionAsList[i] == DigitalInputState.Low ? "0" : "1") + inputSetMask;
                    // Only Inactive and Active expect the bit to be 1; Deactive expects 0 and Low
                    // is masked out.
                    inputMask = (digitalConditionAsList[i] == DigitalInputState.Inactive || digitalConditionAsList[i] == DigitalInputState.Active ? "1" : "0") + inputMask;

                    if(digitalConditionAsList[i] == DigitalInputState.Active || digitalConditionAsList[i] == DigitalInputState.Deactive)
                    {
                        flankMask = "1" + flankMask;
                        _IsFlankInstruction = true;
                    }
                    else
                    {
                        flankMask = "0" + flankMask;
                    }
                }

                // Least significant values have to move to left side!
                // Mask is always for all six inputs -> add according zeros to the front
                _InputSetMask = Convert.ToByte($"000{inputSetMask}", 2);
                // The leading zeros do not change the value. More than eight entries with an upper
                // bit set overflow Convert.ToByte.
                _InputAdaptedMask = Convert.ToByte($"000{inputMask}", 2);
                _FlankSetMask = Convert.ToByte($"000{flankMask}", 2);

                // Sample [if ((stAppCSPS.SPSUserVar.u8_Din.ucAllBits & 0x1B) == 0x08)]
                if (_IsFlankInstruction)
                {
                    // The flank form also needs a flagged bit in the change register; one changed
                    // input among the flank bits is enough.
                    return $"if (((stAppCSPS.SPSUserVar.u8_Din.ucAllBits & 0x{_InputSetMask:X2}) == 0x{_InputAdaptedMask:X2}) && (stAppCSPS.SPSUserVar.u8_DinChange.ucAllBits & 0x{_FlankSetMask:X2}))";
                }
                return $"if ((stAppCSPS.SPSUserVar.u8_Din.ucAllBits & 0x{_InputSetMask:X2}) == 0x{_InputAdaptedMask:X2})";
            }

            return string.Empty;
        }

        /// <summary>
        /// Must run before PrintInC, because the false jump skips this step plus every case of the
        /// true branch. Example: a true branch of Rotate (1) and GoToPos (2) gives 4, so with
        /// stepCounter 10 the else writes 14.
        /// </summary>
        public void CalculateCounters(List<Instruction> trueInstructions)
        {
            FalseCounter = trueInstructions.Sum(x => x.NumOfCases) + 1;
        }

        public override List<List<string>> PrintInC(ref int stepCounter)
        {
            // If Condition is neither type, the result holds a single null list.
            List<string> print = null;

            // Analog condition: values are calculated in atomic writes, read zero based values
            // Sample:  if ((stAppCSPS.SPSUserVar.KxxFlexUser.K50.s16_CurrVelleft > 500) && (stAppCSPS.SPSUserVar.KxxFlexUser.K50.s16_CurrVelright > 10))
            if (Condition is ComparatorBlock analogComparison)
            {
                print = new List<string>
                {
                    $"if ({analogComparison.PrintConditionInC()})",
                    "{",
                    $"\t{_STEP_CHAIN_0_VAR_NAME}++;",
                    "}",
                    "else",
                    "{",
                    $"\t{_STEP_CHAIN_0_VAR_NAME} = {stepCounter + FalseCounter};",
                    "}",
                };
            }

            // Digital condition: Inputs are ored together, every input has own bit > uint8
            // Sample: if ((stAppCSPS.SPSUserVar.u8_Din.ucAllBits & 0x01) == 0x00)
            else if(Condition is List<DigitalInputState> digitalConditionAsList)
            {
                string digitalCondition = DefineNeededMasks();

                print = new List<string>
                {
                    $"{digitalCondition ?? ""}",
                    "{",
                    $"\t{_STEP_CHAIN_0_VAR_NAME}++;",
                    "}",
                    "else",
                    "{",
                    $"\t{_STEP_CHAIN_0_VAR_NAME} = {stepCounter + FalseCounter};",
                    "}",
                };
            }

            return  new List<List<string>> { print };
        }

        /// <summary>
        /// Prints only flank condition for a frame
        /// </summary>
        /// <returns></returns>
        public List<string> PrintInCFlankCondition(ref int stepCounter)
        {
            // Returns an empty list unless the condition has an Active or Deactive entry. When the
            // condition holds, the step is set to stepCounter.
            List<string> print = new List<string>();

            // Print only digital conditions
            if (Condition is List<DigitalInputState> digitalConditionAsList)
            {
                // Print only if a change is defined
                if(digitalConditionAsList.Contains(DigitalInputState.Deactive) || digitalConditionAsList.Contains(DigitalInputState.Active))
                {
                    string digitalCondition = DefineNeededMasks();

                    print.Add($"{digitalCondition ?? ""}");
                    print.Add("{");
                    print.Add($"\t{_STEP_CHAIN_0_VAR_NAME} = {stepCounter};");
                    print.Add("}");
                }
            }

            return print;
        }
    }
}
