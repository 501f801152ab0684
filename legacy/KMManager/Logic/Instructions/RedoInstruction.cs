/*
 * Defines two terminator instructions. RedoInstruction sets step chain 0 back to the static
 * WhileLoopStepCounter. ExitInstruction throws NotSupportedException when printed.
 */
using System;
using System.Collections.Generic;

namespace Zalretec.KMManager.Logic.Instructions
{
    public class RedoInstruction : Instruction, ITerminatorInstruction
    {
        public override int NumOfCases => 1;

        // Static variable makes it possible to nest while-loops
        public static int WhileLoopStepCounter { get; internal set; } = 0;

        public RedoInstruction() { }

        /// <summary>
        /// The jump target is read when PrintInC runs, so the static must already hold the loop's
        /// start step by then. Because it is shared, it reflects the last value set by any code.
        /// </summary>
        public override List<List<string>> PrintInC(ref int stepCounter)
        {
            // Only jump back to step chain
            // Variable is increased by WhileInstruction automatically
            var print = new List<string>
            {
                $"{_STEP_CHAIN_0_VAR_NAME} = {WhileLoopStepCounter};"
            };

            return new List<List<string>> { print };
        }
    }

    public class ExitInstruction : Instruction, ITerminatorInstruction
    {
        public override int NumOfCases => 1;

        public ExitInstruction() { }

        public override List<List<string>> PrintInC(ref int stepCounter)
        {
            // Any caller that prints every instruction through PrintInC gets this exception for an
            // exit.
            throw new NotSupportedException();
        }
    }
}
