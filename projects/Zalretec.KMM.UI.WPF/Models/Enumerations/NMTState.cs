namespace Zalretec.KMM.UI.WPF.Models.Enumerations
{
    /// <summary>
    /// BootUp, Stopped, Operational and PreOperational carry the CANopen state byte values. Note
    /// that 0x07F is 0x7F, which is 127.
    /// </summary>
    public enum NMTState
    {
        /// <summary>
        /// State in which the device boot and set all internal parameters to their default values. It return a message when is
        /// setup.
        /// </summary>
        BootUp = 0x00,

        /// <summary>
        /// State in which only the NMT (Network Management Protocol) can be read and writted.
        /// </summary>
        OffBus = 0x01,

        /// <summary>
        /// State in which only the NMT (Network Management Protocol) can be read and writted.
        /// </summary>
        Stopped = 0x04,

        /// <summary>
        /// State in which all communication can be read and writted
        /// </summary>
        Operational = 0x05,

        /// <summary>
        /// State in which some communication can be made. The standbye state is the first state after the BootUp state and can also
        /// optain in the stopped state.
        /// </summary>
        PreOperational = 0x07F,

        /// <summary>
        /// 0xFF lies outside all values above, so it can mark a state byte that matches none of
        /// them.
        /// </summary>
        Unkown = 0xFF,
    }
}
