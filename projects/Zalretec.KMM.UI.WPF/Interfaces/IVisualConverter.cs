/*
 * Describes a serial converter as the WPF views show it, joining the framework IConverter with
 * IVisualElement. It lists the boards on its bus, returns new communicators on request, and
 * exposes error counters and a backward-compatibility switch.
 */
using ProgressWindowProject;
using System.Collections.Generic;

namespace Zalretec.KMM.UI.WPF.Interfaces
{
    public interface IVisualConverter : Zalretec.KM.Framework.Interfaces.Devices.Serial.IConverter, IVisualElement
    {
        IEnumerable<Zalretec.KM.Framework.Interfaces.Devices.ICommunicator> GetNewDevices();

        System.Collections.ObjectModel.ObservableCollection<IVisualControllerBoard> BusDevices { get; }

        System.Collections.ObjectModel.ObservableCollection<KeyValuePair<string, int>> ErrorCountersCollection { get; }

        bool CanSetBackwardCompatibility { get; }

        void SetBackwardCompatibility();
    }
}
