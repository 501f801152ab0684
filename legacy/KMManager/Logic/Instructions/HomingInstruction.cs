/*
 * Emits one case that writes the homing mode, OR'ed with the digital input or torque value, and
 * the timeout. Step chain 0 advances once the homing function returns eMS_OK for Speed.
 */
using Zalretec.KMManager.Model;
using System.Collections.Generic;

namespace Zalretec.KMManager.Logic.Instructions
{
    public class HomingInstruction : Instruction
    {
        public override int NumOfCases => 1;
        public HomingMode Mode { get; }
        public int Speed { get; }
        public int DigitalInOrTorqueReduction { get; }
        public int TimeoutMs { get; }

        /// <summary>
        /// The parameter named value becomes Speed.
        /// </summary>
        public HomingInstruction(HomingMode mode, int value, int digitalInOrTorqueReduction, int timeoutMs)
        {
            Mode = mode;
            Speed = value;
            DigitalInOrTorqueReduction = digitalInOrTorqueReduction;
            TimeoutMs = timeoutMs;
        }

        public override List<List<string>> PrintInC(ref int stepCounter)
        {
            // Mode is written by its enum member name, so the C line ORs that identifier with the
            // number. No range check is done on any value.
            var print = new List<string>()
            {
                $"{_HOMING_SET_MODE} = {Mode} | {DigitalInOrTorqueReduction};",
                $"{_HOMING_SET_TIMEOUT} = {TimeoutMs};",
                $"if ({_HOMING_FUNCTION_POINTER}({Speed}) == eMS_OK)",
                "{",
                $"\t{_STEP_CHAIN_0_VAR_NAME}++;",
                "}"
            };

            return new List<List<string>> { print };
        }
    }
}
