using System;
using System.ComponentModel;

namespace Zalretec.KMM.Model.Enumerations
{
    #region Enumerations
    /// <summary>
    /// Bit flags combined with |; each Description holds the short identifier for its flag.
    /// </summary>
    [Flags()]
    public enum FeaturesEnum
    {
        /// <summary>
        /// Zero means no feature. HasFlag(Undefined) is true for every value, so test for it with
        /// == instead.
        /// </summary>
        Undefined = 0x0000,
        [Description("fFeSPS")]
        SPSSupport = 0x01, //SPS=SpsPlc_UM.pdf
        [Description("fFeNVVar")]
        NonVolatileVariables = 0x02, //NonVol=NonVolVar.pdf
        [Description("fFeCOMCMD")]
        ComCommand = 0x04, //COM-Cmd: COM commands flags, which are used in command lib, e.g. COMServoON.cmd. Adds firmware size by .10kB
        [Description("fFeSpeedLim")]
        SpeedLimit = 0x08, //SpeedLim=ProtectionUM.pdf
        [Description("fFeEXTRAFUNC")]
        ExtraFunction = 0x10, //Allows to use extra functions which need more U-RAM. These are CAN-OpenRxTx (givename: fFeCANRXTX), 
                              //	COMMoveEnable of target specific function
        [Description("fFeCANRXTX")]
        CANOpenRxTxEnabled = 0x20, //CANOPEN for STEP Servo
        [Description("fFeCOMMoveEnable")]
        COMMoveEnabled = 0x40, //COMMove: COM move commands flags to disable move commands. Takes about 5kB URAM
        [Description("fFeFillDummyFunc")]
        FillDummyFunc = 0x80, //Fill WarnTab with dummy functions, if not all function (STEP3-512K) are defined
        [Description("fFeURAM_128B")]
        URAM_128B = 0x100, //Special U-RAM test function for STEP3-128 to test the last 128B of U-RAM. 
        [Description("fFeRS232RxEvent")]
        RS232RxEvent = 0x200, // Specific RS232-Rx event, activated if event-2 request is active
        [Description("fFe100msEvent")]
        _100msEvent = 0x400, // Event-4 is called every 100ms
        [Description("fFeSetPosition")]
        SetPosition = 0x800, // Required to use target specific functions TargetSetPositionPulse(), TargetSetPosition2, TargetGetPositionPulse
        [Description("fFeGetDrvParam")]
        GetDrvParam = 0x1000, // Required to use GetDrvParam functionality for values DrvBusVoltage, DrvTempDrv, DrvTempMotor, DrvLoadPeakValue, DrvLoadRmsValue.
        [Description("fFeFix24FuncSize")]
        Fix24FuncSize = 0x2000, // Use fix size of 24 bytes for USER_ADDFUNC and USER_DEFFUNC (see ET-Ex-20120324-02).
        [Description("fFeCANfuncTXpure")]
        CANfuncTXpure = 0x4000, // Use pure function for CAN TxPDO 2,3 instead of STEP2 include-file (similar to CMDSendCANTxPDOn)
        [Description("fFeGenericCMD")]
        GenericCMD = 0x8000, // Used for genericCMD.cc containing a combination of CMDCmd025=1139.cmd and CMDCmd026=1140.cmd
        [Description("fFeUNVRAM_28B")]
        UNVRAM_28B = 0x10000,// Special U-RAM test function for STEP3-128 to test the last 28B of unsued U-RAM. 
        /// <summary>
        /// -1 sets every bit, including bits above 0x10000 that no member names.
        /// </summary>
        All = -1,
        /// <summary>
        /// Aliases share the value of the member they name, so UserSPS, Sequencer and SPSSupport
        /// can't be told apart at run time.
        /// </summary>
        UserSPS = SPSSupport,
        Sequencer = SPSSupport,
        AxisControl = SpeedLimit,
    }

    /// <summary>
    /// A subset of FeaturesEnum with the same values and descriptions, so a value keeps its meaning
    /// when cast between the two. Keep the numbers in step.
    /// </summary>
    [Flags()]
    public enum FeaturesWithCompilerSwitchEnum
    {
        [Description("fFeCANRXTX")]
        CANOpenRxTxEnabled = 0x20, //CANOPEN for STEP Servo
        [Description("fFeEXTRAFUNC")]
        ExtraFunction = 0x10, //Allows to use extra functions which need more U-RAM. These are CAN-OpenRxTx (givename: fFeCANRXTX), 
                              //	COMMoveEnable of target specific function
        [Description("fFeRS232RxEvent")]
        RS232RxEvent = 0x200, // Specific RS232-Rx event, activated if event-2 request is active
        [Description("fFe100msEvent")]
        _100msEvent = 0x400, // Event-4 is called every 100ms
    }
    #endregion
}
