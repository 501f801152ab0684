/*
 * Immutable log entry for data binding, holding a level, message and the local time it was
 * created.
 */
using Zalretec.KM.Framework.Enumerations;
using System;
using System.ComponentModel;

namespace Zalretec.KMM.UI.WPF.Models.Visuals
{
    public class VLog : INotifyPropertyChanged
    {
        public LogLevel Level { get; }
        public string Message { get; }
        public DateTime Timestamp { get; } = DateTime.Now;
        public event PropertyChangedEventHandler PropertyChanged;
        public VLog(LogLevel level, string message)
        {
            Level = level;
            Message = message;
        }

        /// <summary>
        /// Level is fixed; this only prompts bindings on Level to read it again.
        /// </summary>
        public void LogLevelChanged() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Level)));
    }
}
