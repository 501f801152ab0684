/*
 * Numbers the generic commands by their code byte; the filter mask and id setters start at 0x10,
 * so 0x08 to 0x0F carry no command.
 */
namespace Zalretec.KMM.Model.Enumerations
{
    public enum GenericCommands
    {
        HeartBeatAndDroppedMsgs = 0x00,
        SwitchRS232Baudrate = 0x01,
        ActivateFilter = 0x02,
        DeactivateFilter = 0x03,
        CanModuleOnOff = 0x04,
        CanSetSamplePoint = 0x05,
        DeviceCntrlSet = 0x06,
        CanSetTermination = 0x07,
        SetFilter10Mask = 0x10,
        SetFilter10Id = 0x11,
        SetFilter11Mask = 0x12,
        SetFilter11Id = 0x13
    }
}
