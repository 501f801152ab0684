namespace Zalretec.FCEditor.Enumerations
{
    /// <summary>
    /// Parameters for the Motor Configuration Instruction.
    /// </summary>
    public enum MotorConfigParameterEnum
    {
        /// <summary>
        /// Reset Driver E-Prom to factory settings.
        /// </summary>
        Factory_Driver_Setting = 1,
        /// <summary>
        /// Select the step type of motor.
        /// </summary>
        MotorStepType = 2,
        /// <summary>
        /// Configure OUTPUTx of driver.
        /// </summary>
        Driver_Output_Config = 3,
        /// <summary>
        /// Set the maximum motor current (if the current is a u shorter value it is the current % value).
        /// </summary>
        Motor_Current_Max = 4,
        /// <summary>
        /// Set the maximum acceleration (actually its deceleration too) rate for the motor.
        /// </summary>
        Motor_Acceleration_Max = 5,
        /// <summary>
        /// Set the THR value for the PIN function ANIN1 (0...63 u6). (Threshold low.)
        /// </summary>
        Driver_Input_LoTHR = 6,
        /// <summary>
        /// Set the THR value for the PIN function ANIN1 (0...63 u6). (Threshold high.)
        /// </summary>
        Driver_Input_HiTHR = 7,
        /// <summary>
        /// Set the gear ratio.
        /// </summary>
        Gear_Ratio = 8,
        /// <summary>
        /// Set the gear backlash (only for the odd gear ratios).
        /// </summary>
        Gear_Backlash = 9,
        /// <summary>
        /// Choose from the built in movement modes (profiles).
        /// </summary>
        Control_Mode = 10,
        /// <summary>
        /// Set the microsteps per motor fullstep. "div1" means not using microsteps.
        /// </summary>
        Microsteps = 11,
        /// <summary>
        /// Set the minimal rotation speed in [1/10 Hz].
        /// </summary>
        Speed_Min = 12,
        /// <summary>
        /// Set the maximal rotation speed in [1/10 Hz].
        /// </summary>
        Speed_Max = 13,
        /// <summary>
        /// Set the percentage of motor current when the motor stan stationary (default = 50).
        /// </summary>
        Torque_Hold = 14,
        /// <summary>
        /// Set the percentage of motor current when the motor accelerates (default = 75).
        /// </summary>
        Torque_ACC = 15,
        /// <summary>
        /// Set the percentage of motor current when the motor runs (default = 80)
        /// </summary>
        Torque_Run = 16,
        /// <summary>
        /// Set the percentage of motor current when the motor decelerates (default=100).
        /// </summary>
        Torque_DEC = 17,
        /// <summary>
        /// Set acceleration slope in [1/10 <see cref="Speed_Max"/>/s].
        /// </summary>
        Acceleration = 18,
        /// <summary>
        /// Set the decelaration slope in [1/10 <see cref="Speed_Max"/>/s] (default 1).
        /// </summary>
        Deceleration = 19,
        /// <summary>
        /// Set the closed loop regulator target value in fullstep equivalents and enable the position control feature.
        /// </summary>
        Position_Regulator_Control = 20,
        /// <summary>
        /// Set the analog filter band.
        /// </summary>
        Driver_Input_Filter_Control = 21
    }
}
