/*
 * Names twelve mediator messages. With no explicit values, they number 0 through 11 in declaration
 * order.
 */
namespace Zalretec.KMM.UI.WPF.Models.Enumerations
{
    public enum MediatorToken
    {
        AppModeChanged,

        PropertyVisibilityChanged,

        SearchNewDevices,

        SelectedElementChanged,

        DisconnectDevice,

        SequenceEditorChanged,

        UpdateTimerEnableChanged,

        PingTimerEnableChanged,

        SearchNewDevicesTimerEnableChanged,

        StartDeviceTest,

        SelectedDeviceUpdated,

        ResetConverter
    }
}
