/*
 * Emits one case that calls the drive settings function with ID and twice Value, then advances
 * step chain 0.
 */
using Zalretec.KMManager.Model;
using System.Collections.Generic;

namespace Zalretec.KMManager.Logic.Instructions
{
    public class ParametrizationInstruction : Instruction
    {
        public override int NumOfCases => 1;
        public int ID { get; }
        public int Value { get; }

        public ParametrizationInstruction(int id, int value)
        {
            ID = id;
            Value = value;
        }

        public override List<List<string>> PrintInC(ref int stepCounter)
        {
            // Unlike the rotate and homing cases, the step advances in the same cycle whatever the
            // settings call returns.
            var print = new List<string>
            {
                $"{_SETTINGS_FUNCTION_POINTER}({ID}, {Value * 2});",
                $"{_STEP_CHAIN_0_VAR_NAME}++;"
            };

            return new List<List<string>> { print };
        }
    }
}
