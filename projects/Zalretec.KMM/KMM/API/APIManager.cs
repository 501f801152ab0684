/*
 * Wraps BALManager for device discovery. It searches the serial ports that are not already in use
 * and reports each driver and converter found through OnDeviceFound. It can also report a
 * simulated device built from a SimFactory table. BALManager's log messages are relayed through
 * LogEvent alongside this class's own.
 */
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Events;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.HAL;
using Zalretec.KMM.Model.Interfaces;
using System;
using System.Linq;

namespace Zalretec.KMM.API
{
    public partial class APIManager : IAPIManager
    {
        /// <summary>
        /// Holds no value of its own; reading or writing goes straight to
        /// BALManager.PreventDownloading.
        /// </summary>
        public bool SuppressDownload { get { return BALManager.PreventDownloading; } set { BALManager.PreventDownloading = value; } }
        public event LogEventHandler LogEvent;
        public event EventHandler<ISerialCommunicator> DeviceFound;

        public APIManager()
        {
            // Relays BALManager's log events with their original sender, so subscribers get both
            // sources on one event.
            BALManager.LogEvent += (sender, args) =>
            {
                LogEvent?.Invoke(sender, args);
            };
        }

        private void OnLogEvent(LogLevel level, string message, Exception ex = null)
        {
            LogEvent?.Invoke(this, new LogEventArgs(level, message, ex));
        }

        public void SearchDevices(string[] occupiedPorts)
        {
            try
            {
                // Logs Info when downloading is suppressed and Warning when it is not.
                OnLogEvent(SuppressDownload ? LogLevel.Info : LogLevel.Warning, SuppressDownload ? "Downloading suppressed!" : "Download not suppressed.");

                // Skips every port listed in occupiedPorts; a null array throws here, so pass an
                // empty one to search all ports.
                var ports = BALManager.AvailablePorts.Where(p => !occupiedPorts.Contains(p)).ToArray();
                BALManager.SearchDevices(out var driver, out var converter, ports);


                // Drivers are reported before converters.
                foreach (var item in driver)
                {
                    OnDeviceFound(item);
                }
                foreach (var item in converter)
                {
                    OnDeviceFound(item);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// A systemArticleNumber of 0 makes the simulated system article bytes all zero.
        /// </summary>
        public void GenerateDevice(float firmwareArticleNumber, Version firmwareVersion, float deviceArticleNumber, float systemArticleNumber = 0)
        {
            OnDeviceFound(BALManager.SimulateDevice(SimFactory.Generic(firmwareArticleNumber, firmwareVersion, deviceArticleNumber, systemArticleNumber)));
        }
    }
}
