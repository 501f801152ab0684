/*
 * Network management commands. Each member carries an explicit hexadecimal numeric code.
 */
namespace Zalretec.KMM.UI.WPF.Models.Enumerations
{
    public enum NMTCommand
    {
        SwitchToOperational = 0x01,

        SwitchToStop = 0x02,

        SwitchToPreOperational = 0x80,

        ResetNode = 0x81,

        ResetCommunication = 0x82,
    }
}
