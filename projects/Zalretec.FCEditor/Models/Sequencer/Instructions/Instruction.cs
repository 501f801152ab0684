/*
 * Base for the sequencer instructions that emit C source for a step-chain state machine. Each
 * subclass reports how many cases it occupies through NumOfCases and returns lists of C lines from
 * PrintInC. NumOfCases feeds jump targets such as ConditionInstruction's FalseCounter. The
 * constants name the C variables, function pointers and values that the emitted code refers to, so
 * editing one changes the output of every instruction that uses it.
 */
using Zalretec.FCEditor.ViewModels;

using System.Collections.Generic;

namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

public abstract class Instruction
{
    internal const string _STEP_CHAIN_0_VAR_NAME = "stAppCSPS.SPSUserVar.u8_StepChain[0]";
    internal const string _STEP_CHAIN_1_VAR_NAME = "stAppCSPS.SPSUserVar.u8_StepChain[1]";
    internal const string _STEP_CHAIN_2_VAR_NAME = "stAppCSPS.SPSUserVar.u8_StepChain[2]";
    internal const string _STEP_CHAIN_3_VAR_NAME = "stAppCSPS.SPSUserVar.u8_StepChain[3]";
    internal const string _TIMER_5MS_0_VAR_NAME = "stAppCSPS.SPSUserVar.u16_Timer5ms[0]";
    internal const string _TIMER_5MS_1_VAR_NAME = "stAppCSPS.SPSUserVar.u16_Timer5ms[1]";
    internal const string _TIMER_5MS_2_VAR_NAME = "stAppCSPS.SPSUserVar.u16_Timer5ms[2]";
    internal const string _TIMER_5MS_3_VAR_NAME = "stAppCSPS.SPSUserVar.u16_Timer5ms[3]";

    /// <summary>
    /// GoToPos uses slot 0 for the target, slot 1 for the tolerance and slot 2 for the reached
    /// counter. RotateInstruction reuses slot 0 for its scaled speed.
    /// </summary>
    internal const string _POS_MERKER_0 = "stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0]";
    internal const string _POS_MERKER_1 = "stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[1]";
    internal const string _POS_MERKER_2 = "stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[2]";
    internal const string _DIN_VAR_NAME = "stAppCSPS.SPSUserVar.u8_Din.ucAllBits";
    internal const string _DIN_CHANGE_VAR_NAME = "stAppCSPS.SPSUserVar.u8_DinChange.ucAllBits";
    internal const string _EN_APP_STATE = "stAppCSPS.SPSUserVar.enAppState";
    internal const string _ASTATE_RUN_SPS = "App_RUN_SPS";
    internal const string _EN_DRV_STATE = "stAppCSPS.SPSUserVar.enDrvState";
    /// <summary>
    /// Byte values; interpolated into the C text they print in decimal, so 0x20 appears as 32.
    /// </summary>
    internal const byte _EN_DRV_STATE_RESET = 0x00;
    internal const byte _EN_DRV_STATE_IDLE = 0x01;
    internal const byte _EN_DRV_STATE_HOLD = 0x02;
    internal const byte _EN_DRV_STATE_RELEASEDELAY = 0x03;
    internal const byte _EN_DRV_STATE_ROTATE = 0x10;
    internal const byte _EN_DRV_STATE_GOTOPOS = 0x20;
    internal const byte _EN_DRV_STATE_DOSTOP = 0x80;
    /// <summary>
    /// A placeholder token, not a C variable. A Position, Speed or Converter.Input equal to it is
    /// written verbatim into the C lines.
    /// </summary>
    internal const string _AIN_VALUE = "$SNIPPET_ANALOGINPUTVALUE";
    internal const string _ACTUAL_POSITION_VALUE = "stAppCSPS.SPSUserVar.i32_ActualPos_um_01deg";
    internal const string _ROTATE_FUNCTION_POINTER = "stAppCSPS.SPSCallFunctions.RotateFuncP";
    internal const string _GOTOPOS_FUNCTION_POINTER = "stAppCSPS.SPSCallFunctions.GotoFuncP";
    internal const string _HOMING_FUNCTION_POINTER = "stAppCSPS.SPSCallFunctions.HomingPrepFuncP";
    internal const string _SETTINGS_FUNCTION_POINTER = "stAppCSPS.SPSCallFunctions.DrvChgSetting";
    internal const string _SET_MAX_SPEED_PERCENT_POINTER = "stAppCSPS.SPSCallFunctions.DrvSetMaxSpeed";
    internal const string _HOMING_SET_MODE = "stAppCSPS.pHomingCntrl->enMode";
    internal const string _HOMING_SET_TIMEOUT = "stAppCSPS.pHomingCntrl->u16_Timeout_ms";
    internal const string _HOMING_MODE_STORE_HOME = "Homing_StoreHome";
    internal const string _DOUT_VAR_NAME = "stAppCSPS.SPSUserVar.u8_Dout.ucAllBits";
    internal const string _DOUT1_SET_PNP = "SET_DO1_PNP_MSK";
    internal const string _DOUT1_SET_NPN = "SET_DO1_NPN_MSK";
    internal const string _DOUT2_SET_PNP = "SET_DO2_PNP_MSK";
    internal const string _DOUT2_SET_NPN = "SET_DO2_NPN_MSK";

    /// <summary>
    /// Number of step-chain cases counted for this instruction when jump targets are computed.
    /// </summary>
    public abstract int NumOfCases { get; }
    /// <summary>
    /// stepCounter is passed by ref, but none of the instructions shown assign to it.
    /// </summary>
    public abstract List<List<string>> PrintInC(ref int stepCounter);
    internal static double AnalogInputConversionFactor { get; set; }
}
