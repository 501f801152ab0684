/*
 * Emits one homing case. It sets the homing mode, ORed with the digital input or torque reduction
 * value, and the timeout. It then calls the homing function with Speed and advances the chain only
 * when the call returns eMS_OK, so the case repeats until then.
 */
using Zalretec.FCEditor.Enumerations;

using System.Collections.Generic;

namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

public class HomingInstruction : Instruction
{
    public override int NumOfCases => 1;

    public HomingMode Mode { get; }
    public int Speed { get; }
    public int DigitalInOrTorqueReduction { get; }
    public int TimeoutMs { get; }

    public HomingInstruction(HomingMode mode, int value, int digitalInOrTorqueReduction, int timeoutMs)
    {
        Mode = mode;
        Speed = value;
        DigitalInOrTorqueReduction = digitalInOrTorqueReduction;
        TimeoutMs = timeoutMs;
    }

    public override List<List<string>> PrintInC(ref int stepCounter)
    {
        List<string> flag0 = new List<string>()
        {
            string.Format("{0} = {1} | {2};", _HOMING_SET_MODE, Mode, DigitalInOrTorqueReduction),
            string.Format("{0} = {1};", _HOMING_SET_TIMEOUT, TimeoutMs),

            string.Format("if ({0}({1}) == eMS_OK)", _HOMING_FUNCTION_POINTER, Speed),
            "{",
            "\t" + _STEP_CHAIN_0_VAR_NAME + "++;",
            "}",
        };

        return new List<List<string>>() { flag0 };
    }
}
