/*
 * Searches for serial devices and generates a device from article numbers and a firmware version;
 * found devices arrive through DeviceFound and log output through LogEvent.
 */
using System;

using Zalretec.KM.Framework.Events;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;

namespace Zalretec.KMM.Model.Interfaces
{
    public interface IAPIManager
    {
        bool SuppressDownload { get; set; }

        event LogEventHandler LogEvent;
        event EventHandler<ISerialCommunicator> DeviceFound;

        void SearchDevices(string[] occupiedPorts);
        /// <summary>
        /// Omitting systemArticleNumber passes 0.
        /// </summary>
        void GenerateDevice(float firmwareArticleNumber, Version firmwareVersion, float deviceArticleNumber, float systemArticleNumber = default(float));
    }
}
