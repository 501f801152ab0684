/*
 * Wraps a serial drive system model so WPF views can bind to its live data, commands and settings.
 * The constructor decides which data tables `Update` polls, binds the device commands found by
 * `KMMTag` into delegates, and wraps the device settings as visual setting points. `Update` reads
 * the polled tables and pushes the values into properties that raise `PropertyChanged`. The drive
 * methods turn user values (rpm, position, torque, homing mode) into command arguments, and
 * `ExportDeviceInformation` writes every tracking data point to a semicolon-separated file.
 * `Ping`, `Update`, the sequence header read, the drive methods and the export all lock on the
 * instance, so only one of them talks to the device at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;

using Microsoft.Win32;

using Zalretec.KM.Framework;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.HAL.Model.DataPoints;
using Zalretec.KMAPI.HAL.Model.SettingPoints;

using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using Zalretec.KMM.UI.WPF.Models.Visuals.DataPoints;
using Zalretec.KMM.UI.WPF.Properties;
using Zalretec.KMM.UI.WPF.ViewModels;




namespace Zalretec.KMM.UI.WPF.Models.Visuals
{
    // portable datatype to show on UI
    public class VSerialDriveSystem : Model.Devices.SerialDriveSystem, INotifyPropertyChanged, IVisualDriveSystem, IVisualControllerBoard, IVisualElement
    {
        /// <summary>
        /// Raised through `OnPropertyChanged`, which `SetProperty` calls only when a value actually
        /// changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stays "N/A" until `Update` reads a `CurrentStateOfController` point. The sequence
        /// properties test this text, so it must never be null.
        /// </summary>
        string _Status = "N/A";

        List<string> _ErrorsList = new List<string>();

        /// <summary>
        /// NaN means "not read yet". `TemperatureString` and `TotalRuntimeString` render NaN as
        /// "N/A".
        /// </summary>
        double _Temperature = double.NaN;

        double _TotalRuntime = double.NaN;
        /// <summary>
        /// `Update` replaces this collection with a new one rather than editing it in place, so
        /// bindings follow the property change, not collection events.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, int>> _ErrorCountersCollection = new ObservableCollection<KeyValuePair<string, int>>();

        private double _CurrentPosition = double.NaN;
        private List<string> _DigitalInputsStatusList = new List<string>();

        private ObservableCollection<KeyValuePair<string, string>> _AnalogInputCollection = new ObservableCollection<KeyValuePair<string, string>>();

        bool _IsSelected = false;
        private string _SequenceHeader;
        private string _SequenceHeaderDisplayed;
        private Version _SequenceVersion;
        private byte? _SequenceMemoryUsage;

        /// <summary>
        /// Starts true only when the application settings put the app in Admin mode.
        /// </summary>
        private bool _ShowTestFunctions = Properties.Settings.Default.CurrentAppMode == AppMode.Admin;
        private bool _IsTesting;

        private string _DeviceInfoStatusString = "";

        /// <summary>
        /// These are the tables `Update` polls. The constructor fills the list, and the copy
        /// constructor assigns the same list instance, so both objects share it.
        /// </summary>
        private List<IDataTable> _UpdateList = new List<IDataTable>();

        /// <summary>
        /// Each delegate stays null when the device offers no matching command. `CanReset`,
        /// `CanRotate`, `CanGoToPosition` and `CanHoming` report exactly that.
        /// </summary>
        private Action _ResetFunction;
        private Action<short> _RotateFunction;
        private Action<byte, int> _GoToPosFunction;
        private Action<byte, ushort, sbyte> _HomingFunction;

        // relayCommands
        ICommand _DisconnectCommand;
        ICommand _OpenControllerDatasheetCommand;
        ICommand _OpenMotorDatasheetCommand;
        ICommand _OpenDriveSystemDatasheetCommand;
        ICommand _OpenComProtocolCommand;
        ICommand _ExportDeviceInformationCommand;
        ICommand _StartTestsCommand;

        #region export device info
        /// <summary>
        /// The column order matches the fields written for each data point in
        /// `ExportDeviceInformation`: index, name, raw value, formatted value, unit.
        /// </summary>
        private string _ExportInfoTableHeader => string.Join(";", new[] { "Index", "Parameter", "RawValue", "Value", "Unit" });

        #endregion export device info


        /// <summary>
        /// Copies the command delegates, the polled table list and the settings collection from
        /// `other` as references, so both instances drive the same command objects and setting
        /// points. `IsSelected` is set through the property, so its setter logic runs here as well.
        /// </summary>
        protected internal VSerialDriveSystem(VSerialDriveSystem other)
            : base(other)
        {
            _ResetFunction = other._ResetFunction;
            _RotateFunction = other._RotateFunction;
            _GoToPosFunction = other._GoToPosFunction;
            _HomingFunction = other._HomingFunction;

            _UpdateList = other._UpdateList;
            IsSelected = other.IsSelected;


            SettingsCollection = other.SettingsCollection;
        }

        /// <summary>
        /// Wraps a serial drive system for the UI: the live data tables, the drive commands (by their KMMTag, as
        /// <see cref="VSerialControllerBoard"/> does) and the visual setting points.
        /// </summary>
        public VSerialDriveSystem(Model.Devices.SerialDriveSystem serialDriveSystem)
            : base(serialDriveSystem)
        {
            // tables holding the live data shown by Update()
            foreach (var table in TrackingList.Concat(OnlineList))
            {
                // A table is polled only if it contains at least one of the tags that the `Update`
                // switch handles. Tables without such points are skipped to save device traffic.
                if (table.Any(p =>
                    p.KMMTag == KMMTag.CurrentStateOfController
                    || p.KMMTag == KMMTag.ErrorWord
                    || p.KMMTag == KMMTag.Temperature
                    || p.KMMTag == KMMTag.CurrentPosition
                    || p.KMMTag == KMMTag.TotalRuntime
                    || p.KMMTag == KMMTag.ErrorCounter
                    || p.KMMTag == KMMTag.AnalogInputValue0
                    || p.KMMTag == KMMTag.DigitalInputState))
                {
                    _UpdateList.Add(table);
                }
            }

            // drive commands
            var resetCommand = CommandsList.FirstOrDefault(c => c.KMMTag == KMMTag.CmdReset);
            // When the command is missing, `_ResetFunction` stays null and `Reset` silently does
            // nothing.
            if (resetCommand != null)
            {
                _ResetFunction = () => resetCommand.Send();
            }

            var rotateCommand = CommandsList.FirstOrDefault(c => c.KMMTag == KMMTag.RotateCommand);
            if (rotateCommand != null)
            {
                // The device command takes its arguments as strings, so the speed is sent as its
                // decimal text, for example -150 as "-150".
                _RotateFunction = speed => rotateCommand.Send(speed.ToString());
            }

            var goToPositionCommand = CommandsList.FirstOrDefault(c => c.KMMTag == KMMTag.GoToPositionCommand);
            if (goToPositionCommand != null)
            {
                // The arguments are passed in the order mode, then position. `GoToPosition` always
                // passes mode 1.
                _GoToPosFunction = (mode, position) => goToPositionCommand.Send(mode.ToString(), position.ToString());
            }

            var homingCommand = CommandsList.FirstOrDefault(c => c.KMMTag == KMMTag.HomingCommand);
            if (homingCommand != null)
            {
                // Argument order is mode, timeout, speed. The homing methods below build the mode
                // byte.
                _HomingFunction = (mode, timeout, speed) => homingCommand.Send(mode.ToString(), timeout.ToString(), speed.ToString());
            }

            // settings
            SettingsCollection = GenerateSettings(serialDriveSystem.Settings);
            foreach (var sp in SettingsCollection)
            {
                linkStoreReset(sp);
            }
        }

		/// <summary>
		/// Opens the URI through the shell. Every exception is swallowed, including a null `uri`,
		/// so a failed launch has no visible effect.
		/// </summary>
		static void OpenWebsite(Uri uri)
		{
			try
			{
				Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
			}
			catch
			{
				// do nothing
			}
		}

		/// <summary>
		/// Maps each setting row to its visual wrapper by runtime type: numeric, enum or bitfield.
		/// Rows of any other type are dropped. A null or unreadable table gives an empty
		/// collection.
		/// </summary>
		static ObservableCollection<IVisualSettingPoint> GenerateSettings(ISettingsTable table)
		{
			var outCollection = new ObservableCollection<IVisualSettingPoint>();

			if (table != null && table.CanRead)
			{
				foreach (var tableRow in table)
				{
					if (tableRow is NumericSettingPoint np)
					{
						outCollection.Add(new VNumericSettingPoint(np));
						// `continue` makes the first matching type win, so a row is never wrapped
						// twice.
						continue;
					}

					if (tableRow is EnumSettingPoint ep)
					{
						outCollection.Add(new VEnumSettingPoint(ep));
						continue;
					}

					if (tableRow is BitfieldSettingPoint bp)
					{
						outCollection.Add(new VBitfieldSettingPoint(bp));
					}
				}
			}

			return outCollection;
		}

		/// <summary>
		/// Appends the identifier, for example "…[COM 3]" for a real port or "…[SIM 3]" for a
		/// simulated one.
		/// </summary>
		public override string ToString()
		{
			return base.ToString() + "[" + IdentifierString + "]";
		}

		#region INotifyPropertyChanged Members

		
        /// <summary>
        /// Calls to this method are removed from non-DEBUG builds. The check uses the component
        /// model's property list for this instance.
        /// </summary>
        [Conditional("DEBUG")]
        private void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,   
            // public, instance property on this object.  
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                throw new ArgumentNullException(this.GetType().Name + " does not contain property " + propertyName + "!");
            }
        }

        #endregion IStatusMonitor

       
        uint IVisualElement.Identifier => (uint)((Communicator<int>)this).Identifier;

        public string IdentifierString
        {
            // Selects the prefix by `IsSimulated`: identifier 4 gives "COM 4", or "SIM 4" when
            // simulated.
            get { return !IsSimulated ? $"COM {((Communicator<int>)this).Identifier}" : $"SIM {((Communicator<int>)this).Identifier}"; }
        }

        public string ArticleNumberIndexString
        {
            // The index is zero-padded to three digits: article 1234 with index 5 gives
            // "1234.005".
            get { return $"{DriveUnitArticleNumber}.{DriveUnitArticleIndex:000}"; }
        }

        /// <summary>
        /// True only when a bootloader exists and its file name is not null or empty.
        /// </summary>
        public bool HasBootloader => Bootloader != null && (!String.IsNullOrEmpty(Bootloader.FileName));

        public bool CanReset => _ResetFunction != null;

        public bool CanRotate => _RotateFunction != null;

        public bool CanGoToPosition => _GoToPosFunction != null;

        public bool CanHoming => _HomingFunction != null;

        public bool DatasheetDeposited => DatasheetLink != null;

        public bool MotorDatasheetDeposited => Motor?.DatasheetLink != null;

        public bool DriveSystemDatasheetDeposited => DriveUnitDatasheetLink != null;

        /// <summary>
        /// The mediator is notified before the connection closes, so listeners can still reach the
        /// device while they react.
        /// </summary>
        void Disconnect()
        {
            Logger.Debug($"Disconnect {IdentifierString}");

            Mediator.Notify(MediatorToken.DisconnectDevice, this);

            CloseConnection();
        }

        public bool IsSelected
        {
            get { return _IsSelected; }

            set
            {
                // The extra work runs only when the value changes to true. It re-reads the drive
                // unit setting and refreshes the position text, because the position format
                // depends on that setting.
                if (SetProperty(ref _IsSelected, value) && _IsSelected)
                {
                    var unitSetting = SettingsCollection.FirstOrDefault(s => s.KMMTag == KMMTag.DriveUnitSetting) as VEnumSettingPoint;

                    unitSetting?.Update();

                    OnPropertyChanged(nameof(CurrentPositionString));
                }
            }
        }

        public string Status
        {
            get { return _Status; }

            private set
            {
                // The three sequence properties read `Status`, so they are re-raised whenever the
                // status text changes.
                if (SetProperty(ref _Status, value))
                {
                    OnPropertyChanged(nameof(SequenceHeader));
                    OnPropertyChanged(nameof(SequenceHeaderDisplayed));
                    OnPropertyChanged(nameof(SequenceVersionString));
                }
            }
        }

        /// <summary>
        /// After `Update`, the list holds error texts with "|" separators between them, so any
        /// entry makes this true.
        /// </summary>
        public bool HasErrors => ErrorsList.Count > 0;

        public List<string> ErrorsList
        {
            get{ return _ErrorsList; }

            set
            {
                // Lists compare by reference here, so each new list assigned by `Update` raises
                // change notifications even when its contents are the same.
                if (SetProperty(ref _ErrorsList, value))
                {
                    OnPropertyChanged(nameof(HasErrors));
                }
            }
        }

        public double Temperature
        {
            get { return _Temperature; }

            private set
            {
                if (SetProperty(ref _Temperature, value))
                {
                    OnPropertyChanged(nameof(TemperatureString));
                }
            }
        }

        public string TemperatureString
        {
            // For example, 42 gives "42 °C".
            get { return !Double.IsNaN(Temperature) ? $"{Temperature} °C" : "N/A"; }
        }

        public double TotalRuntime
        {
            get { return _TotalRuntime; }

            private set
            {
                if (SetProperty(ref _TotalRuntime, value))
                {
                    OnPropertyChanged(nameof(TotalRuntimeString));
                }
            }
        }

        public string TotalRuntimeString
        {
            // Prints at most two decimals: 12.345 gives "12.35 h" and 12 gives "12 h".
            get { return !Double.IsNaN(TotalRuntime) ? $"{TotalRuntime:0.##} h" : "N/A"; }
        }

        public ObservableCollection<KeyValuePair<string, int>> ErrorCountersCollection
        {
            get { return _ErrorCountersCollection; }

            private set
            {
                SetProperty(ref _ErrorCountersCollection, value);
            }
        }

        public double CurrentPosition
        {
            get { return _CurrentPosition; }

            private set
            {
                if (SetProperty(ref _CurrentPosition, value))
                {
                    OnPropertyChanged(nameof(CurrentPositionString));
                }
            }
        }

        public string CurrentPositionString
        {
            get
            {
                {
                    // Without an enum-typed drive unit setting, the result is "N/A" even when a
                    // position has been read.
                    if (SettingsCollection.FirstOrDefault(s => s.KMMTag == KMMTag.DriveUnitSetting) is VEnumSettingPoint unitSetting)
                    {
                        if (Double.IsNaN(CurrentPosition))
                        {
                            return "N/A";
                        }

                        // For a device value of 1 (degrees) the text shows one decimal, so 12.34
                        // shows as 12.3 followed by the unit text. Any other value prints the
                        // number as stored.
                        return unitSetting.DeviceValue == 1 ? $"{CurrentPosition:0.0}{PositioningUnitString}" : $"{CurrentPosition}{PositioningUnitString}";
                    }
                }

                return "N/A";
            }
        }

        public PositionUnit PositioningUnit
        {
            get
            {
                // Device value 0 gives micrometers and 1 gives degrees. Any other value, or a
                // missing setting, falls through to `Unknown`.
                if (SettingsCollection.FirstOrDefault(s => s.KMMTag == KMMTag.DriveUnitSetting) is VEnumSettingPoint unitSetting)
                {
                    switch (unitSetting.DeviceValue)
                    {
                        case 0: return PositionUnit.Micrometer;

                        case 1: return PositionUnit.Degree;
                    }
                }

                return PositionUnit.Unknown;
            }
        }

        public string PositioningUnitString
        {
            get
            {
                switch (PositioningUnit)
                {
                    // The displayed unit text comes from each enum member's description.
                    case PositionUnit.Micrometer: return PositionUnit.Micrometer.GetDescription();
                    
                    case PositionUnit.Degree: return PositionUnit.Degree.GetDescription();

                    default: return PositionUnit.Unknown.GetDescription();
                }
            }
        }

        public List<string> DigitalInputsStatusList
        {
            get { return _DigitalInputsStatusList; }

            set
            {
                if (SetProperty(ref _DigitalInputsStatusList, value))
                {
                    OnPropertyChanged(nameof(DigitalInputsString));
                }
            }
        }

        public string DigitalInputsString
        {
            get
            {
                // Entries are joined with " | ": "1:ON " and "2:OFF" give "1:ON  | 2:OFF". The
                // `Substring` cuts the trailing three-character separator. An empty list gives
                // "N/A".
                if (DigitalInputsStatusList.Count > 0)
                {
                    var ret = string.Empty;

                    foreach(string di in DigitalInputsStatusList)
                    {
                        ret += di + " | ";
                    }

                    return ret.Substring(0, ret.Length - 3);
                }

                return "N/A";
            }
        }

        public ObservableCollection<KeyValuePair<string, string>> AnalogInputCollection
        {
            get { return _AnalogInputCollection; }
            private set { SetProperty(ref _AnalogInputCollection, value); }
        }

        /// <summary>
        /// Get-only, so it is assigned only in the constructors. Both the position properties and
        /// `IsSelected` search it for the drive unit setting.
        /// </summary>
        public ObservableCollection<IVisualSettingPoint> SettingsCollection { get; }

        public string SequenceHeader
        {
            get
            {
                // Case-insensitive test for "sps" in the status text. When it is absent, the
                // placeholder resource is returned and the stored header is ignored.
                if (!Status.ToLower().Contains("sps"))
                    return Resources.NoActiveSequenceString;

                return _SequenceHeader;
            }

            set
            {
                if (SetProperty(ref _SequenceHeader, value))
                {
                    OnPropertyChanged(nameof(SequenceHeaderDisplayed));
                }
            }
        }

        public string SequenceHeaderDisplayed
        {
            get
            {
                if (!Status.ToLower().Contains("sps"))
                    return Resources.NoActiveSequenceString;

                // Headers longer than 20 characters are cut to 20 and given "...": a 25-character
                // header shows as 23 characters. Null and short headers pass through unchanged.
                if (_SequenceHeader == null || _SequenceHeader.Length <= 20)
                    return _SequenceHeader;

                return _SequenceHeader.Substring(0, 20) + "...";
            }

            set
            {
                SetProperty(ref _SequenceHeaderDisplayed, value);
            }
        }

        public Version SequenceVersion
        {
            get
            {
                return _SequenceVersion;
            }

            set
            {
                if (SetProperty(ref _SequenceVersion, value))
                {
                    OnPropertyChanged(nameof(SequenceVersionString));
                }
            }
        }

        public string SequenceVersionString
        {
            get
            {
                // Empty text when no sequence is active or the version is still unknown.
                if (!Status.ToLower().Contains("sps"))
                    return "";

                return SequenceVersion?.ToString() ?? "";
            }
        }

        public bool HasMemoryUsage
        {
            get
            {
                return _SequenceMemoryUsage != null;
            }
        }

        public byte? SequenceMemoryUsage
        {
            get
            {
                return _SequenceMemoryUsage ?? default;
            }

            set
            {
                // `HasMemoryUsage` depends on this field being non-null, so it is re-raised with
                // each change.
                if (SetProperty(ref _SequenceMemoryUsage, value))
                {
                    OnPropertyChanged(nameof(HasMemoryUsage));
                }
            }
        }


        public bool ShowAdminFunctions
        {
            get { return _ShowTestFunctions; }

            set
            {
                SetProperty(ref _ShowTestFunctions, value);
            }
        }

        public bool IsTesting
        {
            get { return _IsTesting; }

            set
            {
                SetProperty(ref _IsTesting, value);
            }
        }

        public string DeviceInfoStatusString
        {
            get { return _DeviceInfoStatusString; }
            set { SetProperty(ref _DeviceInfoStatusString, value); }
        }

        #region commands

        public ICommand DisconnectCommand
        {
            // Each command is created on first access and then cached in its field, so bindings
            // always receive the same instance.
            get { return _DisconnectCommand ?? (_DisconnectCommand = new RelayCommand(obj => Disconnect())); }
        }

        public ICommand OpenControllerDatasheetCommand
        {
            get { return _OpenControllerDatasheetCommand ?? (_OpenControllerDatasheetCommand = new RelayCommand(obj => OpenWebsite(ControllerDatasheetLink))); }
        }

        public ICommand OpenComProtocolCommand
        {
            get { return _OpenComProtocolCommand ?? (_OpenComProtocolCommand = new RelayCommand(obj => OpenWebsite(ProtocolLink))); }
        }

        public ICommand OpenMotorDatasheetCommand
        {
            // This is the only command here with a CanExecute predicate. It is disabled when the
            // motor has no datasheet link.
            get { return _OpenMotorDatasheetCommand ?? (_OpenMotorDatasheetCommand = new RelayCommand(obj => OpenWebsite(Motor.DatasheetLink), obj => MotorDatasheetDeposited)); }
        }

        public ICommand OpenDriveSystemDatasheetCommand
        {
            get { return _OpenDriveSystemDatasheetCommand ?? (_OpenDriveSystemDatasheetCommand = new RelayCommand(obj => OpenWebsite(DriveUnitDatasheetLink))); }
        }

        public ICommand ExportDeviceInformationCommand
        {
            get { return _ExportDeviceInformationCommand ?? (_ExportDeviceInformationCommand = new RelayCommand(obj => ExportDeviceInformation())); }
        }

        public ICommand StartTestsCommand
        {
            get
            {
                return _StartTestsCommand ?? (_StartTestsCommand = new RelayCommand(o =>
                {
                    // Starting the test only sends a mediator notification with this device;
                    // whoever subscribes to that token does the work.
                    Mediator.Notify(MediatorToken.StartDeviceTest, this);
                }));
            }
        }

        #endregion

        // wrapping "OnPropertyChanged"
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising the event harmless when nothing is
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares with `object.Equals` and assigns and notifies only on change, then returns
        /// whether it changed. `CallerMemberName` fills in the name, so it must be called directly
        /// from the property's setter.
        /// </summary>
        protected bool SetProperty<T>(ref T reference, T newValue, [CallerMemberName]string propertyName = null)
        {
            if (!object.Equals(reference, newValue))
            {
                reference = newValue;

                OnPropertyChanged(propertyName);

                return true;
            }

            return false;
        }

        #region ComFunctions

        /// <summary>
        /// An unknown device counts as reachable without any traffic. A known device is probed by
        /// updating its first tracking table under the instance lock; `First` throws if
        /// `TrackingList` is empty.
        /// </summary>
        public bool Ping()
        {
            var ret = true;

            if (IsKnown)
			{
				lock (this)
				{
					ret = TrackingList.First().Update();
				}
			}
			else
				return true;

			return ret;
		}

		/// <summary>
		/// Error texts, digital inputs, counters and analog values are collected into locals that
		/// stay null until a matching point appears. After the loop they are published in one
		/// assignment each, so bindings never see a half-filled list.
		/// </summary>
		public bool Update()
        {
			if (IsKnown)
			{
				var ret = true;

				List<string> errors = null;
				List<string> digitalInputs = null;
				ObservableCollection<KeyValuePair<string, int>> errorCounters = null;

				ObservableCollection<KeyValuePair<string, string>> analogInputCollection = null;

				lock (this)
				{
					try
					{
						// Update every entry of _UpdateList to update VisualStatus or ErrorList
						foreach (var table in _UpdateList)
						{
							if (table.Update())
							{
								// Only points that carry a tag are examined, and `ClassTag` points
								// are skipped.
								foreach (var dataPoint in table.Where(dp => dp.KMMTag != null))
								{
									switch (dataPoint.KMMTag)
									{
										case KMMTag.ClassTag:
											continue;

										// DataPoint with Tag="DDL_StC" for the Current State of the controller
										// the an enumeration DataPoint Object can have different representations
										// eg. ToString() converts into binary or something
										// or Value
										// this data point holds the an integer (enum index)
										// + a string value representing the enum element
										// here we store only the string value
										// NOTE: the element index can be receveid via ((EnumDataPoint)dataPoint).Value.Item1
										case KMMTag.CurrentStateOfController:
											// `Item2` of the parsed value is the enum element's
											// text. A null text shows as "N/A".
											Status = (((EnumDataPoint)dataPoint).GetParsedValue().Item2) ?? "N/A";
											continue;

										// this dataPoint is a BitField with Tag="DDL_Err"
										// like all bitFields it should have an index call (Name="")
										// - it gives back e.g. tuple<string,bool> for the
										// ErrorText and state. see usage below
										case KMMTag.ErrorWord:
											// The list is created as soon as an error word point
											// exists, even with no bit set. Publishing that empty
											// list later is what clears earlier errors.
											if (errors == null)
												errors = new List<string>();

											if (!(dataPoint is BitfieldDataPoint data))
												continue;

											// Walks every bit (`Size` bytes × 8). Each set bit
											// adds its text followed by "|": with bits 0 and 3
											// set, the list becomes [text0, "|", text3, "|"].
											for (byte i = 0; i < data.Size * 8; ++i)
												if (data[i].Item2)
												{
													errors.Add(data[i].Item1);
													errors.Add("|");
												}
											
											continue;

										case KMMTag.Temperature:
											Temperature = ((UByteDataPoint)dataPoint).GetFormatedValue();
											continue;

										case KMMTag.CurrentPosition:
											// In degree mode the raw value is divided by 10,
											// mirroring the ×10 in `GoToPosition`: 1234 becomes
											// 123.4. The unit is read from the settings at that
											// moment.
											CurrentPosition = PositioningUnit == PositionUnit.Degree
                                                ? ((SIntegerDataPoint)dataPoint).GetFormatedValue() / 10d
                                                : ((SIntegerDataPoint)dataPoint).GetFormatedValue();

                                            continue;

										case KMMTag.TotalRuntime:
											TotalRuntime = ((UIntegerDataPoint)dataPoint).GetFormatedValue();
											continue;

										case KMMTag.ErrorCounter:
											if (errorCounters == null)
											{
												errorCounters = new ObservableCollection<KeyValuePair<string, int>>();
											}

											// Each error counter point adds one name/count pair,
											// and the count is cast to `int`.
											var kvpError = new KeyValuePair<string, int>(dataPoint.Name, (int)((UShortDataPoint)dataPoint).GetFormatedValue());

											errorCounters.Add(kvpError);

											continue;

										case KMMTag.AnalogInputValue0:
											if (analogInputCollection == null)
											{
												analogInputCollection = new ObservableCollection<KeyValuePair<string, string>>();
											}

											// The value is shown with one decimal followed by a
											// space and the point's unit, so 12 reads "12.0" then
											// the unit.
											var kvpAnalog = new KeyValuePair<string, string>(dataPoint.Name, ((UShortDataPoint)dataPoint).GetFormatedValue().ToString("0.0") + " " + dataPoint.Unit);

											analogInputCollection.Add(kvpAnalog);

											continue;

										case KMMTag.DigitalInputState:
											if(digitalInputs == null)
											{
												digitalInputs = new List<string>();
											}

											if (!(dataPoint is BitfieldDataPoint diData))
												continue;

											for (byte i = 0; i < diData.Size * 8; ++i)
											{
												var diDataText = diData[i].Item1;

												// Only bits whose text contains "DI" are listed,
												// with the "DI_" prefix removed: a set bit "DI_3"
												// gives "3:ON " and a cleared one gives "3:OFF". The
												// trailing space in "ON " pads it to the width of
												// "OFF".
												if (diDataText.Contains("DI"))
												{
													digitalInputs.Add(diDataText.Replace("DI_","") + ":" + (diData[i].Item2 ? "ON " : "OFF"));
												}											
											}

											// Assigned once per digital input point. The list is
											// new on each `Update` call, so the reference
											// comparison in `SetProperty` always sees a change.
											DigitalInputsStatusList = digitalInputs;
											continue;
									}
								}
							}
							else
							throw new ApplicationException("Can't update selected device!");
						}
					}
					catch (ApplicationException)
					{
						// "COMError" is appended after any error texts already collected. Values
						// published earlier in this call through property setters remain.
						if (errors == null)
							errors = new List<string>();

						errors.Add("COMError");
						errors.Add("|");

						ret = false;
					}
					catch (Exception exc)
					{
						Console.WriteLine(exc);
						throw exc;
					}

					if (errors != null)
					{
						// Removes the trailing "|" separator, for example [text0, "|", text3, "|"]
						// becomes [text0, "|", text3]. When no error word point and no exception
						// occur, `errors` stays null and the previous `ErrorsList` is kept.
						if (errors.Count > 1)
							errors.RemoveAt(errors.Count - 1);

						ErrorsList = errors;
					}

					// The counter and analog collections are replaced only when at least one such
					// point was read. Otherwise the previous values stay visible.
					if (errorCounters != null)
					{
						ErrorCountersCollection = errorCounters;
					}

					if(analogInputCollection != null)
					{
						AnalogInputCollection = analogInputCollection;
					}
				}

				return ret;
			}

			// An unknown device is not polled and reports success.
			return true;
        }

        /// <summary>
        /// Reads the sequence header in one of two ways. If the device has a single header command,
        /// the version is at index 1 and the text at index 3. Otherwise it uses separate
        /// first-part, second-part and version commands. Failures are logged and shown to the user,
        /// and the previous values are kept.
        /// </summary>
        public void UpdateSequenceHeader()
        {
            lock (this)
            {
                if (CommandsList.Any(c => c.KMMTag == KMMTag.DriveUnitSequenceHeader))
                {
                    try
                    {
                        var commandSequenceHeader = CommandsList.First(c => c.KMMTag == KMMTag.DriveUnitSequenceHeader);
                        commandSequenceHeader.Send();

                        var version = (ushort)((NumericalDataPoint<ushort>)commandSequenceHeader[1]).GetFormatedValue();
                        // High nibble is major, next nibble is minor, low byte is build: 0x1203
                        // gives version 1.2.3.
                        SequenceVersion = new Version((version >> 12) & 0x0F, (version >> 8) & 0x0F, (byte)version);

                        var dataString = (commandSequenceHeader[3] as StringDataPoint).Value as string;

                        var sequenceString = string.Empty;

                        // Characters not in the allowed set from the application settings are
                        // dropped.
                        foreach(var c in dataString)
                        {
                            if (Properties.Settings.Default.AllowedSequenceDescriptionChars.Contains(c))
                                sequenceString += c.ToString();
                        }
                        
                        SequenceHeader = sequenceString;
                    }
                    catch (TimeoutException timeex)
                    {
                        Logger.Warning(@"Timeout exception during ""UpdateSequenceHeader"".", timeex);
                        KmmMessenger.Show(timeex);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(@"Unexpected exception during ""UpdateSequenceHeader"".", ex);
                        KmmMessenger.Show(ex);
                    }
                }
                else if(CommandsList.Any(c => c.KMMTag == KMMTag.SequenceHeaderFirstPart) && CommandsList.Any(c => c.KMMTag == KMMTag.SequenceHeaderSecondPart) && CommandsList.Any(c => c.KMMTag == KMMTag.SequenceHeaderVersion))
                {
                    try
                    {
                        var commandHeaderFirst = CommandsList.First(c => c.KMMTag == KMMTag.SequenceHeaderFirstPart);
                        commandHeaderFirst.Send();

                        var headerString = (commandHeaderFirst[1] as StringDataPoint).Value as string;

                        var commandHeaderSecond = CommandsList.First(c => c.KMMTag == KMMTag.SequenceHeaderSecondPart);
                        commandHeaderSecond.Send();

                        headerString += (commandHeaderSecond[1] as StringDataPoint).Value as string;

                        // The header is built through the property, so every accepted character
                        // raises change notifications. The first branch builds a local string
                        // instead.
                        SequenceHeader = string.Empty;

                        foreach (var c in headerString)
                        {
                            if (Properties.Settings.Default.AllowedSequenceDescriptionChars.Contains(c))
                                SequenceHeader += c.ToString();
                        }

                        var commandVersion = CommandsList.First(c => c.KMMTag == KMMTag.SequenceHeaderVersion);
                        commandVersion.Send();
                        var version = (ushort)((NumericalDataPoint<ushort>)commandVersion[1]).GetFormatedValue();

                        SequenceVersion = new Version((version >> 12) & 0x0F, (version >> 8) & 0x0F, (byte)version);
                    }
                    catch (TimeoutException timeex)
                    {
                        Logger.Warning(@"Timeout exception during ""UpdateSequenceHeader"".", timeex);
                        KmmMessenger.Show(timeex);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(@"Unexpected exception during ""UpdateSequenceHeader"".", ex);
                        KmmMessenger.Show(ex);
                    }
                }
            }
        }
        #endregion ComFunctions

        #region DriveFunctions
        /// <summary>
        /// These explicit interface members simply forward the release flags from the base model.
        /// </summary>
        bool IVisualDriveSystem.IsMotorReleased => base.IsMotorReleased;

        bool IVisualDriveSystem.IsDriveUnitReleased => base.IsDriveUnitReleased;
        bool IVisualControllerBoard.IsDriverReleased => base.IsDriverReleased;

        /// <summary>
        /// The command is looked up again at invocation time. Each action is null when the device
        /// lacks the store-flash or reset command.
        /// </summary>
        private void linkStoreReset(IVisualSettingPoint sp)
        {
			sp.StoreParameterAction = CommandsList.Any(c => c.KMMTag == KMMTag.DriveUnitSequenceStoreFlash) ? (Action)(() => CommandsList.First(c => c.KMMTag == KMMTag.DriveUnitSequenceStoreFlash).Send()) : null;
            sp.ResetDeviceAction = CommandsList.Any(c => c.KMMTag == KMMTag.DriveUnitSequenceReset) ? (Action)(() => CommandsList.First(c => c.KMMTag == KMMTag.DriveUnitSequenceReset).Send()) : null;
        }

        public void Reset()
        {
            lock (this)
            {
                _ResetFunction?.Invoke();

                // Sleeping inside the lock keeps every other locked device call waiting for 50 ms
                // after the reset.
                Thread.Sleep(50);
            }
        }

        public void Rotate(float speedRpm)
        {
            // Converts rpm to tenths, clamps to the `short` range and rounds: 12.34 rpm gives 123,
            // and 5000 rpm (50000) is clamped to 32767.
            var speed = (short)Math.Round((Math.Min(Int16.MaxValue, Math.Max(Int16.MinValue, speedRpm * 10))));

            lock(this)
            {
                _RotateFunction?.Invoke(speed);
            }
        }

        public void GoToPosition(float position)
        {
            int pos;
            
            if (PositioningUnit == PositionUnit.Degree)
            {
                // Degrees are sent in tenths (90.5 becomes 905) and micrometers as whole units.
                // Both are clamped before rounding, and the mode argument is always 1.
                pos = (int)Math.Round(Math.Min(214748364.7f, Math.Max(-214748364.7f, position * 10)));
            }
            else
            {
                pos = (int)Math.Round(Math.Min(2147483647.0f, Math.Max(-2147483647.0f, position)));
            }

            lock(this)
            {
                _GoToPosFunction?.Invoke(1, pos);
            }
        }

        public void SaveHomePosition()
        {
            lock(this)
            {
                // Sends mode 0 with timeout 0 and speed 0.
                _HomingFunction(0, 0, 0);
            }
        }

        public void StartHomingOnStall(sbyte speed, ushort timeout, byte torque)
        {
            // Torque in percent is capped at 100, scaled to 0–15 and added to 16. Torque 100 gives
            // mode 31. Torque 50 gives 7.5, which `Math.Round` rounds to even, 8, so mode 24.
            var adjustedTorque = ((float)(Math.Min((byte)100, torque))) / 100f * 15f;
            var mode = (byte)(16 + Math.Round(adjustedTorque));
            lock (this)
            {
                _HomingFunction(mode, timeout, speed);
            }
        }

        public void StartHomingOnInput(sbyte speed, ushort timeout, byte input, HomingMode mode)
        {
            // The homing mode sets the high nibble and the input number is added to it:
            // `SingleMoveOnRisingEdge` with input 2 gives 0x32. An unlisted mode leaves the flags
            // at 0, so only the input is sent.
            var flags = (byte)0;

            switch(mode)
            {
                case HomingMode.SingleMoveOnFallingEdge:
                    flags = 0x20;
                    break;

                case HomingMode.SingleMoveOnRisingEdge:
                    flags = 0x30;
                    break;

                case HomingMode.DoubleMoveOnFallingEdge:
                    flags = 0x40;
                    break;

                case HomingMode.DoubleMoveOnRisingEdge:
                    flags = 0x50;
                    break;
            }

            lock(this)
            {
                _HomingFunction((byte)(flags + input), timeout, speed);
            }
        }

        #endregion DriveFunctions

        #region device info
        /// <summary>
        /// Function for extracting all device information and export it to a csv file.
        /// </summary>
        public void ExportDeviceInformation()
        {
            // The proposed file name is built from the product name and serial number, and the
            // filter allows only .csv files.
            var savedialog = new SaveFileDialog
            {
                FileName = $"TrackingData_{DriveUnitProductName}-SNR{SerialNumber}",
                Filter = "(*.csv)|*.csv"
            };

            // `ShowDialog` returns a nullable bool, and only an explicit true proceeds. Cancelling
            // writes nothing.
            if (savedialog.ShowDialog() == true)
            {
                var file = new StreamWriter(new FileStream(savedialog.FileName, FileMode.Create));

                lock (this)
                {
                    try
                    {
                        file.WriteLine($"KannMOTION Information: {DriveUnitProductName};;;;{DateTime.Now}");
                        file.WriteLine($"Drive system;    {DriveUnitArticleNumber}.{DriveUnitArticleIndex:000}");
                        file.WriteLine($"Controller board;{ArticleNumber}.{ArticleIndex:000}");
                        file.WriteLine($"Motor;           {Motor.ArticleNumber}.{Motor.ArticleIndex:000}");
                        file.WriteLine($"Serial number;   {SerialNumber}");
                        file.WriteLine($"Firmware;        {Firmware.ArticleNumber}");
                        file.WriteLine($"Firmware Version;{Firmware.Version}");
                        file.WriteLine($"Firmware Features;{SupportedFeatures}");
                        file.WriteLine();
                        file.WriteLine(_ExportInfoTableHeader);

                        // A running row number across all tables, starting at 1, which fills the
                        // Index column.
                        var position = 1;
                        
                        foreach (var table in TrackingList)
                        {
                            // Each table is re-read before export. The result of `Update` is not
                            // checked, so the rows hold whatever values the points hold
                            // afterwards.
                            table.Update();

                            foreach(var dp in table)
                            {
                                long rawValue = 0;

                                // Assembles the raw bytes little-endian: [0x34, 0x12] gives
                                // 0x1234, which is 4660.
                                for(int i = 0; i < dp.RawValue.Length; i++)
                                {
                                    rawValue += (long)dp.RawValue[i] << (8 * i);
                                }

                                // Selects the row format by the point's concrete type. Numeric
                                // points export their formatted value, the others export `Value`.
                                // An unlisted type throws, and the catch below ends the export
                                // there.
                                switch (dp)
                                {
                                    case SByteDataPoint sByte:
                                        file.WriteLine(string.Join(";", position, sByte.Name, rawValue, sByte.GetFormatedValue(), sByte.Unit));
                                        break;

                                    case UByteDataPoint uByte:
                                        file.WriteLine(string.Join(";", position, uByte.Name, rawValue, uByte.GetFormatedValue(), uByte.Unit));
                                        break;

                                    case SShortDataPoint sShort:
                                        file.WriteLine(string.Join(";", position, sShort.Name, rawValue, sShort.GetFormatedValue(), sShort.Unit));
                                        break;

                                    case UShortDataPoint uShort:
                                        file.WriteLine(string.Join(";", position, uShort.Name, rawValue, uShort.GetFormatedValue(), uShort.Unit));
                                        break;

                                    case SIntegerDataPoint sInt:
                                        file.WriteLine(string.Join(";", position, sInt.Name, rawValue, sInt.GetFormatedValue(), sInt.Unit));
                                        break;

                                    case UIntegerDataPoint uInt:
                                        file.WriteLine(string.Join(";", position, uInt.Name, rawValue, uInt.GetFormatedValue(), uInt.Unit));
                                        break;

                                    case SLongDataPoint sLong:
                                        file.WriteLine(string.Join(";", position, sLong.Name, rawValue, sLong.GetFormatedValue(), sLong.Unit));
                                        break;

                                    case ULongDataPoint uLong:
                                        file.WriteLine(string.Join(";", position, uLong.Name, rawValue, uLong.GetFormatedValue(), uLong.Unit));
                                        break;

                                    case Bitfield8DataPoint bool8:
                                        file.WriteLine(string.Join(";", position, bool8.Name, rawValue, bool8.Value, bool8.Unit));
                                        break;

                                    case Bitfield16DataPoint bool16:
                                        file.WriteLine(string.Join(";", position, bool16.Name, rawValue, bool16.Value, bool16.Unit));
                                        break;

                                    case Bitfield32DataPoint bool32:
                                        file.WriteLine(string.Join(";", position, bool32.Name, rawValue, bool32.Value, bool32.Unit));
                                        break;

                                    case Bitfield64DataPoint bool64:
                                        file.WriteLine(string.Join(";", position, bool64.Name, rawValue, bool64.Value, bool64.Unit));
                                        break;

                                    case StringDataPoint str:
                                        file.WriteLine(string.Join(";", position, str.Name, rawValue, str.Value, str.Unit));
                                        break;

                                    case EnumDataPoint enm:
                                        file.WriteLine(string.Join(";", position, enm.Name, rawValue, enm.Value, enm.Unit));
                                        break;

                                    default:
                                        throw new Exception();
                                }
                                position++;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Exceptions are only written to the console, so a failed export leaves
                        // the rows written so far.
                        Console.WriteLine(exc);
                    }

                }// end lock

                // Flushing and closing happen after the lock is released, on both the success and
                // the caught-exception path.
                file.Flush();
                file.Close();
            }
        }
        #endregion device info
    }
}
