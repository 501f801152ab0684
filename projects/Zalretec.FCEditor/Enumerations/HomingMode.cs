namespace Zalretec.FCEditor.Enumerations
{
    /// <summary>
    /// The mode, which is used to recognize the home position of the motor.
    /// </summary>
    public enum HomingMode : byte
    {
        /// <summary>
        /// Consider a PIO or PIN as home. Use high-speed increments.
        /// </summary>
        Homing_DIx_gHi_sm = 0,
        /// <summary>
        /// Consider a LOW PIO (whatever is assigned to it) as home. Use low-speed increments.
        /// </summary>
        Homing_DIx_gLo_sm = 1,
        /// <summary>
        /// Consider a PIO or PIN as home. Use half-step increments.
        /// </summary>
        Homing_DIx_gHi_dm = 2,
        /// <summary>
        /// Consider a LOW PIO (whatever is assigned to it) as home. Use half-step increments.
        /// </summary>
        Homing_DIx_gLo_dm = 3,
        /// <summary>
        /// Consider reaching STALL (Stop-on-Stall feature required) as home position. (Use low-speed increments.)
        /// </summary>
        Homing_tilSTALL = 4,
        /// <summary>
        /// Do not move in any way, but recalibrate the microstep counter to 0. Count the position relative to this point.
        /// </summary>
        Homing_StoreHome = 99
    }
}
