/*
 * Emits the C for a branch step in the step chain. The condition is either a ComparatorBlock,
 * printed as an if on its expression, or a list of digital input states, which is turned into bit
 * masks over the digital input byte. When the condition is true the chain advances one case. When
 * it is false the chain jumps ahead by FalseCounter, which CalculateCounters has to set from the
 * true-branch instructions before PrintInC runs.
 */
using Zalretec.FCEditor.Enumerations;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

public class ConditionInstruction : Instruction
{
    /// <summary>
    /// Refilled by DefineNeededMasks: the first mask marks inputs that are not Ignore, the second
    /// the bits expected high, and the flank mask the inputs that must have changed.
    /// </summary>
    private byte _InputSetMask;
    private byte _InputAdaptedMask;
    private byte _FlankSetMask;
    /// <summary>
    /// Set as soon as a Rising or Falling state is seen and never cleared afterwards, so it stays
    /// set across later calls.
    /// </summary>
    private bool _IsFlankInstruction = false;

    public override int NumOfCases => 1;

    public object Condition { get; }
    public int FalseCounter { get; private set; }

    public ConditionInstruction(object condition)
    {
        Condition = condition;
    }

    /// <summary>
    /// Each state is prepended, so list index i becomes bit i. For [High, Ignore, Falling] the
    /// strings are "101", "001" and "100", which give the masks 0x05, 0x01 and 0x04.
    /// </summary>
    private string DefineNeededMasks()
    {
        if (Condition is List<DigitalInputState> conditions) {
            var setMask = string.Empty;
            var all = string.Empty;
            var flankMask = string.Empty;

            for (int i = 0; i < conditions.Count; i++) {
                all = (conditions[i] == DigitalInputState.Ignore ? "0" : "1") + all;
                setMask = (conditions[i] == DigitalInputState.High || conditions[i] == DigitalInputState.Rising ? "1" : "0") + setMask;

                if (conditions[i] == DigitalInputState.Rising || conditions[i] == DigitalInputState.Falling) {
                    flankMask = "1" + flankMask;
                    _IsFlankInstruction = true;
                }
                else {
                    flankMask = "0" + flankMask;
                }
            }

            // Eight states fill the byte; a binary value above 0xFF makes Convert.ToByte throw.
            _InputSetMask = Convert.ToByte("000" + all, 2);
            _InputAdaptedMask = Convert.ToByte("000" + setMask, 2);
            _FlankSetMask = Convert.ToByte("000" + flankMask, 2);

            if (_IsFlankInstruction) {
                // Flank form: the masked inputs must match, and at least one flank bit must be set
                // in the change byte.
                return "if (((" + _DIN_VAR_NAME + " & 0x" + $"{_InputSetMask:X2}" + ") == 0x" + $"{_InputAdaptedMask:X2}" + ") && (" + _DIN_CHANGE_VAR_NAME + " & 0x" + $"{_FlankSetMask:X2}" + "))";
            }
            else {
                return "if ((" + _DIN_VAR_NAME + " & 0x" + $"{_InputSetMask:X2}" + ") == 0x" + $"{_InputAdaptedMask:X2}" + ")";
            }
        }

        // Any other condition type gives an empty condition line.
        return string.Empty;
    }

    /// <summary>
    /// The false jump skips every case of the true branch plus this step's own case. Two
    /// DelayInstructions and one RotateInstruction give 2+2+1+1 = 6.
    /// </summary>
    public void CalculateCounters(List<Instruction> trueInstructions)
    {
        FalseCounter = trueInstructions.Sum(x => x.NumOfCases) + 1;
    }

    /// <summary>
    /// stepCounter is only read here; the false target is stepCounter + FalseCounter.
    /// </summary>
    public override List<List<string>> PrintInC(ref int stepCounter)
    {
        List<string> flag0 = null;

        // Printing the block changes its Input (see ComparatorBlock).
        if (Condition is ComparatorBlock comparatorBlock) {
            flag0 = new List<string>()
            {
                "if (" + comparatorBlock.PrintConditionInC() + ")",
                "{",
                "\t" + _STEP_CHAIN_0_VAR_NAME + "++;",
                "}",
                "else",
                "{",
                string.Format("\t{0} = {1};", _STEP_CHAIN_0_VAR_NAME, stepCounter + FalseCounter),
                "}",
            };
        }
        else if (Condition is List<DigitalInputState>) {
            var conditionString = DefineNeededMasks();
            flag0 = new List<string>()
            {
                (conditionString ?? ""),
                "{",
                "\t" + _STEP_CHAIN_0_VAR_NAME + "++;",
                "}",
                "else",
                "{",
                string.Format("\t{0} = {1};", _STEP_CHAIN_0_VAR_NAME, stepCounter + FalseCounter),
                "}",
            };
        }

        // If the condition is of neither type, the single list returned is null.
        return new List<List<string>>() { flag0 };
    }

    /// <summary>
    /// Prints a jump to stepCounter itself when the input list holds Rising or Falling, and returns
    /// an empty list otherwise. It also reruns DefineNeededMasks.
    /// </summary>
    public List<string> PrintInCFlankCondition(ref int stepCounter)
    {
        List<string> flag0 = new List<string>();

        if (Condition is List<DigitalInputState> flankConditions) {
            if (flankConditions.Contains(DigitalInputState.Falling) || flankConditions.Contains(DigitalInputState.Rising)) {
                var conditionString = DefineNeededMasks();
                flag0.Add((conditionString ?? ""));
                flag0.Add("{");
                flag0.Add(string.Format("\t{0} = {1};", _STEP_CHAIN_0_VAR_NAME, stepCounter));
                flag0.Add("}");
            }
        }

        return flag0;
    }
}
