/*
 * Emits one case that drives two digital outputs and then advances the chain. Each output is an
 * NPN/PNP bit pair in the output byte. Reset clears PNP and sets NPN, Set does the opposite, and
 * Toggle chooses by the current PNP bit. Keep, or any unlisted state, emits nothing for that
 * output.
 */
using Zalretec.FCEditor.Enumerations;

using System.Collections.Generic;

namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

public class SetOutputInstruction : Instruction
{
    public override int NumOfCases => 1;

    public DigitalOutputState DigOut1 { get; }
    public DigitalOutputState DigOut2 { get; }

    /// <summary>
    /// Only the first two entries are read. A shorter array throws IndexOutOfRangeException, and a
    /// longer one is accepted.
    /// </summary>
    public SetOutputInstruction(DigitalOutputState[] states)
    {
        DigOut1 = states[0];
        DigOut2 = states[1];
    }

    public override List<List<string>> PrintInC(ref int stepCounter)
    {
        List<string> flag0 = new List<string>();

        switch (DigOut1) {
            case DigitalOutputState.Reset:
                flag0.Add("// Reset digital output 1");
                flag0.Add(_DOUT_VAR_NAME + " &= ~" + _DOUT1_SET_PNP + ";");
                flag0.Add(_DOUT_VAR_NAME + " |= " + _DOUT1_SET_NPN + ";");
                break;
            case DigitalOutputState.Set:
                flag0.Add("// Set digital output 1");
                flag0.Add(_DOUT_VAR_NAME + " |= " + _DOUT1_SET_PNP + ";");
                flag0.Add(_DOUT_VAR_NAME + " &= ~" + _DOUT1_SET_NPN + ";");
                break;
            case DigitalOutputState.Toggle:
                flag0.Add("// Toggle digital output 1");
                // Toggle tests only the PNP bit; the NPN bit is always written as its opposite.
                flag0.Add("if(" + _DOUT_VAR_NAME + " & " + _DOUT1_SET_PNP + ")");
                flag0.Add("{");
                flag0.Add("\t" + _DOUT_VAR_NAME + " &= ~" + _DOUT1_SET_PNP + ";");
                flag0.Add("\t" + _DOUT_VAR_NAME + " |= " + _DOUT1_SET_NPN + ";");
                flag0.Add("}");
                flag0.Add("else");
                flag0.Add("{");
                flag0.Add("\t" + _DOUT_VAR_NAME + " |= " + _DOUT1_SET_PNP + ";");
                flag0.Add("\t" + _DOUT_VAR_NAME + " &= ~" + _DOUT1_SET_NPN + ";");
                flag0.Add("}");
                break;
        }
        // Adds a blank separator only when neither output is Keep.
        if (DigOut1 != DigitalOutputState.Keep && DigOut2 != DigitalOutputState.Keep) {
            flag0.Add(string.Empty);
        }

        // Same pattern as output 1, using output 2's masks.
        switch (DigOut2) {
            case DigitalOutputState.Reset:
                flag0.Add("// Reset digital output 2");
                flag0.Add(_DOUT_VAR_NAME + " &= ~" + _DOUT2_SET_PNP + ";");
                flag0.Add(_DOUT_VAR_NAME + " |= " + _DOUT2_SET_NPN + ";");
                break;
            case DigitalOutputState.Set:
                flag0.Add("// Set digital output 2");
                flag0.Add(_DOUT_VAR_NAME + " |= " + _DOUT2_SET_PNP + ";");
                flag0.Add(_DOUT_VAR_NAME + " &= ~" + _DOUT2_SET_NPN + ";");
                break;
            case DigitalOutputState.Toggle:
                flag0.Add("// Toggle digital output 2");
                flag0.Add("if(" + _DOUT_VAR_NAME + " & " + _DOUT2_SET_PNP + ")");
                flag0.Add("{");
                flag0.Add("\t" + _DOUT_VAR_NAME + " &= ~" + _DOUT2_SET_PNP + ";");
                flag0.Add("\t" + _DOUT_VAR_NAME + " |= " + _DOUT2_SET_NPN + ";");
                flag0.Add("}");
                flag0.Add("else");
                flag0.Add("{");
                flag0.Add("\t" + _DOUT_VAR_NAME + " |= " + _DOUT2_SET_PNP + ";");
                flag0.Add("\t" + _DOUT_VAR_NAME + " &= ~" + _DOUT2_SET_NPN + ";");
                flag0.Add("}");
                break;
        }

        // The chain advances even when both outputs are Keep, so the step still takes its one
        // case.
        flag0.Add(string.Empty);
        flag0.Add(_STEP_CHAIN_0_VAR_NAME + "++;");

        return new List<List<string>>() { flag0 };
    }
}
