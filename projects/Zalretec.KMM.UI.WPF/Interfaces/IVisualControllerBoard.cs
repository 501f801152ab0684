/*
 * Describes a controller board as the WPF views show it. It extends IVisualElement with driver
 * release, temperature, error counters, analog and digital input status, and the header, version
 * and memory usage of a stored sequence.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zalretec.KM.Framework.Interfaces.Devices;

namespace Zalretec.KMM.UI.WPF.Interfaces
{
    public interface IVisualControllerBoard : IVisualElement
    {
        bool IsDriverReleased { get; }

        double Temperature { get; }

        string TemperatureString { get; }

        ObservableCollection<KeyValuePair<string, int>> ErrorCountersCollection { get; }

        ObservableCollection<KeyValuePair<string, string>> AnalogInputCollection { get; }

        List<string> DigitalInputsStatusList { get; }

        string SequenceHeader { get; set; }

        string SequenceHeaderDisplayed { get; set; }

        Version SequenceVersion { get; set; }

        string SequenceVersionString { get; }

        bool HasMemoryUsage { get; }

        /// <summary>
        /// A nullable byte holds either a value from 0 to 255 or no value at all.
        /// </summary>
        byte? SequenceMemoryUsage { get; set; }

        void UpdateSequenceHeader();
    }
}
