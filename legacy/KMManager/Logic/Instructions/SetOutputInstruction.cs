/*
 * Emits one case that drives up to two digital outputs through the output bit field, then advances
 * step chain 0. Each output is switched to its PNP mask with the NPN mask cleared, to the reverse,
 * or toggled between the two. Ignore, or any state not listed in the switches, emits nothing for
 * that output.
 */
using Zalretec.KMManager.Model;
using System.Collections.Generic;

namespace Zalretec.KMManager.Logic.Instructions
{
    public class SetOutputInstruction : Instruction
    {
        public override int NumOfCases => 1;
        public DigitalOutputState DigOut1 { get; }
        public DigitalOutputState DigOut2 { get; }

        /// <summary>
        /// states needs at least two elements, or indexing throws IndexOutOfRangeException.
        /// Elements after the second are ignored.
        /// </summary>
        public SetOutputInstruction(DigitalOutputState[] states)
        {
            DigOut1 = states[0];
            DigOut2 = states[1];
        }

        public override List<List<string>> PrintInC(ref int stepCounter)
        {
            List<string> print = new List<string>();

            // Digital out 1
            switch (DigOut1)
            {
                // Each of these pairs leaves exactly one of the output's two masks set in the bit
                // field.
                case DigitalOutputState.NPNAtlas:
                    print.Add($"// Reset digital output 1");
                    print.Add($"{_DOUT_VAR_NAME} &= ~{_DOUT1_SET_PNP};");
                    print.Add($"{_DOUT_VAR_NAME} |= {_DOUT1_SET_NPN};");
                    break;
                case DigitalOutputState.PNPAtlas:
                    print.Add($"// Set digital output 1");
                    print.Add($"{_DOUT_VAR_NAME} |= {_DOUT1_SET_PNP};");
                    print.Add($"{_DOUT_VAR_NAME} &= ~{_DOUT1_SET_NPN};");
                    break;
                // The toggle tests only the PNP bit. An output with neither bit set therefore
                // switches to the PNP state.
                case DigitalOutputState.Toggle:
                    print.Add($"// Toggle digital output 1");
                    print.Add($"if({_DOUT_VAR_NAME} & {_DOUT1_SET_PNP})");
                    // Doubled braces in interpolated strings produce single literal braces in the
                    // C text.
                    print.Add($"{{");
                    print.Add($"\t{_DOUT_VAR_NAME} &= ~{_DOUT1_SET_PNP};");
                    print.Add($"\t{_DOUT_VAR_NAME} |= {_DOUT1_SET_NPN};");
                    print.Add($"}}");
                    print.Add($"else");
                    print.Add($"{{");
                    print.Add($"\t{_DOUT_VAR_NAME} |= {_DOUT1_SET_PNP};");
                    print.Add($"\t{_DOUT_VAR_NAME} &= ~{_DOUT1_SET_NPN};");
                    print.Add($"}}");
                    break;
            }

            // The blank separator line is added only when neither output is Ignore.
            if (DigOut1 != DigitalOutputState.Ignore && DigOut2 != DigitalOutputState.Ignore)
            {
                print.Add(string.Empty);
            }

            // Digital out 2
            switch (DigOut2)
            {
                case DigitalOutputState.NPNAtlas:
                    print.Add($"// Reset digital output 2");
                    print.Add($"{_DOUT_VAR_NAME} &= ~{_DOUT2_SET_PNP};");
                    print.Add($"{_DOUT_VAR_NAME} |= {_DOUT2_SET_NPN};");
                    break;
                case DigitalOutputState.PNPAtlas:
                    print.Add($"// Set digital output 2");
                    print.Add($"{_DOUT_VAR_NAME} |= {_DOUT2_SET_PNP};");
                    print.Add($"{_DOUT_VAR_NAME} &= ~{_DOUT2_SET_NPN};");
                    break;
                case DigitalOutputState.Toggle:
                    print.Add($"// Toggle digital output 2");
                    print.Add($"if({_DOUT_VAR_NAME} & {_DOUT2_SET_PNP})");
                    print.Add($"{{");
                    print.Add($"\t{_DOUT_VAR_NAME} &= ~{_DOUT2_SET_PNP};");
                    print.Add($"\t{_DOUT_VAR_NAME} |= {_DOUT2_SET_NPN};");
                    print.Add($"}}");
                    print.Add($"else");
                    print.Add($"{{");
                    print.Add($"\t{_DOUT_VAR_NAME} |= {_DOUT2_SET_PNP};");
                    print.Add($"\t{_DOUT_VAR_NAME} &= ~{_DOUT2_SET_NPN};");
                    print.Add($"}}");
                    break;
            }

            // The step advance is unconditional, so the case finishes in one cycle.
            print.Add(string.Empty);
            print.Add($"{_STEP_CHAIN_0_VAR_NAME}++;");

            return new List<List<string>> { print };
        }
    }
}
