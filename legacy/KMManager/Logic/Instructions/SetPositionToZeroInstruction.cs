/*
 * Emits one case that sets the homing mode to store-home and calls the homing function with 0,
 * advancing step chain 0 on eMS_OK. The identifiers are written literally but equal the homing
 * constants in Instruction.
 */
using System.Collections.Generic;

namespace Zalretec.KMManager.Logic.Instructions
{
    public class SetPositionToZeroInstruction : Instruction
    {
        public override int NumOfCases => 1;

        public SetPositionToZeroInstruction() { }

        public override List<List<string>> PrintInC(ref int stepCounter)
        {
            var print = new List<string>
            {
                $"stAppCSPS.pHomingCntrl->enMode = Homing_StoreHome;",
                "if (stAppCSPS.SPSCallFunctions.HomingPrepFuncP(0) == eMS_OK)",
                "{",
                $"\tstAppCSPS.SPSUserVar.u8_StepChain[0]++;",
                "}"
            };

            return new List<List<string>> { print };
        }
    }
}
