/*
 * Emits one case that starts a rotation and advances step chain 0 when the rotate function returns
 * eMS_OK. The speed is a fixed int, the analog millivolt expression, or an analog value scaled
 * through a ConverterBlock into position variable 0. Exactly one of Speed and Converter must be
 * set; otherwise PrintInC logs and throws FormatException.
 */
using Zalretec.KMManager.Logging;
using Zalretec.KMManager.Model;
using System;
using System.Collections.Generic;

namespace Zalretec.KMManager.Logic.Instructions
{
    public class RotateInstruction : Instruction
    {
        public override int NumOfCases => 1;
        public object Speed { get; set; }
        public ConverterBlock Converter { get; set; }

        /// <summary>
        /// Leaves Converter null. Both properties have public setters, and setting both later makes
        /// PrintInC throw.
        /// </summary>
        public RotateInstruction(object speed)
        {
            Speed = speed;
        }

        /// <summary>
        /// Leaves Speed null, which selects the converter branch in PrintInC.
        /// </summary>
        public RotateInstruction(ConverterBlock convBlock)
        {
            Converter = convBlock;
        }

        public override List<List<string>> PrintInC(ref int stepCounter)
        {
            List<string> print;

            // Switch on input type ((stAppCSPS.SPSUserVar.KxxFlexUser.K17a.u16_Ain0to24_8d86mVpE * 2269) >> 8)
            if (Speed != null && Converter == null)
            {
                // An int is emitted as a literal. A string is accepted only if it equals
                // _AIN_VALUE_MV exactly. Other values are logged and thrown.
                switch (Speed)
                {
                    // Fix speed
                    case int xFixSpeed:
                        print = new List<string>
                        {
                        $"if ({_ROTATE_FUNCTION_POINTER}({xFixSpeed}) == eMS_OK)",
                        "{",
                        $"\t{_STEP_CHAIN_0_VAR_NAME}++;",
                        "}"
                        };
                        break;

                    // External analog value
                    case string xAnalogSpeed when xAnalogSpeed == _AIN_VALUE_MV:
                        // Directy read current analog input 0 in mV
                        // Conversion: 24V -> atomic write factor is 2269 for mV measurement

                        print = new List<string>
                        {
                        $"if ({_ROTATE_FUNCTION_POINTER}({xAnalogSpeed}) == eMS_OK)",
                        "{",
                        $"\t{_STEP_CHAIN_0_VAR_NAME}++;",
                        "}"
                        };
                        break;

                    default:
                        var parsingEx = new FormatException("Parsing error in RotateInstruction!");
                        Logger.Error(parsingEx.Message, parsingEx);
                        throw parsingEx;
                }
            }
            // Analog selection
            else if(Speed == null && Converter != null)
            {
                // Value in 10th% 
                int pgrad = (int)Math.Round(Converter.CalculatedGradient * 10.0 * 1024.0 / 4.0);
                // Value in 10th%
                int offset = Converter.CalculatedOffset * 10;

                // This uses the same fixed-point scheme as GoToPosInstruction, with one extra
                // factor of 10 so results are in tenths of a percent. The clamp values and offset
                // are also multiplied by 10. Example: 0..10000 mV mapped to 0..100 gives gradient
                // 0.01, so pgrad = round(25.6) = 26 and offset 0. An input of 5000 gives 5000*26 =
                // 130000, then >> 8 = 507. Rounding pgrad makes the result approximate; the exact
                // value would be 500.
                print = new List<string>
                {
                    // Current analog input in mV
                    $"{_POS_MERKER_0} = {Converter.Input};\t// Analog input in millivolt.",
                    "",

                    // Apply gradeint
                    $"if ({_POS_MERKER_0} < {Converter.LowerInputLimit})",
                    "{",
                    $"\t{_POS_MERKER_0} = {Converter.LowerOutputLimit * 10};\t// Set minimum output value.",
                    "}",
                    $"else if ({_POS_MERKER_0} > {Converter.UpperInputLimit})",
                    "{",
                    $"\t{_POS_MERKER_0} = {Converter.UpperOutputLimit * 10};\t// Set maximum output value.",
                    "}",
                    "else",
                    "{",
                    $"\t{_POS_MERKER_0} *= {Math.Abs(pgrad)};\t// Gradient * 10 * 1024 / 4 as absolute value.",
                    $"\t{_POS_MERKER_0} = ({_POS_MERKER_0} >> 8);\t// Millivolt to volt.",
                };

                // The multiply used the magnitude, so a negative gradient is negated after the
                // shift.
                if (pgrad < 0)
                {
                    print.Add($"\t{_POS_MERKER_0} *= (-1);");
                }

                // Apply offset
                print.Add($"\t{_POS_MERKER_0} += {offset};\t// Offset");
                // Closes the in-range else block. The rotate call that follows uses position
                // variable 0 as its speed argument in every branch.
                print.Add("}");
                print.Add("");

                // Print analog results
                print.Add($"if ({_ROTATE_FUNCTION_POINTER}({_POS_MERKER_0}) == eMS_OK)");
                print.Add("{");
                print.Add($"\t{_STEP_CHAIN_0_VAR_NAME}++;");
                print.Add("}");
            }
            else
            {
                var ex = new FormatException("Parsing error in RotateInstruction!");
                Logger.Error(ex.Message, ex);
                throw ex;
            }

            return new List<List<string>> { print };
        }
        
    }
}
