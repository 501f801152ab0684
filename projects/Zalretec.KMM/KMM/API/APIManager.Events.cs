using Zalretec.KM.Framework.Interfaces.Devices.Serial;

namespace Zalretec.KMM.API
{
    public partial class APIManager
    {
        /// <summary>
        /// Raises <see cref="DeviceFound"/> for a found or simulated device.
        /// </summary>
        /// <param name="device">The identified device.</param>
        private void OnDeviceFound(ISerialCommunicator device)
        {
            // A null device raises nothing, so handlers never receive null.
            if (device != null)
            {
                DeviceFound?.Invoke(this, device);
            }
        }
    }
}
