/*
 * Searches for devices, either awaited or blocking and optionally limited to a set of identifiers,
 * and announces new ones through NewDeviceEvent. It also turns a controller board into a fuller
 * communicator and programs or deletes sequences on a device.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KM.Framework.Sequencer;
using Zalretec.KMM.Model;
using ProgressWindowProject;
using Zalretec.KM.Framework.Events;

namespace Zalretec.KMM.Model.Interfaces
{
    public interface ICore
    {
        bool SuppressDownload { get; set; }

        event LogEventHandler LogEvent;
        event EventHandler<ISerialCommunicator> NewDeviceEvent;
        void GenerateDevice(float firmwareArticleNumber, Version firmwareVersion, float deviceArticleNumber, float systemArticleNumber = default(float));
        Task SearchDevicesAsync(HashSet<uint> identifiers = null);
        void SearchDevicesSync(HashSet<uint> identifiers = null);
        ICommunicator CompleteDevice(ICommunicator controllerBoard);

        /// <summary>
        /// Reports progress through the given IProgress and returns a byte result.
        /// </summary>
        byte ProgramSequence(IDevice device, SequenceInC sequence, IProgress<ProgressReport> progressIndicator);
        void DeleteSequence(IDevice device);
    }
}
