/*
 * Emits one case that calls the drive settings function with ID and the doubled Value, so ID 3 and
 * Value 10 give DrvChgSetting(3, 20). It advances the chain whatever the call returns.
 */
using Zalretec.FCEditor.Enumerations;

using System.Collections.Generic;

namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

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
        List<string> flag0 = new List<string>()
        {
            $"{_SETTINGS_FUNCTION_POINTER}({ID}, {Value * 2});",
            "stAppCSPS.SPSUserVar.u8_StepChain[0]++;",
        };

        return new List<List<string>>() { flag0 };
    }
}
