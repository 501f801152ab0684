/*
 * Emits a delay step: it loads the 5 ms tick timer and advances the chain. NumOfCases counts two
 * cases for it, while PrintInC returns one list.
 */
using System.Collections.Generic;

namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

public class DelayInstruction : Instruction
{
    public override int NumOfCases => 2;

    public int DelayMs { get; }

    public DelayInstruction(int delayMs)
    {
        DelayMs = delayMs;
    }

    public override List<List<string>> PrintInC(ref int stepCounter)
    {
        List<string> flag0 = new List<string>();

        // Integer division truncates, so 1234 ms gives 246 ticks and anything under 5 ms gives 0.
        int delayTicks = DelayMs / 5;

        flag0.Add(_TIMER_5MS_0_VAR_NAME + " = " + delayTicks.ToString() + ";");
        flag0.Add(_STEP_CHAIN_0_VAR_NAME + "++;");

        return new List<List<string>>() { flag0 };
    }
}
