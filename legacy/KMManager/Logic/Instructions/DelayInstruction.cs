/*
 * Emits one C case that loads timer 0 with the delay counted in 5 ms ticks and then advances step
 * chain 0.
 */
using System.Collections.Generic;

namespace Zalretec.KMManager.Logic.Instructions
{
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
            var print = new List<string>();

            // Value in vortex cycle is 5ms [u16_Timer5ms]
            int delayInVortex = DelayMs / 5;

            // delayInVortex uses integer division, so the delay is truncated: 12 ms becomes 2
            // ticks, and any delay under 5 ms becomes 0.
            print.Add($"stAppCSPS.SPSUserVar.u16_Timer5ms[0] = {delayInVortex};");
            print.Add($"stAppCSPS.SPSUserVar.u8_StepChain[0]++;");

            return new List<List<string>> { print };
        }
    }
}
