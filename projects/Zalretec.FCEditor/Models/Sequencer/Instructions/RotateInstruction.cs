/*
 * Emits one case that starts rotation and advances the chain when the rotate call returns eMS_OK.
 * The speed is a fixed int, the analog input placeholder, or a ConverterBlock that is scaled in
 * the generated C. Exactly one of Speed and Converter must be set, or PrintInC throws
 * FormatException. Unlike GoToPosInstruction, the converter path multiplies the output limits,
 * gradient and offset by 10 and reuses position slot 0 for the result.
 */
using System;
using System.Collections.Generic;

namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

public class RotateInstruction : Instruction
{
    public override int NumOfCases => 1;

    public object Speed { get; set; }
    public ConverterBlock Converter { get; set; }

    public RotateInstruction(object speed)
    {
        Speed = speed;
    }

    public RotateInstruction(ConverterBlock convBlock)
    {
        Converter = convBlock;
    }

    public override List<List<string>> PrintInC(ref int stepCounter)
    {
        List<string> flag0;
        if (Speed != null && Converter == null) {
            switch (Speed) {
                case int value:
                    flag0 = new List<string>()
                    {
                        "if (" + _ROTATE_FUNCTION_POINTER + "(" + value + ") == eMS_OK)",
                        "{",
                        "\tstAppCSPS.SPSUserVar.u8_StepChain[0]++;",
                        "}",
                    };
                    break;

                // Only the exact placeholder string is accepted; any other string or type throws.
                case string stringValue when (stringValue == _AIN_VALUE):
                    flag0 = new List<string>()
                    {
                        "if (" + _ROTATE_FUNCTION_POINTER + "(" + stringValue + ") == eMS_OK)",
                        "{",
                        "\tstAppCSPS.SPSUserVar.u8_StepChain[0]++;",
                        "}",
                    };
                    break;
                default: throw new FormatException("Parsing error in RotateInstruction!");
            }
        }
        else if (Speed == null && Converter != null) {
            // Scaled by 10 for the output unit and by 256 for the shift. A gradient of 0.5 gives
            // 0.5*10*256 = 1280, and an input of 200 then yields 200*1280>>8 = 1000, which is ten
            // times 100.
            var gradient = (int)Math.Round(Converter.CalculatedGradient * 10 * 1024 / 4);
            // CalculatedOffset is already truncated to int, so any fractional part is lost before
            // the factor 10.
            var offset = Converter.CalculatedOffset * 10;
            // An Input that is not an integer literal is replaced on the block itself by the
            // analog input placeholder.
            if (!int.TryParse(Converter.Input, out _)) {
                Converter.Input = _AIN_VALUE;
            }

            // Input limits stay unscaled while output limits are multiplied by 10, so clamped
            // values use the same scale as the computed ones.
            flag0 = new List<string>()
            {
                "stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0] = (" + Converter.Input + ");\t// Analog input value.",
                "",
                string.Format("if ({0} < {1})\t// Check if lower than minimum input value.", _POS_MERKER_0, Converter.LowerInputLimit),
                "{",
                string.Format("\t{0} = {1};\t// Set minimum output value.", _POS_MERKER_0, Converter.LowerOutputLimit * 10),
                "}",
                string.Format("else if ({0} > {1})\t// Check if bigger than maximum input value.", _POS_MERKER_0, Converter.UpperInputLimit),
                "{",
                string.Format("\t{0} = {1};\t// Set maximum output value.", _POS_MERKER_0, Converter.UpperOutputLimit * 10),
                "}",
                "else",
                "{",
                string.Format("\t{0} *= {1};\t// Gradient as absolute value.", _POS_MERKER_0, Math.Abs(gradient)),   // math. absolute value
                "\tstAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0] = (stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0] >> 8);",
            };

            // The sign is applied after the shift, so the shift only sees the gradient's
            // magnitude.
            if (gradient < 0) {
                flag0.Add("\tstAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0] *= (-1);");
            }

            flag0.Add(string.Format("\t{0} += {1};\t// Offset", _POS_MERKER_0, offset));
            flag0.Add("}");
            flag0.Add("");
            // Passes the scaled slot 0 value to the rotate function as the speed.
            flag0.Add("if (stAppCSPS.SPSCallFunctions.RotateFuncP(stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0]) == eMS_OK)");
            flag0.Add("{");
            flag0.Add("\tstAppCSPS.SPSUserVar.u8_StepChain[0]++;");
            flag0.Add("}");
        }
        else {
            throw new FormatException("Parsing error in RotateInstruction!");
        }

        return new List<List<string>>() { flag0 };
    }
}
