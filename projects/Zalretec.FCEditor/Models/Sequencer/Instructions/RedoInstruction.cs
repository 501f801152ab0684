/*
 * Terminator that jumps the step chain back to a loop start. The target comes from the static
 * WhileLoopStepCounter, which all instances share. It has to be set before printing, and only one
 * loop start is held at a time.
 */
using System.Collections.Generic;

namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

public class RedoInstruction : Instruction, ITerminatorInstruction
{
    public override int NumOfCases => 1;

    public static int WhileLoopStepCounter { get; internal set; }

    public RedoInstruction()
    {
    }

    public override List<List<string>> PrintInC(ref int stepCounter)
    {
        List<string> flag0 = new List<string>()
        {
            $"{_STEP_CHAIN_0_VAR_NAME} = {WhileLoopStepCounter};",
        };

        return new List<List<string>>() { flag0 };
    }
}
