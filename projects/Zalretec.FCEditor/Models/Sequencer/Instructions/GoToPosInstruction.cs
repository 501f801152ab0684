/*
 * Emits the two cases of a move-to-position step. The target is either a fixed Position (an int or
 * the analog input placeholder) or a ConverterBlock that scales an input into a position in the
 * generated C. Exactly one of the two must be set, or PrintInC throws FormatException. The first
 * case sets the target, tolerance, reached counter, timeout and speed limit, then advances once
 * the position is within tolerance or the move call succeeds. The second case advances on timeout
 * or after more than five consecutive in-tolerance cycles, and calls the move again if the drive
 * has left the GoToPos state.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.ViewModels;

using System;
using System.Collections.Generic;

namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

public class GoToPosInstruction : Instruction
{
    public override int NumOfCases => 2;

    public object Position { get; }
    public GoToPosMode Mode { get; }
    public byte Speed { get; }
    public uint Tolerance { get; }
    public uint WaitTime { get; }
    public ConverterBlock Converter { get; }
    /// <summary>
    /// When false, the speed-limit call is emitted as a C line comment.
    /// </summary>
    public bool UserSpeedLimSupported { get; set; }

    /// <summary>
    /// Shared setup for both public constructors, each of which then sets only one of Position and
    /// Converter.
    /// </summary>
    private GoToPosInstruction(GoToPosMode mode, byte speedPercentage, uint tolerance, uint waitTime)
    {
        Mode = mode;
        Speed = speedPercentage;
        Tolerance = tolerance;
        WaitTime = waitTime;
    }

    public GoToPosInstruction(object position, GoToPosMode mode, byte speedPercentage, uint tolerance, uint waitTime) : this(mode, speedPercentage, tolerance, waitTime)
    {
        Position = position;
    }

    public GoToPosInstruction(ConverterBlock convBlock, GoToPosMode mode, byte speedPercentage, uint tolerance, uint waitTime) : this(mode, speedPercentage, tolerance, waitTime)
    {
        Converter = convBlock;
    }

    public override List<List<string>> PrintInC(ref int stepCounter)
    {
        List<string> flag0;
        if (Position != null && Converter == null) {
            switch (Position) {
                case int value:
                    flag0 = new List<string>()
                    {
                        $"{_POS_MERKER_0} = {value};\t// Set target position",
                    };
                    break;
                // Only the exact placeholder string is accepted; any other string or type throws.
                case string stringValue when stringValue == _AIN_VALUE:
                    flag0 = new List<string>()
                    {
                        "stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0] = " + stringValue + ";\t// Define input for target position",
                    };
                    break;
                default: throw new FormatException("Parsing error in GoToPosInstruction!");
            }
        }
        else if (Position == null && Converter != null) {
            // Scaling by 1024/4 = 256 lets the C code multiply by an integer and shift right by 8.
            // A gradient of 0.5 gives 128, and x*128>>8 = x/2. Rounding loses anything finer than
            // 1/256.
            int gradient = (int)Math.Round(Converter.CalculatedGradient * 1024 / 4);
            // An Input that is not an integer literal is replaced on the block itself by the
            // analog input placeholder.
            if (!int.TryParse(Converter.Input, out _)) {
                Converter.Input = _AIN_VALUE;
            }

            // The generated C clamps inputs outside the input limits to the output limits. Inside
            // the limits it computes (x*|gradient|)>>8, restores the sign and adds the offset.
            flag0 = new List<string>()
            {
                "stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0] = (" + Converter.Input + ");\t// Analog input value.",
                "",
                string.Format("if ({0} < {1})\t// Check if lower than minimum input value.", _POS_MERKER_0, Converter.LowerInputLimit),
                "{",
                string.Format("\t{0} = {1};\t// Set minimum output value.", _POS_MERKER_0, Converter.LowerOutputLimit),
                "}",
                string.Format("else if ({0} > {1})\t// Check if bigger than maximum input value.", _POS_MERKER_0, Converter.UpperInputLimit),
                "{",
                string.Format("\t{0} = {1};\t// Set maximum output value.", _POS_MERKER_0, Converter.UpperOutputLimit),
                "}",
                "else",
                "{",
                string.Format("\t{0} *= {1};\t// Gradient as absolute value.", _POS_MERKER_0, Math.Abs(gradient)),   // math. absolute value
                "\tstAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0] = (stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0] >> 8);",
            };

            // Multiplying by the magnitude and negating after the shift keeps the negative
            // gradient out of the shift.
            if (gradient < 0) {
                flag0.Add("\tstAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0] *= (-1);\t// Change sign.");
            }

            flag0.Add(string.Format("\t{0} += {1};\t// Offset", _POS_MERKER_0, Converter.CalculatedOffset));
            flag0.Add("}");
            flag0.Add("");
        }
        else {
            throw new FormatException("Parsing error in GoToPosInstruction!");
        }

        // The tolerance is a band on both sides of the target.
        flag0.Add(string.Format("{0} = {1};\t// Set tolerance", _POS_MERKER_1, Tolerance));
        flag0.Add("stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[2] = 0;\t// Used as reached counter");
        // Converts milliseconds to 5 ms ticks with truncation, so 1000 ms gives 200.
        flag0.Add(string.Format("{0} = {1};\t// Wait time [ms] / 5ms => num of cycles", _TIMER_5MS_0_VAR_NAME, WaitTime / 5));
        // Speed is doubled before it is passed, so 50 is sent as 100.
        flag0.Add(((UserSpeedLimSupported) ? string.Empty : "// ") + string.Format("{0}({1});\t// Speed limit in percent", _SET_MAX_SPEED_PERCENT_POINTER, Speed * 2));

        flag0.Add("");
        // The || short-circuits, so the move call is skipped when the actual position already lies
        // within target ± tolerance. Mode is printed as its enum member name.
        flag0.Add(string.Format("if (((({0} - {1}) <= {2}) && ({3} <= ({4} + {5}))) || {6}({7}, {8}) == eMS_OK)", _ACTUAL_POSITION_VALUE, _POS_MERKER_1, _POS_MERKER_0, _POS_MERKER_0, _ACTUAL_POSITION_VALUE, _POS_MERKER_1, _GOTOPOS_FUNCTION_POINTER, _POS_MERKER_0, Mode));
        flag0.Add("{");
        flag0.Add("\tstAppCSPS.SPSUserVar.u8_StepChain[0]++;");
        flag0.Add("}");

        // Second case: a zero timer advances the chain. Otherwise each in-band cycle increments
        // the reached counter and the chain advances once it exceeds 5, which takes six
        // consecutive cycles. Leaving the band resets the counter. The byte drive-state constant
        // is printed in decimal.
        List<string> flag1 = new List<string>()
        {
            "if (stAppCSPS.SPSUserVar.u16_Timer5ms[0] == 0)",
            "{",
            "\t// If timeout -> next case",
            "\tstAppCSPS.SPSUserVar.u8_StepChain[0]++;",
            "}",
            "else if (((stAppCSPS.SPSUserVar.i32_ActualPos_um_01deg - stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[1]) <= stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0]) && (stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0] <= (stAppCSPS.SPSUserVar.i32_ActualPos_um_01deg + stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[1])))",
            "{",
            "\t// If position is reached -> increment reached counter",
            "\tstAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[2]++;",
            "\t",
            "\tif (stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[2] > 5)",
            "\t{",
            "\t\t// If counter is greater than five -> next case",
            "\t\tstAppCSPS.SPSUserVar.u8_StepChain[0]++;",
            "\t}",
            "}",
            "else",
            "{",
            "\t// Reset reached counter",
            "\tstAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[2] = 0;",
            "\t",
            $"\tif ({_EN_DRV_STATE} != {_EN_DRV_STATE_GOTOPOS})",
            "\t{",
            "\t\t// New GoToPos-Call if motor stopped",
            string.Format("\t\t{0}({1}, {2});", _GOTOPOS_FUNCTION_POINTER, _POS_MERKER_0, Mode),
            "\t}",
            "}"
        };

        // Two lists, one per case, matching NumOfCases.
        return new List<List<string>>() { flag0, flag1 };
    }
}
