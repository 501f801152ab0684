/*
 * Generates the two step-chain cases of a positioning move. The first case puts the target into
 * position variable 0: a fixed int, the analog millivolt expression, or an analog value scaled
 * through a ConverterBlock. It then loads the tolerance, clears the reached counter, starts the
 * wait timer, sets the speed limit and calls the go-to function. The second case waits for timeout
 * or a stable arrival, and reissues the go-to call while the drive is no longer in its go-to
 * state.
 */
using Zalretec.KMManager.Logging;
using Zalretec.KMManager.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.KMManager.Logic.Instructions
{
    public class GoToPosInstruction : Instruction
    {
        // <summary>
        // i32_PosVAR_um_01deg[0] used for target position
        // i32_PosVAR_um_01deg[1] used for position tolerance
        // i32_PosVAR_um_01deg[2] used as reached counter
        // </summary>
        public override int NumOfCases => 2;
        public object Position { get; }
        /// <summary>
        /// Mode is interpolated by its enum member name, so that name appears verbatim as the
        /// second argument of the generated go-to calls.
        /// </summary>
        public GoToPosMode Mode { get; }
        public byte Speed { get; }
        public uint Tolerance { get; }
        public uint WaitTime { get; }
        public ConverterBlock Converter { get; }
        public bool UserSpeedLimSupported { get; set; }

        /// <summary>
        /// Shared setup for both public constructors. UserSpeedLimSupported is taken from the
        /// driver's feature list at construction time, but its public setter can change it before
        /// printing.
        /// </summary>
        private GoToPosInstruction(KMSystem system, GoToPosMode mode, byte speedPercentage, uint tolerance, uint waitTime)
        {
            Mode = mode;
            Speed = speedPercentage;
            Tolerance = tolerance;
            WaitTime = waitTime;
            UserSpeedLimSupported = system.Driver.SupportedFeatures.Contains(UserFeature.SetMaxSpeed);
        }

        /// <summary>
        /// Sets only Position and leaves Converter null, which selects the fixed or string branch
        /// in PrintInC.
        /// </summary>
        public GoToPosInstruction(object position, KMSystem system, GoToPosMode mode, byte speedPercentage, uint tolerance, uint waitTime) 
            : this(system, mode, speedPercentage, tolerance, waitTime)
        {
            Position = position;
        }

        /// <summary>
        /// Sets only Converter and leaves Position null, which selects the scaling branch in
        /// PrintInC.
        /// </summary>
        public GoToPosInstruction(ConverterBlock convBlock, KMSystem system, GoToPosMode mode, byte speedPercentage, uint tolerance, uint waitTime)
            : this(system, mode, speedPercentage, tolerance, waitTime)
        {
            Converter = convBlock;
        }

        public override List<List<string>> PrintInC(ref int stepCounter)
        {
            // First case
            List<string> sameDirectionCase;
            // -> Set fixed or analog target position
            if (Position != null && Converter == null)
            {
                // An int target is written as a literal. A string is accepted only if it equals
                // _AIN_VALUE_MV exactly. Anything else is logged and thrown as FormatException.
                switch(Position)
                {
                    case int xFixmPosition:
                        // Set fixed position
                        sameDirectionCase = new List<string>
                        {
                            $"{_POS_MERKER_0} = {xFixmPosition};\t// Set target position"
                        };
                        break;
                    case string xAnalogmPosition when xAnalogmPosition == _AIN_VALUE_MV:
                        // Directy read current analog input 0 in mV
                        // Conversion: 24V -> atomic write factor is 2269 for mV measurement
                        sameDirectionCase = new List<string>
                        {
                            $"{_POS_MERKER_0} = {xAnalogmPosition};\t// Define input for target position"
                        };
                        break;
                    default:
                        var parsingEx = new FormatException("Parsing error in GoToPosInstruction!");
                        Logger.Error(parsingEx.Message, parsingEx);
                        throw parsingEx;
                }
            }
            else if(Position == null && Converter != null)
            {
                // The gradient is turned into fixed point with 256 as the scale (1024/4) and
                // rounded. The generated C multiplies by it and shifts right 8 to divide by 256
                // again. Example: gradient 0.5 gives 128, and 2000 mV becomes 2000*128 = 256000,
                // then >> 8 = 1000. Inputs outside the limits are clamped to the output limits
                // instead.
                int pgrad = (int)Math.Round(Converter.CalculatedGradient * 1024.0 / 4.0);

                sameDirectionCase = new List<string>
                {
                    // Current analog input in mV
                    $"{_POS_MERKER_0} = {Converter.Input};\t// Analog input in millivolt.",
                    "",

                    // Apply gradeint
                    $"if ({_POS_MERKER_0} < {Converter.LowerInputLimit})\t// Check if lower than minimum input value.",
                    "{",
                    $"\t{_POS_MERKER_0} = {Converter.LowerOutputLimit};\t// Set minimum output value.",
                    "}",
                    $"else if ({_POS_MERKER_0} > {Converter.UpperInputLimit})\t// Check if bigger than maximum input value.",
                    "{",
                    $"\t{_POS_MERKER_0} = {Converter.UpperOutputLimit};\t// Set maximum output value.",
                    "}",
                    "else",
                    "{",
                    $"\t{_POS_MERKER_0} *= {Math.Abs(pgrad)};\t// Gradient * 1024 / 4 as absolute value.",
                    $"\t{_POS_MERKER_0} = ({_POS_MERKER_0} >> 8);\t// To millivolt.",
                };

                // The multiply uses the magnitude, so a negative gradient gets its sign back here,
                // after the shift. For example, -0.5 gives -128: multiply by 128, shift, then
                // negate.
                if (pgrad < 0)
                {
                    sameDirectionCase.Add($"\t{_POS_MERKER_0} *= (-1);\t// Change sign.");
                }

                // Apply offset
                sameDirectionCase.Add($"\t{_POS_MERKER_0} += {Converter.CalculatedOffset};\t// Offset");
                // Closes the else block opened inside the initializer, so the offset applies only
                // to in-range inputs.
                sameDirectionCase.Add("}");
                sameDirectionCase.Add("");
            }
            else
            {
                // Reached when both Position and Converter are set, or neither is.
                var ex = new FormatException("Parsing error in GoToPosInstruction!");
                Logger.Error(ex.Message, ex);
                throw ex;
            }

            // Define tolerance for position check
            sameDirectionCase.Add($"{_POS_MERKER_1} = {Tolerance};\t// Set tolerance");
            // Set reached counter to zero
            sameDirectionCase.Add($"{_POS_MERKER_2} = 0;\t// Used as reached counter");
            // Wait time for position reached[ms] / 5ms => num of cycles
            sameDirectionCase.Add($"{_TIMER_5MS_0_VAR_NAME} = {WaitTime / 5};\t// Wait time [ms] / 5ms => num of cycles");
            // Set speed limit
            sameDirectionCase.Add($"{((UserSpeedLimSupported) ? string.Empty : "// ")}{_SET_MAX_SPEED_PERCENT_POINTER}({Speed * 2});\t// Speed limit in percent");
            // The following if short-circuits: if the actual position is already within plus or
            // minus the tolerance of the target, the go-to function is not called and the step
            // advances anyway. When the speed limit is not supported, the DrvSetMaxSpeed line is
            // still emitted but prefixed with "// " so it is inert. WaitTime / 5 truncates, as in
            // DelayInstruction.
            sameDirectionCase.Add("");

            // Print goToPos commands as fix or analog position in mm at calculated gradient (different conditions)
            sameDirectionCase.Add($"if (((({_ACTUAL_POSITION_VALUE} - {_POS_MERKER_1}) <= {_POS_MERKER_0}) " +
                $"&& ({_POS_MERKER_0} <= ({_ACTUAL_POSITION_VALUE} + {_POS_MERKER_1}))) || {_GOTOPOS_FUNCTION_POINTER}({_POS_MERKER_0}, {Mode}) == eMS_OK)");
            sameDirectionCase.Add("{");
            sameDirectionCase.Add($"\t{_STEP_CHAIN_0_VAR_NAME}++;");
            sameDirectionCase.Add("}");

            // Second case
            var oppositeDirectionCase = new List<string>
            {
                // Check timeout
                $"if ({_TIMER_5MS_0_VAR_NAME} == 0)",
                "{",
                "\t// If timeout -> next case",
                $"\t{_STEP_CHAIN_0_VAR_NAME}++;",
                "}",
                $"else if ((({_ACTUAL_POSITION_VALUE} - {_POS_MERKER_1}) <= {_POS_MERKER_0}) && ({_POS_MERKER_0} <= ({_ACTUAL_POSITION_VALUE} " +
                $"+ {_POS_MERKER_1})))",
                "{",
                "\t// If position is reached -> increment reached counter",
                $"\t{_POS_MERKER_2}++;",
                "\t",
                $"\tif ({_POS_MERKER_2} > 5)",
                "\t{",
                "\t\t// If counter is greater than five -> next case",
                $"\t\t{_STEP_CHAIN_0_VAR_NAME}++;",
                "\t}",
                "}",
                "else",
                "{",
                "\t// Reset reached counter",
                $"\t{_POS_MERKER_2} = 0;",
                "\t",
                $"\tif ({_EN_DRV_STATE} != {_EN_DRV_STATE_GOTOPOS})",
                "\t{",
                "\t\t// New GoToPos-Call if motor stopped",
                $"\t\t{_GOTOPOS_FUNCTION_POINTER}({_POS_MERKER_0}, {Mode});",
                "\t}",
                "}"
            };

            // The two lists become consecutive cases in this order, matching NumOfCases of 2. In
            // the second case the reached counter must exceed 5, so six consecutive in-tolerance
            // cycles are needed. Any cycle out of tolerance resets the counter to 0. If enDrvState
            // is not 32 at that point, the go-to call is issued again. When the timer reaches 0,
            // the step advances regardless of position.
            return new List<List<string>>
            {
                sameDirectionCase,
                oppositeDirectionCase
            };
        }
    }
}
