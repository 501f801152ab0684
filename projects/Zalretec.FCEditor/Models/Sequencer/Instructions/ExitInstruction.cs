/*
 * Terminator that marks the end of a sequence and counts as one case. Calling PrintInC throws
 * NotSupportedException, so it has to be handled without printing.
 */
using System;
using System.Collections.Generic;

namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

public class ExitInstruction : Instruction, ITerminatorInstruction
{
    public override int NumOfCases => 1;

    public ExitInstruction()
    {
    }

    public override List<List<string>> PrintInC(ref int stepCounter)
    {
        throw new NotSupportedException();
    }
}
