using System;

using Zalretec.KM.Framework.Events;
using Zalretec.KMAPI.HAL;

namespace Zalretec.KMM.Model.Interfaces
{
    public interface IAPIManager
    {
        bool SuppressDownload { get; set; }

        event LogEventHandler LogEvent;
        event EventHandler<SerialCommunicator> DeviceFound;

        void SearchDevices(string[] occupiedPorts);
        void GenerateDevice(float firmwareArticleNumber, Version firmwareVersion, float deviceArticleNumber, float systemArticleNumber = default(float));
    }
}
