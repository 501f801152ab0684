using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Events;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.BAL.CANOpen;
using Zalretec.KMM.API;
using Zalretec.KMM.Model.Devices;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMM.MotorDB;

namespace Zalretec.KMM.Logic
{
    /// <summary>
    /// The core of the KannMOTION Manager: finds devices through the <see cref="APIManager"/> and completes them
    /// from the motor database through the <see cref="DBManager"/>.
    /// </summary>
    public partial class Core : ICore
    {
        #region Fields

        private readonly APIManager _APIManager;

        private readonly DBManager _DBManager;

        private readonly string _StorePath;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets if the device descriptions are taken from the store path only.
        /// </summary>
        public bool SuppressDownload
        {
            get => _APIManager.SuppressDownload;
            set => _APIManager.SuppressDownload = value;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with the log messages of the device layers and the motor database.
        /// </summary>
        public event LogEventHandler LogEvent;

        /// <summary>
        /// Raised with each found device, completed from the motor database.
        /// </summary>
        public event EventHandler<ISerialCommunicator> NewDeviceEvent;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the core over <paramref name="storePath"/>, where the motor database cache and the compiler files lie.
        /// </summary>
        public Core(string storePath)
        {
            _StorePath = storePath;

            _APIManager = new APIManager();
            _APIManager.LogEvent += (sender, args) => LogEvent?.Invoke(sender, args);
            _APIManager.DeviceFound += (sender, device) => NewDeviceEvent?.Invoke(this, CompleteSerialDevice(device));

            _DBManager = new DBManager(storePath);
            _DBManager.LogEvent += (sender, args) => LogEvent?.Invoke(sender, args);

            LayCompilerFiles();
        }

        #endregion

        #region Devices

        /// <summary>
        /// Generates a simulated device.
        /// </summary>
        public void GenerateDevice(float firmwareArticleNumber, Version firmwareVersion, float deviceArticleNumber, float systemArticleNumber = default(float))
        {
            _APIManager.GenerateDevice(firmwareArticleNumber, firmwareVersion, deviceArticleNumber, systemArticleNumber);
        }

        /// <summary>
        /// Searches devices on the ports whose identifiers are not in <paramref name="identifiers"/> (the devices already open).
        /// </summary>
        public void SearchDevicesSync(HashSet<uint> identifiers = null)
        {
            var occupiedPorts = BALManager.AvailablePorts
                .Where(port => identifiers != null && uint.TryParse(Regex.Match(port, @"\d+").Value, out uint identifier) && identifiers.Contains(identifier))
                .ToArray();

            _APIManager.SearchDevices(occupiedPorts);
        }

        /// <summary>
        /// Searches devices in the background, see <see cref="SearchDevicesSync"/>.
        /// </summary>
        public Task SearchDevicesAsync(HashSet<uint> identifiers = null)
        {
            return Task.Run(() => SearchDevicesSync(identifiers));
        }

        /// <summary>
        /// Completes a CANopen node behind a converter from the motor database.
        /// </summary>
        public ICommunicator CompleteDevice(ICommunicator controllerBoard)
        {
            if (controllerBoard is CANOpenDriver driver)
            {
                var identity = (SDOTable)driver.SDODictionary[0x1018];
                identity[0x3].Update();
                var systemArticle = identity[0x3].Value;

                if (systemArticle != 0)
                {
                    var system = new CANOpenDriveSystem(driver)
                    {
                        DriveUnitArticleNumber = (int)(systemArticle >> 8),
                        DriveUnitArticleIndex = (byte)systemArticle
                    };
                    _DBManager.CompleteDevice(system);
                    return system;
                }

                var board = new ExtendedCANOpenControllerBoard(driver);
                _DBManager.CompleteDevice(board);
                return board;
            }

            throw new ArgumentException($"Device {controllerBoard} is no CANopen node.", nameof(controllerBoard));
        }

        /// <summary>
        /// Turns a device found on a serial port into the model's device and completes it from the motor database:
        /// a drive whose tracking data names a system article becomes a drive system.
        /// </summary>
        private ISerialCommunicator CompleteSerialDevice(ISerialCommunicator device)
        {
            switch (device)
            {
                case SerialDriver driver:
                    var systemArticle = driver.TrackingList.SelectMany(table => table).FirstOrDefault(point => point.KMMTag == KMMTag.DUArticleNumber)?.RawValue;

                    if (systemArticle != null && (systemArticle[1] | systemArticle[2] | systemArticle[3]) != 0)
                    {
                        var system = new SerialDriveSystem(driver)
                        {
                            DriveUnitArticleNumber = systemArticle[1] + (systemArticle[2] << 8) + (systemArticle[3] << 16),
                            DriveUnitArticleIndex = systemArticle[0]
                        };
                        _DBManager.CompleteDevice(system);
                        return system;
                    }

                    var board = new ExtendedSerialControllerBoard(driver);
                    _DBManager.CompleteDevice(board);
                    return board;

                case CANOpenConverter converter:
                    var extendedConverter = new ExtendedCANOpenConverter(converter);
                    _DBManager.CompleteDevice(extendedConverter);
                    return extendedConverter;

                default:
                    throw new ArgumentException($"Unknown device type {device?.GetType()}.", nameof(device));
            }
        }

        #endregion
    }
}
