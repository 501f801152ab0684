/*
 * Emits one case that sets the homing mode to store-home and calls the homing preparation function
 * with 0. The chain advances only when the call returns eMS_OK, so the case repeats until it does.
 */
using System.Collections.Generic;

namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

public class SetPositionToZeroInstruction : Instruction
{
    public override int NumOfCases => 1;

    public SetPositionToZeroInstruction()
    {
    }

    public override List<List<string>> PrintInC(ref int stepCounter)
    {
        List<string> flag0 = new List<string>()
        {
            $"{_HOMING_SET_MODE} = {_HOMING_MODE_STORE_HOME};",
            "if (stAppCSPS.SPSCallFunctions.HomingPrepFuncP(0) == eMS_OK)",
            "{",
            "\tstAppCSPS.SPSUserVar.u8_StepChain[0]++;",
            "}",
        };

        return new List<List<string>>() { flag0 };
    }
}
