/*
 * Wraps a CANopen drive system for a WPF view. It exposes change-notifying properties for status,
 * errors, temperature, position, inputs and the drive state word, plus commands that open dialogs
 * and write to the device. The constructor picks the device's motion, homing and store points out
 * of the SDO dictionary by tag or by fixed index, and builds the polling list and the
 * setting-point wrappers. Update polls that list under a lock on the instance and turns raw values
 * into display values. The device operations take the same lock, so polling and writes do not
 * interleave. Setters go through SetProperty, whose true-on-change result lets them announce
 * dependent display strings.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Interop;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Serilog;
using Zalretec.Framework;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Exceptions;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using Zalretec.KMM.UI.WPF.Models.Visuals;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.ViewModels;
using Zalretec.KMM.UI.WPF.Views;
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.HAL.Model.DataPoints;
using Zalretec.KMAPI.HAL.Model.SettingPoints;
using Zalretec.KMAPI.HAL.Model.Tables;
using Zalretec.KMM.Model;
using Zalretec.KMM.Model.Devices;
using Zalretec.KMM.UI.WPF.Properties;
using Zalretec.KMM.UI.WPF.Models.Visuals.DataPoints;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KM.Framework;

namespace Zalretec.KMM.UI.WPF.Models.Visuals
{
    /// <summary>
    /// Adds view state and device actions to a CANopen drive system. The interface lets views treat
    /// it as a generic drive system. Every device read and write here locks on the instance itself.
    /// </summary>
    public class VCANOpenDriveSystem : CANOpenDriveSystem, IVisualDriveSystem
    {
        #region Properties

        //Private Properties
        private string _ExportInfoTableHeader
        {
            get
            {
                // Column names for the export table, joined with semicolons. Their order matches
                // the values ExportDeviceInformation writes for each point: table index, point
                // index, name, type, value, unit.
                return string.Join(";", new string[] { "Index",
                                                       "Subindex",
                                                       "Name",
                                                       "Type",
                                                       "Value",
                                                       "Unit"});
            }
        }

        //Private Fields
        private bool _IsSelected;
        /// <summary>
        /// Status text taken from the device's status list. The sequence header and version getters
        /// show real content only while this text contains "sps", ignoring case.
        /// </summary>
        private string _Status = "N/A";
        /// <summary>
        /// Full header text built from the stored-program points; the displayed copy below is cut
        /// to 20 characters plus "..." when longer.
        /// </summary>
        private string _SequenceHeader;
        private string _SequenceHeaderDisplayed;
        private Version _SequenceVersion;
        /// <summary>
        /// Null until the device reports a value. HasMemoryUsage reads this null state, while the
        /// public getter turns null into 0.
        /// </summary>
        private byte? _SequenceMemoryUsage;
        /// <summary>
        /// Error names from the error bitfield with "|" entries between them, rebuilt by each
        /// Update that reads an error point or fails.
        /// </summary>
        private List<string> _ErrorsList = new List<string>();
        /// <summary>
        /// NaN means the value has not been read yet; the matching string properties show "N/A" for
        /// NaN.
        /// </summary>
        private double _Temperature = Double.NaN;
        private double _TotalRuntime = Double.NaN;
        private List<string> _DigitalInputsStatusList = new List<string>();
        private ObservableCollection<KeyValuePair<string, string>> _AnalogInputCollection = new ObservableCollection<KeyValuePair<string, string>>();
        private ObservableCollection<KeyValuePair<string, int>> _ErrorCountersCollection = new ObservableCollection<KeyValuePair<string, int>>();
        private double _CurrentPosition = Double.NaN;
        /// <summary>
        /// NMT state as a number and an enum name. The default holds key 0 and a null name.
        /// </summary>
        private KeyValuePair<int, string> _CurrentNmtState;
        private bool _IsTesting;
        private CanBitrates _Bitrate;
        /// <summary>
        /// Key of the SDO table whose first point GetStatusWord reads.
        /// </summary>
        private int _StatusWordID = 24641;
        private short _StatusWord;
        /// <summary>
        /// Masks that CiaState ANDs with the status word. The low four bits of the word decide
        /// which of the two applies.
        /// </summary>
        private byte _StatusWordStateMask1 = 79;
        private byte _StatusWordStateMask2 = 111;
        /// <summary>
        /// Starts true only when the app runs in Admin mode; exposed through ShowAdminFunctions.
        /// </summary>
        private bool _ShowTestFunctions = Properties.Settings.Default.CurrentAppMode == AppMode.Admin;
        /// <summary>
        /// Set in the constructor only when the converter offers an NMT update command. Reset does
        /// nothing while it is null.
        /// </summary>
        private Action _ResetAction;
        /// <summary>
        /// Device points found in the constructor by tag or by fixed index. Each stays null when
        /// the device lacks it, and the Can* properties report that. The motion and homing methods
        /// write to these points directly, so they expect the matching Can* property to be true.
        /// </summary>
        private ISDOPoint _RotateFunction;
        private ISDOPoint _GoToPosFunction;
        /// <summary>
        /// The homing methods write the timeout and speed points before this one, so the mode value
        /// goes last.
        /// </summary>
        private ISDOPoint _HomingFunction;
        private ISDOPoint _HomingTimeoutFunction;
        private ISDOPoint _HomingSpeedFunction;
        /// <summary>
        /// Point that StoreCommunicationParams writes to. The constructor chooses it from the
        /// command table by name, preferring one containing "communication", then one containing
        /// "all".
        /// </summary>
        private ISDOPoint _StoreComParametersFunction;
        private string _DeviceInfoStatusString = "";
        /// <summary>
        /// True makes the next Update read the bitrate from the device. Update clears it after
        /// reading, and a bitrate change sets it again.
        /// </summary>
        private bool _GetBitrateOnce = true;

        /// <summary>
        /// Points polled by Update. The constructor fills it with every point tagged as status,
        /// errors, temperature, position, runtime, error counter, digital input or analog input.
        /// </summary>
        private List<ISDOPoint> _UpdateList = new List<ISDOPoint>();

        /// <summary>
        /// Command backing fields; each command is created on the first access of its property and
        /// reused after that.
        /// </summary>
        private ICommand _OpenControllerDatasheetCommand;
        private ICommand _OpenMotorDatasheetCommand;
        private ICommand _OpenDriveSystemDatasheetCommand;
        private ICommand _OpenComProtocolCommand;
        private ICommand _StartTestsCommand;
        private ICommand _ChangeNMTStateCommand;
        private ICommand _ChangeBitrateCommand;
        private ICommand _ChangeNodeAddrCommand;

        //Public Properties
        uint IVisualElement.Identifier => Identifier;

        /// <summary>
        /// Display label, e.g. node 5 gives "NODE 5".
        /// </summary>
        public string IdentifierString => string.Format("NODE {0}", Identifier);

        /// <summary>
        /// Article number with the index padded to three digits, e.g. number 1234 and index 7 give
        /// "1234.007".
        /// </summary>
        public string ArticleNumberIndexString => string.Format("{0}.{1:000}", DriveUnitArticleNumber, DriveUnitArticleIndex);

        /// <summary>
        /// Needs both a bootloader object and a non-empty file name.
        /// </summary>
        public bool HasBootloader => Bootloader != null && !string.IsNullOrEmpty(Bootloader.FileName);

        /// <summary>
        /// These flags mirror whether the constructor found the matching action or point.
        /// </summary>
        public bool CanReset => _ResetAction != null;

        public bool CanRotate => _RotateFunction != null;

        public bool CanGoToPosition => _GoToPosFunction != null;

        public bool CanHoming => _HomingFunction != null;

        public bool DatasheetDeposited => DatasheetLink != null;

        public bool MotorDatasheetDeposited => Motor?.DatasheetLink != null;

        public bool DriveSystemDatasheetDeposited => DriveUnitDatasheetLink != null;

        /// <summary>
        /// Selecting a drive refreshes its resolution setting from the device, because
        /// CurrentPositionString formats by that setting. It then tells the view to redraw the
        /// position text.
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                // The refresh runs only on a real change to true; setting true again, or
                // deselecting, skips it.
                if (SetProperty(ref _IsSelected, value, "IsSelected") && _IsSelected)
                {
                    var sp = SettingsCollection.FirstOrDefault(s => s.KMMTag == KM.Framework.Enumerations.KMMTag.Resolution) as VEnumSettingPoint;
                    if (sp != null)
                        sp.Update();
                    OnPropertyChanged("CurrentPositionString");
                }
            }
        }
        public string Status
        {
            get { return _Status; }
            // A new status can switch the sequence properties between their real values and the
            // placeholder, so all three are announced again.
            private set
            {
                if (SetProperty(ref _Status, value, "Status"))
                {
                    OnPropertyChanged("SequenceHeader");
                    OnPropertyChanged("SequenceHeaderDisplayed");
                    OnPropertyChanged("SequenceVersionString");
                }
            }
        }
        /// <summary>
        /// True for any entry in the list Update produced, including the "COMError" entry written
        /// on a failed poll.
        /// </summary>
        public bool HasErrors => ErrorsList.Count > 0;
        public List<string> ErrorsList
        {
            get { return _ErrorsList; }
            set
            {
                // Replacing the list also announces HasErrors, because that flag is derived from
                // the list.
                if (SetProperty(ref _ErrorsList, value, "ErrorsList"))
                {
                    OnPropertyChanged("HasErrors");
                }
            }
        }
        public double Temperature
        {
            get { return _Temperature; }
            private set
            {
                // A change also announces TemperatureString, so the bound text follows the number.
                if (SetProperty(ref _Temperature, value, "Temperature"))
                {
                    OnPropertyChanged("TemperatureString");
                }
            }
        }
        /// <summary>
        /// Formats the number as it is, e.g. 25 gives "25 °C".
        /// </summary>
        public string TemperatureString => (!double.IsNaN(Temperature)) ? string.Format("{0} °C", Temperature) : "N/A";
        public double TotalRuntime
        {
            get { return _TotalRuntime; }
            private set
            {
                if (SetProperty(ref _TotalRuntime, value, "TotalRuntime"))
                {
                    OnPropertyChanged("TotalRuntimeString");
                }
            }
        }
        /// <summary>
        /// Shows at most two decimals, e.g. 1.5 gives "1.5 h" and 2 gives "2 h".
        /// </summary>
        public string TotalRuntimeString => (!double.IsNaN(TotalRuntime)) ? string.Format("{0:0.##} h", TotalRuntime) : "N/A";
        /// <summary>
        /// Update replaces the whole collection instead of editing it in place, so the view binds
        /// to a new collection after each poll that reads counters.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, int>> ErrorCountersCollection
        {
            get { return _ErrorCountersCollection; }
            private set
            {
                SetProperty(ref _ErrorCountersCollection, value, "ErrorCountersCollection");
            }
        }
        public double CurrentPosition
        {
            get { return _CurrentPosition; }
            private set
            {
                // A change also announces CurrentPositionString.
                if (SetProperty(ref _CurrentPosition, value, "CurrentPosition"))
                {
                    OnPropertyChanged("CurrentPositionString");
                }
            }
        }
        /// <summary>
        /// Needs the resolution setting and a read position. With resolution device value 1 it
        /// shows one decimal followed by the unit text; any other value uses the default number
        /// format.
        /// </summary>
        public string CurrentPositionString
        {
            get
            {
                var sp = SettingsCollection.FirstOrDefault(s => s.KMMTag == KM.Framework.Enumerations.KMMTag.Resolution) as VEnumSettingPoint;
                if (sp != null)
                {
                    if (double.IsNaN(CurrentPosition))
                        return "N/A";
                    if(sp.DeviceValue == 1)
                        return string.Format("{0:0.0}{1}", CurrentPosition, PositioningUnitString);
                    else
                        return string.Format("{0}{1}", CurrentPosition, PositioningUnitString);
                }
                else
                    return "N/A";
            }
        }
        /// <summary>
        /// Maps the resolution setting's device value to a unit. A missing setting, or any value
        /// other than 0 or 1, gives Unknown.
        /// </summary>
        public PositionUnit PositioningUnit
        {
            get
            {
                var sp = SettingsCollection.FirstOrDefault(s => s.KMMTag == KM.Framework.Enumerations.KMMTag.Resolution) as VEnumSettingPoint;
                if (sp != null)
                {
                    switch (sp.DeviceValue)
                    {
                        case 0: // Micrometer
                            return PositionUnit.Micrometer;
                        case 1: // Degree
                            return PositionUnit.Degree;
                        default:
                            return PositionUnit.Unknown;
                    }
                }
                return PositionUnit.Unknown;
            }
        }
        /// <summary>
        /// The text is the description attached to the matching enum member, so changing those
        /// descriptions changes what the view shows.
        /// </summary>
        public string PositioningUnitString
        {
            get
            {
                switch (PositioningUnit)
                {
                    case PositionUnit.Micrometer:
                        return PositionUnit.Micrometer.GetDescription();
                    case PositionUnit.Degree:
                        return PositionUnit.Degree.GetDescription();
                    default:
                        return PositionUnit.Unknown.GetDescription();
                }
            }
        }
        public List<string> DigitalInputsStatusList
        {
            get { return _DigitalInputsStatusList; }
            set
            {
                // A new list also announces the joined string built from it.
                if(SetProperty(ref _DigitalInputsStatusList, value, "DigitalInputsStatusList"))
                {
                    OnPropertyChanged("DigitalInputsString");
                }
            }
        }
        /// <summary>
        /// Joins the entries with " | " and drops the last separator, e.g. ["1:ON ", "2:OFF"] gives
        /// "1:ON  | 2:OFF". An empty list gives "N/A".
        /// </summary>
        public string DigitalInputsString
        {
            get
            {
                if (DigitalInputsStatusList.Count > 0)
                {
                    string str = string.Empty;
                    foreach (string digital in DigitalInputsStatusList)
                    {
                        str += digital + " | ";
                    }
                    return str.Substring(0, str.Length - 3);
                }
                return "N/A";
            }
        }
        public ObservableCollection<KeyValuePair<string, string>> AnalogInputCollection
        {
            get { return _AnalogInputCollection; }
            private set
            {
                SetProperty(ref _AnalogInputCollection, value, "AnalogInputCollection");
            }
        }
        /// <summary>
        /// Wrapped setting points. The collection is empty for devices whose product name is
        /// "UNKNOWN", and copies share it by reference.
        /// </summary>
        public ObservableCollection<IVisualSettingPoint> SettingsCollection { get; }
        public string SequenceHeader
        {
            // Shows the resource placeholder instead of the stored header unless the status
            // contains "sps".
            get => (!Status.ToLower().Contains("sps")) ? Resources.NoActiveSequenceString : _SequenceHeader;
            set
            {
                if (SetProperty(ref _SequenceHeader, value, "SequenceHeader"))
                {
                    // Keeps the display copy in step with the full header; e.g. a 25-character
                    // header shows its first 20 characters followed by "...".
                    SetProperty(ref _SequenceHeaderDisplayed, (_SequenceHeader.Length > 20) ? _SequenceHeader.Substring(0, 20) + "..." : _SequenceHeader, "SequenceHeader");
                    OnPropertyChanged("SequenceHeaderDisplayed");
                }
            }
        }
        public string SequenceHeaderDisplayed
        {
            get => (!Status.ToLower().Contains("sps")) ? Resources.NoActiveSequenceString : _SequenceHeaderDisplayed;
            set
            {
                SetProperty(ref _SequenceHeaderDisplayed, value, "SequenceHeaderDisplayed");
            }
        }
        public Version SequenceVersion
        {
            get { return _SequenceVersion; }
            set
            {
                if(SetProperty(ref _SequenceVersion, value, "SequenceVersion"))
                {
                    OnPropertyChanged("SequenceVersionString");
                }
            }
        }
        /// <summary>
        /// Empty unless the status contains "sps" and a version has been read.
        /// </summary>
        public string SequenceVersionString => (!Status.ToLower().Contains("sps")) ? "" : SequenceVersion?.ToString() ?? "";
        public bool HasMemoryUsage => _SequenceMemoryUsage.HasValue;
        public byte? SequenceMemoryUsage
        {
            get
            {
                // Returns 0 instead of null so bindings always get a number; HasMemoryUsage tells
                // whether the number is real.
                return _SequenceMemoryUsage.HasValue ? _SequenceMemoryUsage : (byte?)0;
            }
            set
            {
                // The null-or-not state changes with the value, so HasMemoryUsage is announced
                // too.
                if (SetProperty(ref _SequenceMemoryUsage, value, "SequenceMemoryUsage"))
                {
                    OnPropertyChanged("HasMemoryUsage");
                }
            }
        }
        public KeyValuePair<int, string> CurrentNmtState
        {
            get { return _CurrentNmtState; }
            set
            {
                if (SetProperty(ref _CurrentNmtState, value, "CurrentNmtState"))
                {
                    OnPropertyChanged("NmtStateString");
                }
            }
        }
        public string NmtStateString
        {
            get
            {
                // Shows "N/A" only for key 0 together with an empty-string name. Otherwise it
                // prints two hex digits and the name, e.g. key 5 and name X give "0x05 - X".
                if (_CurrentNmtState.Key != 0 || _CurrentNmtState.Value != string.Empty)
                    return string.Format("0x{0:X2} - {1}", _CurrentNmtState.Key, _CurrentNmtState.Value);
                else
                    return "N/A";
            }
        }
        public short StatusWord
        {
            get { return _StatusWord; }
            private set
            {
                // The CiA state is derived from this word, so both its value and its text are
                // announced on a change.
                if (SetProperty(ref _StatusWord, value, "StatusWord"))
                {
                    OnPropertyChanged("CiaState");
                    OnPropertyChanged("CiaStateString");
                }
            }
        }
        /// <summary>
        /// Chooses a mask by the low four bits of the status word. 0x0, 0x8 or 0xF select the first
        /// mask; any other nibble selects the second. The masked word is then cast to the state
        /// enum. E.g. word 0x0237 has nibble 7, so it is ANDed with 111 (0x6F), which gives 0x27.
        /// </summary>
        public CanStatusWordStates CiaState
        {
            get
            {
                byte mask = 0;

                if ((_StatusWord & 0x0F) == 0 || (_StatusWord & 0x0F) == 0x0F || (_StatusWord & 0x0F) == 0x08)
                    mask = _StatusWordStateMask1;
                else
                    mask = _StatusWordStateMask2;

                return (CanStatusWordStates)(_StatusWord & mask);
            }
        }
        public string CiaStateString => CiaState.GetDescription();
        /// <summary>
        /// Admin functions stay hidden unless the app started in Admin mode or a view sets this to
        /// true.
        /// </summary>
        public bool ShowAdminFunctions
        {
            get => _ShowTestFunctions;
            set => SetProperty(ref _ShowTestFunctions, value, "ShowAdminFunctions");
        }
        public bool IsTesting
        {
            get { return _IsTesting; }
            set
            {
                // Flag only; no device action runs when it changes.
                SetProperty(ref _IsTesting, value, "IsTesting");
            }
        }
        public string DeviceInfoStatusString
        {
            get { return _DeviceInfoStatusString; }
            set
            {
                SetProperty(ref _DeviceInfoStatusString, value, "DeviceInfoStatusString");
            }
        }
        public CanBitrates Bitrate
        {
            get { return _Bitrate; }
            set
            {
                // Updated by Update (through _GetBitrateOnce) and by ChangeBitrateProcess after a
                // successful change.
                SetProperty(ref _Bitrate, value, "Bitrate");
            }
        }
        /// <summary>
        /// Treats the device as a CiA 402 profile device when its SDO dictionary has the key
        /// 0x6042. Motion and homing then use the fixed-index write sequence.
        /// </summary>
        public bool IsCia402 => base.SDODictionary.Keys.Any(i => i == 0x6042) ? true : false;

        //Commands
        public ICommand OpenControllerDatasheetCommand => _OpenControllerDatasheetCommand ?? (_OpenControllerDatasheetCommand = new RelayCommand(obj => OpenWebsite(ControllerDatasheetLink)));
        /// <summary>
        /// Runs only when the motor has a datasheet link, so CanExecute keeps a null link away from
        /// OpenWebsite.
        /// </summary>
        public ICommand OpenMotorDatasheetCommand => _OpenMotorDatasheetCommand ?? (_OpenMotorDatasheetCommand = new RelayCommand(obj => OpenWebsite(Motor.DatasheetLink), obj => MotorDatasheetDeposited));
        public ICommand OpenDriveSystemDatasheetCommand => _OpenDriveSystemDatasheetCommand ?? (_OpenDriveSystemDatasheetCommand = new RelayCommand(obj => OpenWebsite(DriveUnitDatasheetLink)));
        /// <summary>
        /// Profile devices open the device's own protocol link; other devices open the link stored
        /// in the app settings.
        /// </summary>
        public ICommand OpenComProtocolCommand => _OpenComProtocolCommand ?? (_OpenComProtocolCommand = new RelayCommand(obj => 
        {
            if (base.SDODictionary.Keys.Any(i => i == 0x6042))
                OpenWebsite(ProtocolLink);
            else
                OpenWebsite(new Uri(Properties.Settings.Default.OldCanOpenComProtocolLink));
        }));
        /// <summary>
        /// Hands this drive to whichever mediator subscriber handles StartDeviceTest.
        /// </summary>
        public ICommand StartTestsCommand => _StartTestsCommand ?? (_StartTestsCommand = new RelayCommand(obj => Mediator.Notify(MediatorToken.StartDeviceTest, this)));
        public ICommand ChangeNMTStateCommand => _ChangeNMTStateCommand ?? (_ChangeNMTStateCommand = new RelayCommand(obj => ChangeNMTStateProcess()));
        public ICommand ChangeBitrateCommand => _ChangeBitrateCommand ?? (_ChangeBitrateCommand = new RelayCommand(obj => ChangeBitrateProcess()));
        public ICommand ChangeNodeAddrCommand => _ChangeNodeAddrCommand ?? (_ChangeNodeAddrCommand = new RelayCommand(obj => ChangeNodeAddrProcess()));
        #endregion

        #region Constructors

        // copy constructor
        protected internal VCANOpenDriveSystem(VCANOpenDriveSystem other) : base(other)
        {
            // Copies references, so the copy shares the found points, the polling list and the
            // settings collection with the source.
            _ResetAction = other._ResetAction;
            _RotateFunction = other._RotateFunction;
            _GoToPosFunction = other._GoToPosFunction;
            _HomingFunction = other._HomingFunction;
            _HomingTimeoutFunction = other._HomingTimeoutFunction;
            _HomingSpeedFunction = other._HomingSpeedFunction;
            _StoreComParametersFunction = other._StoreComParametersFunction;
            _UpdateList = other._UpdateList;
            this.SettingsCollection = other.SettingsCollection;
            // Goes through the setter, so a selected source makes the copy refresh its resolution
            // setting and position text.
            this.IsSelected = other.IsSelected;

        }
        /// <summary>
        /// Builds the view model from a drive model. Only devices whose product name is not
        /// "UNKNOWN" get actions, polling points and settings; the others keep an empty settings
        /// collection.
        /// </summary>
        public VCANOpenDriveSystem(CANOpenDriveSystem canOpenDriveSystem) : base(canOpenDriveSystem)
        {
            SettingsCollection = new ObservableCollection<IVisualSettingPoint>();
            if (canOpenDriveSystem.DriveUnitProductName != "UNKNOWN")
            {
                // Reset sends command value 0x81 for this node through the converter's NMT update
                // command.
                if (Converter.CommandsList.Any(c => c.KMMTag == KM.Framework.Enumerations.KMMTag.NMTCommandUpdate))
                {
                    _ResetAction = () =>
                    {
                        WriteNMTCommand(0x81);
                    };
                }

                // The tag check decides whether a rotate point is set at all. Profile devices then
                // take the first point of the table at index 0x60FF, and others take the first
                // point tagged AxisMoveTo. First throws if a profile device lacks that index.
                if (base.SDODictionary.Values.Any(s => s.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.AxisMoveTo)))
                {
                    if (IsCia402)
                        _RotateFunction = base.SDODictionary.Values.First(s => s.Index == 0x60FF).Points.First();
                    else
                        _RotateFunction = base.SDODictionary.Values.First(s => s.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.AxisMoveTo)).Points.First(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.AxisMoveTo);
                }
                if (base.SDODictionary.Values.Any(s => s.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.AxisMoveToPosition)))
                {
                    // Same choice for the target position: the table at index 0x607A for profile
                    // devices, otherwise the first point tagged AxisMoveToPosition.
                    if (IsCia402)
                        _GoToPosFunction = base.SDODictionary.Values.First(s => s.Index == 0x607A).Points.First();
                    else
                        _GoToPosFunction = base.SDODictionary.Values.First(s => s.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.AxisMoveToPosition)).Points.First(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.AxisMoveToPosition);
                }
                if (base.SDODictionary.Values.Any(s => s.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.HomingOnSwitch)))
                {
                    // The homing, stall-timeout and homing-speed points are found by tag only,
                    // taking the first match in dictionary order.
                    _HomingFunction = base.SDODictionary.Values.First(s => s.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.HomingOnSwitch)).Points.First(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.HomingOnSwitch);
                }
                if (base.SDODictionary.Values.Any(s => s.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.StallTimeout)))
                {
                    _HomingTimeoutFunction = base.SDODictionary.Values.First(s => s.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.StallTimeout)).Points.First(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.StallTimeout);
                }
                if (base.SDODictionary.Values.Any(s => s.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.HomingSpeed)))
                {
                    _HomingSpeedFunction = base.SDODictionary.Values.First(s => s.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.HomingSpeed)).Points.First(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.HomingSpeed);
                }
                if (base.SDODictionary.Values.Any(s => s.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.CommandTable)))
                {
                    // Only the first table that holds a CommandTable point is searched for the
                    // store point.
                    var commandTable = base.SDODictionary.Values.First(s => s.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.CommandTable));

                    if(commandTable.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.CommandTable && p.Name.ToLower().Contains("communication")))
                    {
                        _StoreComParametersFunction = commandTable.Points.First(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.CommandTable && p.Name.ToLower().Contains("communication"));
                    }
                    else if (commandTable.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.CommandTable && p.Name.ToLower().Contains("all")))
                    {
                        _StoreComParametersFunction = commandTable.Points.First(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.CommandTable && p.Name.ToLower().Contains("all"));
                    }
                    else
                    {
                        _StoreComParametersFunction = null;
                    }
                }

                // Collects the polled points table by table; Update reads them in this same order.
                foreach (var s in SDODictionary.Values)
                {
                    s.Points.Where(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.Status ||
                                        p.KMMTag == KM.Framework.Enumerations.KMMTag.Errors ||
                                        p.KMMTag == KM.Framework.Enumerations.KMMTag.Temperature ||
                                        p.KMMTag == KM.Framework.Enumerations.KMMTag.Position ||
                                        p.KMMTag == KM.Framework.Enumerations.KMMTag.TotalRuntime ||
                                        p.KMMTag == KM.Framework.Enumerations.KMMTag.ErrorCounter ||
                                        p.KMMTag == KM.Framework.Enumerations.KMMTag.DigitalInput ||
                                        p.KMMTag == KM.Framework.Enumerations.KMMTag.AnalogInput).ForEach(p => _UpdateList.Add(p));
                }
                // Narrows each micro-step enum setting to the values the motor driver supports.
                // The voltage-mode list is used when it has entries, otherwise the current-mode
                // list. When both lists are empty no value passes, and the setting's list ends up
                // empty.
                foreach (var s in canOpenDriveSystem.Settings)
                {
                    if (s.Name.ToLower().Contains("microstep"))
                    {
                        if(s is EnumSettingPoint esp)
                        {
                            IDictionary<uint, string> filteredList = new Dictionary<uint, string>();
                            foreach (var item in esp.ListValues)
                            {
                                // The source must be an ExtendedCANOpenControllerBoard, or this
                                // cast throws InvalidCastException.
                                if (((ExtendedCANOpenControllerBoard)canOpenDriveSystem).MotorDriver.MicroStepsVoltageMode.Count > 0)
                                {
                                    if (((ExtendedCANOpenControllerBoard)canOpenDriveSystem).MotorDriver.MicroStepsVoltageMode.Contains((MicroSteps)item.Key))
                                        filteredList.Add(item);
                                }
                                else if (((ExtendedCANOpenControllerBoard)canOpenDriveSystem).MotorDriver.MicroStepsCurrentMode.Count > 0)
                                {
                                    if (((ExtendedCANOpenControllerBoard)canOpenDriveSystem).MotorDriver.MicroStepsCurrentMode.Contains((MicroSteps)item.Key))
                                        filteredList.Add(item);
                                }
                            }
                            // Cleared and refilled in place, so the setting point keeps its own
                            // list object.
                            esp.ListValues.Clear();
                            foreach (var item in filteredList)
                            {
                                esp.ListValues.Add(item);
                            }
                        }
                        continue;
                    }
                }
                // Wrapped after the filtering, so the wrappers see the narrowed lists.
                SettingsCollection = GenerateSettings(canOpenDriveSystem.Settings);

                // Gives each setting a store action. If any table has a command point whose name
                // contains a specific product word, the action uses that point; otherwise it uses
                // the first command-table point; with no command table there is no action. The
                // action looks the point up again every time it runs.
                SettingsCollection.ForEach(sp =>
                {
                    if (base.SDODictionary.Values.Any(t => t.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.CommandTable && p.Name.ToLower().Contains("kannmotion"))))
                    {
                        sp.StoreParameterAction = () =>
                        {
                            base.SDODictionary.Values.First(t => t.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.CommandTable)).Points.First(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.CommandTable && p.Name.ToLower().Contains("kannmotion")).Write(0x65766173);
                        };
                    }
                    else if (base.SDODictionary.Values.Any(t => t.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.CommandTable)))
                    {
                        sp.StoreParameterAction = () =>
                        {
                            base.SDODictionary.Values.First(t => t.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.CommandTable)).Points.First(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.CommandTable).Write(0x65766173);
                        };
                    }
                    else
                    {
                        sp.StoreParameterAction = null;
                    }
                    // Every setting can reset the device through this drive's Reset.
                    sp.ResetDeviceAction = () => Reset();
                });
            }
        }
        #endregion

        #region Private and Protected Methods
        /// <summary>
        /// Shows the NMT state dialog with the current state, asks for confirmation, and sends the
        /// chosen state. It then reads the state again whether or not anything was sent.
        /// </summary>
        private void ChangeNMTStateProcess()
        {
            var commandTable = Converter.CommandsList.FirstOrDefault(c => c.KMMTag == KM.Framework.Enumerations.KMMTag.NMTCommandUpdate) as CommandTable;
            if (commandTable is not null)
            {
                var currentNmtState = GetNMTState();
                SelectNMTStateWindow window;
                // The label reads like "X (0x05)" when a state was read, and "N/A" otherwise.
                if (currentNmtState.Key != 0 && currentNmtState.Value != null)
                    window = new SelectNMTStateWindow(commandTable.Placeholders[0].Enumerations, $"{currentNmtState.Value} (0x{currentNmtState.Key:X2})");
                else
                    window = new SelectNMTStateWindow(commandTable.Placeholders[0].Enumerations, "N/A");

                // The first placeholder's enumerations supply the states the dialog offers.
                if (window.ShowDialog() == true)
                {
                    if (MyMessageBox.Show("NMT State of device is about to be changed.\n\n Would you like to continue?",
                                            "Changing Bitrate",
                                            MessageBoxButton.YesNo,
                                            MessageBoxImage.Exclamation,
                                            MessageBoxResult.None) == MessageBoxResult.Yes)
                    {
                        byte newNmtState = window.SelectedNMTState.Key;
                        try
                        {
                            // A failed send is shown in a message box instead of escaping the
                            // command.
                            WriteNMTCommand(newNmtState);
                        }
                        catch (Exception ex)
                        {
                            MyMessageBox.Show("Changing NMT State failed.\n\n" + ex.Message,
                                                "Error",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Error,
                                                MessageBoxResult.None);
                        }
                    }
                }
                CurrentNmtState = GetNMTState();
            }
            else
            {
                MyMessageBox.Show("Changing NMT state not available.",
                                        "Change NMT State",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information,
                                        MessageBoxResult.None);
            }
        }
        /// <summary>
        /// Sends the state byte and this node's number as the NMT command's two arguments. The lock
        /// is on the instance and is re-entrant, so flows that already hold it, such as the bitrate
        /// and node-address changes, can call this.
        /// </summary>
        private void WriteNMTCommand(byte nmtState)
        {
            lock (this)
            {
                var commandTable = Converter.CommandsList.FirstOrDefault(c => c.KMMTag == KM.Framework.Enumerations.KMMTag.NMTCommandUpdate) as CommandTable;
                if (commandTable is not null)
                {
                    commandTable.Send(new string[] { nmtState.ToString(), Identifier.ToString() });
                }
                else
                {
                    MyMessageBox.Show("Changing NMT state is not available.",
                                        "Change NMT State",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information,
                                        MessageBoxResult.None);
                }
            }
        }
        /// <summary>
        /// Asks the converter for this node's state and reads the second point of the reply as an
        /// enum value. The name comes from NMTState and is null for a number with no matching
        /// member. Without the command, the result is key 0 with a null name.
        /// </summary>
        private KeyValuePair<int, string> GetNMTState()
        {
            var commandTable = Converter.CommandsList.FirstOrDefault(c => c.KMMTag == KM.Framework.Enumerations.KMMTag.NMTCommandGet) as CommandTable;
            if (commandTable is not null)
            {
                commandTable.Send(new string[] { Identifier.ToString() });
                int nmtState = ((commandTable[1] as EnumDataPoint).GetParsedValue()).Item1;
                string nmtStateDescription = Enum.GetName(typeof(NMTState), nmtState);
                return new KeyValuePair<int, string>(nmtState, nmtStateDescription);
            }
            else
            {
                return new KeyValuePair<int, string>();
            }
        }
        /// <summary>
        /// Refreshes the first point of the status-word table and returns its value. First throws
        /// when no table has that key, and Update passes such exceptions on to its caller.
        /// </summary>
        private short GetStatusWord()
        {
            var table = SDODictionary.First(t => t.Key == _StatusWordID).Value;
            table.Points.First().Update();
            return (short)table.Points.First().Value;
        }
        /// <summary>
        /// Offers the bitrates listed by the ChangeBitrate point. After confirmation it switches
        /// the device to pre-operational, writes the new rate, stores the communication parameters
        /// and resets the device, with 100 ms waits between steps. Only then does it switch the
        /// converter, so the converter can still reach the device.
        /// </summary>
        private void ChangeBitrateProcess()
        {
            var table = SDODictionary.Values.FirstOrDefault(s => s.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.ChangeBitrate));
            var p = table?.Points.FirstOrDefault(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.ChangeBitrate);

            lock (this)
            {
                if (p != null)
                {
                    CanBitrates currentSelected = GetBitrate();
                    // The point's list keys are the values offered in the dialog, cast straight to
                    // CanBitrates.
                    List<int> availableBitrates = p.List.Keys.ToList();

                    var window = new SelectBitrateWindow(availableBitrates.Select(x => (CanBitrates)x).ToList(), currentSelected);

                    if (window.ShowDialog() == true)
                    {
                        if (MyMessageBox.Show("If bitrate on device is changed, it is changed on the converter too, otherwise devices cannot be found anymore.\n\n Would you like to continue?",
                                                "Changing Bitrate",
                                                MessageBoxButton.YesNo,
                                                MessageBoxImage.Exclamation,
                                                MessageBoxResult.None) == MessageBoxResult.Yes)
                        {
                            try
                            {
                                WriteNMTCommand(0x80); // Change to preoperational mode before changing bitrate
                                Task.Delay(100).Wait();
                                p.Write((int)window.SelectedBitrate);
                                Task.Delay(100).Wait();
                                // The store must follow the write, or the reset would come before
                                // the new rate is saved.
                                StoreCommunicationParams();
                                Task.Delay(100).Wait();
                                Reset();
                                Task.Delay(100).Wait();
                                // Records the new rate and lets the next Update read it back from
                                // the device.
                                Bitrate = window.SelectedBitrate;
                                _GetBitrateOnce = true;
                                MyMessageBox.Show($"Bitrate of device changed succesfully to {EnumHandler.GetEnumDescription(Bitrate)}!",
                                                    "Changing Bitrate",
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Information,
                                                    MessageBoxResult.None);
                                (Converter as VCANOpenConverter).ChangeBitrate(window.SelectedBitrate);
                            }
                            catch (Exception ex)
                            {
                                MyMessageBox.Show("Changing bitrate failed.\n\n" + ex.Message,
                                                    "Error",
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Error,
                                                    MessageBoxResult.None);
                            }
                        }
                    }
                }
                else
                {
                    MyMessageBox.Show("Changing bitrate not available.",
                                        "Change Bitrate",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information,
                                        MessageBoxResult.None);
                }
            }
        }
        /// <summary>
        /// Finds the node-address point by name, lower-cased with spaces removed, and accepts both
        /// "nodeadress" and "nodeaddress".
        /// </summary>
        private void ChangeNodeAddrProcess()
        {
            var table = SDODictionary.Values.FirstOrDefault(s => s.Points.Any(p => p.Name.ToLower().Replace(" ", "") == "nodeadress" || p.Name.ToLower().Replace(" ", "") == "nodeaddress"));
            var p = table?.Points.FirstOrDefault(p => p.Name.ToLower().Replace(" ", "") == "nodeadress" || p.Name.ToLower().Replace(" ", "") == "nodeaddress");

            lock (this)
            {
                if (p != null)
                {
                    SelectNodeAddressWindow window = new SelectNodeAddressWindow(Identifier);

                    if (window.ShowDialog() == true)
                    {
                        // A progress window stays open through the steps and is closed in finally,
                        // whether they succeed or fail.
                        var msgBox = new CustomInfoInFrontWindow();
                        try
                        {
                            msgBox.MessageString = $"Changing node address of device to {window.SelectedNodeAddr}...";
                            msgBox.Show();
                            // Same write, store and reset order as the bitrate change, but with
                            // longer waits. Afterwards the converter is reset and closed before
                            // the new node number is adopted and a device search is requested.
                            WriteNMTCommand(0x80); // Change to preoperational mode before changing node address
                            Task.Delay(200).Wait();
                            p.Write(window.SelectedNodeAddr);
                            Task.Delay(500).Wait();
                            StoreCommunicationParams();
                            Task.Delay(500).Wait();
                            Reset();
                            Task.Delay(500).Wait();
                            Mediator.Notify(MediatorToken.ResetConverter);
                            Task.Delay(500).Wait();
                            Converter.CloseConnection();
                            Task.Delay(2000).Wait();
                            // Identifier changes only after the steps above, so the NMT commands
                            // sent during them still address the old node number.
                            Identifier = window.SelectedNodeAddr;
                            (Converter as VCANOpenConverter).DisconnectCommand.Execute(null);
                            Mediator.Notify(MediatorToken.SearchNewDevices);
                            MyMessageBox.Show($"Node address of device changed succesfully to {Identifier}!",
                                                "Changing Node Address",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information,
                                                MessageBoxResult.None);
                        }
                        catch (Exception ex)
                        {
                            MyMessageBox.Show("Changing Node Address failed.\n\n" + ex.Message,
                                                "Error",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Error,
                                                MessageBoxResult.None);
                        }
                        finally
                        {
                            msgBox.Close();
                        }
                    }
                }
                else
                {
                    MyMessageBox.Show("Changing node address not available.",
                                        "Change Node Address",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information,
                                        MessageBoxResult.None);
                }
            }
        }
        /// <summary>
        /// Opens the link with the system handler. Any failure, including a null link, is
        /// swallowed, so the command cannot raise an exception from here.
        /// </summary>
        private static void OpenWebsite(Uri uri)
        {
            try
            {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
            }
            catch
            {
                // ignored
            }
        }
        /// <summary>
        /// Wraps numeric, enum and bitfield setting points in their view types and skips any other
        /// kind. A null or unreadable table gives an empty collection.
        /// </summary>
        private static ObservableCollection<IVisualSettingPoint> GenerateSettings(ISettingsTable table)
        {
            var settingsCollection = new ObservableCollection<IVisualSettingPoint>();

            if (table != null)
            {
                if (table.CanRead)
                    foreach (var sp in table)
                        if (sp is NumericSettingPoint nsp)
                            settingsCollection.Add(new VNumericSettingPoint(nsp));
                        else if (sp is EnumSettingPoint esp)
                        {
                            settingsCollection.Add(new VEnumSettingPoint(esp));
                        }
                        else if (sp is BitfieldSettingPoint bsp)
                            settingsCollection.Add(new VBitfieldSettingPoint(bsp));
            }

            return settingsCollection;
        }
        
        #endregion

        #region Public Methods
        #region IKannMOTIONElementManipulable
        public void CloseConnection()
        {
            Converter.CloseConnection();
        }
        /// <summary>
        /// Uses the update result of the first point of the first SDO table as a liveness check. A
        /// device that is not known reports true without any read.
        /// </summary>
        public bool Ping()
        {
            if (IsKnown)
            {
                bool res;
                lock (this)
                    res = SDODictionary.Values.First().Points.First().Update();

                return res;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Polls every point in _UpdateList and turns the results into properties. The first point
        /// that fails stops the loop, adds "COMError" to the errors and makes the result false.
        /// After a full pass it also reads the NMT state and the status word, and reads the bitrate
        /// once. Unknown devices return true without polling.
        /// </summary>
        public bool Update()
        {
            if (IsKnown)
            {
                bool updated = true;
                // These stay null unless a matching point was read, so properties for data the
                // device lacks keep their previous values.
                List<string> errors = null;
                List<string> digitalInput = null;
                ObservableCollection<KeyValuePair<string, int>> errorCounter = null;
                ObservableCollection<KeyValuePair<string, string>> analogInput = null;
                lock (this)
                {
                    try
                    {
                        foreach (var datapoint in _UpdateList)
                        {
                            if (datapoint.Update())
                                switch (datapoint.KMMTag)
                                {
                                    case KM.Framework.Enumerations.KMMTag.Timestamp:
                                        break;
                                    case KM.Framework.Enumerations.KMMTag.Status:
                                        // Status text is the list entry at the raw value, or "N/A"
                                        // when the point has no list.
                                        Status = datapoint.List != null && datapoint.List[(int)datapoint.Value] != null ? datapoint.List[(int)datapoint.Value] : "N/A";
                                        break;
                                    case KM.Framework.Enumerations.KMMTag.Errors:
                                        {
                                            if (errors == null)
                                                errors = new List<string>();
                                            if (datapoint is BitfieldDataPoint bfDp)
                                            {
                                                // Walks every bit of the bitfield (Size bytes times
                                                // 8) and adds the name of each set bit followed by a
                                                // "|" separator.
                                                for (byte i = 0; i < bfDp.Size * 8; i++)
                                                {
                                                    if (bfDp[i].Item2)
                                                    {
                                                        errors.Add(bfDp[i].Item1);
                                                        errors.Add("|");
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case KM.Framework.Enumerations.KMMTag.Temperature:
                                        // The device value is offset by 50, e.g. raw 75 gives 25
                                        // °C.
                                        Temperature = datapoint.Value - (double)50;
                                        break;
                                    case KM.Framework.Enumerations.KMMTag.Position:
                                        // Degree readings are divided by 10; micrometer readings
                                        // pass through unchanged.
                                        CurrentPosition = PositioningUnit == PositionUnit.Degree ? datapoint.Value / 10 : datapoint.Value;
                                        break;
                                    case KM.Framework.Enumerations.KMMTag.TotalRuntime:
                                        // Divides by 3600 in floating point, e.g. raw 5400 gives
                                        // 1.5.
                                        TotalRuntime = datapoint.Value / 3600d;
                                        break;
                                    case KM.Framework.Enumerations.KMMTag.ErrorCounter:
                                        {
                                            if (errorCounter == null)
                                                errorCounter = new ObservableCollection<KeyValuePair<string, int>>();
                                            // The ushort cast keeps only the low 16 bits of the
                                            // raw value before it is widened to int.
                                            KeyValuePair<string, int> newEC = new KeyValuePair<string, int>(datapoint.Name, (int)((ushort)datapoint.Value));
                                            errorCounter.Add(newEC);
                                        }
                                        break;
                                    case KM.Framework.Enumerations.KMMTag.DigitalInput:
                                        {
                                            if (digitalInput == null)
                                                digitalInput = new List<string>();

                                            // Only 8-bit inputs are decoded. Each bit whose list
                                            // entry contains "DI" gives the entry without its
                                            // "DI_" prefix, then ":ON " or ":OFF", e.g. entry
                                            // "DI_1" with its bit set gives "1:ON ". Both words
                                            // are three characters wide.
                                            if (datapoint.Type == DataType.UINT8)
                                            {
                                                byte inputs = (byte)datapoint.Value;
                                                // BitArray puts the lowest bit of the byte at index
                                                // 0, so list entry i pairs with bit i.
                                                System.Collections.BitArray diInputs = new System.Collections.BitArray(new byte[] { inputs });
                                                for (byte i = 0; i < 8; i++)
                                                {
                                                    if (datapoint.List[i].Contains("DI"))
                                                    {
                                                        digitalInput.Add(datapoint.List[i].Replace("DI_", "") + ":" + (diInputs[i] ? "ON " : "OFF"));
                                                    }
                                                }
                                                // Replaced here inside the loop, so the list
                                                // reflects the latest 8-bit input point read.
                                                DigitalInputsStatusList = digitalInput;
                                            }
                                        }
                                        break;
                                    case KM.Framework.Enumerations.KMMTag.AnalogInput:
                                        {
                                            if (analogInput == null)
                                                analogInput = new ObservableCollection<KeyValuePair<string, string>>();
                                            // Scales the raw value by the point's factor and shows
                                            // one decimal with the unit, e.g. raw 123, factor 0.1
                                            // and unit V give "12.3 V".
                                            KeyValuePair<string, string> newAI = new KeyValuePair<string, string>(datapoint.Name, (datapoint.Value*datapoint.Factor).ToString("0.0") + " " + datapoint.Unit);
                                            analogInput.Add(newAI);
                                        }
                                        break;
                                    case KM.Framework.Enumerations.KMMTag.HardwareVersion:
                                    default:
                                        break;
                                }
                            else
                            {
                                // Thrown so that the ApplicationException handler below records a
                                // communication error instead of failing the whole poll.
                                throw new ApplicationException("Can't update selected device!");
                            }
                        }
                        // These reads run only when every polled point updated.
                        CurrentNmtState = GetNMTState();
                        StatusWord = GetStatusWord();
                        if (_GetBitrateOnce)
                        {
                            Bitrate = GetBitrate();
                            _GetBitrateOnce = false;
                        }
                    }
                    catch (ApplicationException)
                    {
                        if (errors == null)
                            errors = new List<string>();
                        // A failed poll appears in the error list as a "COMError" entry.
                        errors.Add("COMError");
                        errors.Add("|");
                        updated = false;
                    }
                    catch (Exception)
                    {
                        // Any other exception reaches the caller unchanged.
                        throw;
                    }
                    if (errors != null)
                    {
                        // Drops the trailing "|" so separators sit only between entries, e.g.
                        // ["A", "|", "B", "|"] becomes ["A", "|", "B"].
                        if (errors.Count > 1)
                            errors.RemoveAt(errors.Count - 1);

                        ErrorsList = errors;
                    }
                    if (errorCounter != null)
                    {
                        // Counters and analog inputs are replaced only when this poll produced
                        // them.
                        ErrorCountersCollection = errorCounter;
                    }
                    if (analogInput != null)
                    {
                        AnalogInputCollection = analogInput;
                    }
                }
                return updated;
            }
            return true;
        }
        /// <summary>
        /// Reads the stored program's version and header from the device. Each part runs only when
        /// its tagged point exists, and read failures are ignored, so the earlier values stay.
        /// </summary>
        public void UpdateSequenceHeader()
        {
            if (SDODictionary.Values.Any(t => t.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.StoredProgramVersion)))
            {
                try
                {
                    var p = SDODictionary.Values.First(t => t.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.StoredProgramVersion)).Points.First(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.StoredProgramVersion);
                    p.Update();
                    // Uses the low 16 bits: the top nibble is the major number, the next nibble
                    // the minor number and the low byte the build, e.g. 0x1203 gives 1.2.3.
                    ushort rawVersion = (ushort)((0xFFFF) & p.Value);
                    SequenceVersion = new Version((rawVersion >> 12) & 0x0F, (rawVersion >> 8) & 0x0F, (byte)rawVersion);
                }
                catch (Exception) { }
            }

            if (SDODictionary.Values.Any(t => t.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.StoredProgram)))
            {
                try
                {
                    string header = string.Empty;
                    List<ISDOPoint> headerPoints = new List<ISDOPoint>();
                    foreach (var p in SDODictionary.Values.First(t => t.Points.Any(p => p.KMMTag == KM.Framework.Enumerations.KMMTag.StoredProgram)).Points)
                    {
                        if (p.KMMTag == KM.Framework.Enumerations.KMMTag.StoredProgram)
                            headerPoints.Add(p);
                    }
                    // Each StoredProgram point holds four characters. Its value's bytes, in the
                    // order BitConverter gives on this machine, become characters, and all points
                    // are joined in table order.
                    foreach (var p in headerPoints)
                    {
                        p.Update();
                        string tempHeader = string.Empty;
                        Byte[] bytes = BitConverter.GetBytes((uint)p.Value);
                        for (int i = 0; i < bytes.Length; i++)
                        {
                            tempHeader += Convert.ToChar(bytes[i]).ToString();
                        }
                        header += tempHeader;
                    }
                    // NUL bytes used as padding are removed, so a short header ends without
                    // trailing NUL characters.
                    SequenceHeader = header.Replace("\x00", "");
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Runs the reset action under the instance lock; it does nothing when the converter had no
        /// NMT update command.
        /// </summary>
        public void Reset()
        {
            lock (this)
                _ResetAction?.Invoke();
        }
        /// <summary>
        /// Sends the speed in tenths, rounded and clamped to the short range, e.g. 12.34 gives 123
        /// and 4000 gives 32767.
        /// </summary>
        public void Rotate(float speedRpm)
        {
            short temp = (short)Math.Round(Math.Min(short.MaxValue, Math.Max(short.MinValue, speedRpm * 10)));

            lock (this)
            {
                // Profile devices must be in OperationEnabled. For them the method writes 3 to the
                // first point of table 0x6060, waits 100 ms, then writes the speed. Other devices
                // get the speed directly, and the state check is skipped for them.
                if (IsCia402)
                {
                    if (CiaState == CanStatusWordStates.OperationEnabled)
                    {
                        SDODictionary.Values.First(s => s.Index == 0x6060).Points.First().Write(3);
                        Task.Delay(100).Wait();
                        _RotateFunction.Write(temp);
                    }
                    else
                    {
                        MyMessageBox.Show("CiA 402 State has to be enabled first.",
                                            "Changing Bitrate",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Information,
                                            MessageBoxResult.None);
                    }
                }
                else
                {
                    _RotateFunction.Write(temp);
                }
            }
        }
        /// <summary>
        /// In degrees the target is sent in tenths and clamped to a tenth of the int range, e.g.
        /// 45.3 gives 453. Other units are sent rounded, as given.
        /// </summary>
        public void GoToPosition(float position)
        {
            Int32 temp;
            if (PositioningUnit == PositionUnit.Degree)
            {
                temp = (Int32)Math.Round(Math.Min(Int32.MaxValue / 10, Math.Max(Int32.MinValue / 10, position * 10)));
            }
            else
            {
                temp = (Int32)Math.Round(Math.Min(Int32.MaxValue, Math.Max(Int32.MinValue, position)));
            }

            lock (this)
            {
                // For profile devices the method writes 1 to table 0x6060, then the target, then
                // 15 and 31 to the first point of table 0x6040, with 100 ms between writes. 31
                // differs from 15 only by bit 0x10, so that bit is set only after the other bits
                // already are.
                if (IsCia402)
                {
                    if (CiaState == CanStatusWordStates.OperationEnabled)
                    {
                        SDODictionary.Values.First(s => s.Index == 0x6060).Points.First().Write(1);
                        Task.Delay(100).Wait();
                        _GoToPosFunction.Write(temp);
                        Task.Delay(100).Wait();
                        SDODictionary.Values.First(s => s.Index == 0x6040).Points.First().Write(15);
                        Task.Delay(100).Wait();
                        SDODictionary.Values.First(s => s.Index == 0x6040).Points.First().Write(31);
                    }
                    else
                    {
                        MyMessageBox.Show("CiA 402 State has to be enabled first.",
                                            "Changing Bitrate",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Information,
                                            MessageBoxResult.None);
                    }
                }
                else
                {
                    _GoToPosFunction.Write(temp);
                }
            }
        }
        /// <summary>
        /// Writes 0 to the homing point. Profile devices first get 0xFFFFFFFF in table 0x6060, and
        /// afterwards 15 then 31 in table 0x6040, as in GoToPosition.
        /// </summary>
        public void SaveHomePosition()
        {
            lock (this)
            {
                if (IsCia402)
                {
                    if (CiaState == CanStatusWordStates.OperationEnabled)
                    {
                        SDODictionary.Values.First(s => s.Index == 0x6060).Points.First().Write(0xFFFFFFFF);
                        Task.Delay(100).Wait();
                        _HomingFunction.Write(0);
                        Task.Delay(100).Wait();
                        SDODictionary.Values.First(s => s.Index == 0x6040).Points.First().Write(15);
                        Task.Delay(100).Wait();
                        SDODictionary.Values.First(s => s.Index == 0x6040).Points.First().Write(31);
                    }
                    else
                    {
                        MyMessageBox.Show("CiA 402 State has to be enabled first.",
                                            "Changing Bitrate",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Information,
                                            MessageBoxResult.None);
                    }
                }
                else
                {
                    _HomingFunction.Write(0);
                }
            }
        }
        /// <summary>
        /// Torque is capped at 100 and scaled to the range 0 to 15, e.g. 60 gives 9, so the homing
        /// point gets 0x10 plus 9, which is 0x19. Profile devices get the speed times 10, other
        /// devices the raw speed. The timeout and speed are written before the homing point in both
        /// branches.
        /// </summary>
        public void StartHomingOnStall(sbyte speed, ushort timeout, byte torque)
        {
            float torqueReduction = (Math.Min((byte)100, torque) / 100F) * 15;

            lock (this)
            {
                if (IsCia402)
                {
                    if (CiaState == CanStatusWordStates.OperationEnabled)
                    {
                        SDODictionary.Values.First(s => s.Index == 0x6060).Points.First().Write(0xFFFFFFFF);
                        Task.Delay(100).Wait();
                        _HomingTimeoutFunction.Write(timeout);
                        _HomingSpeedFunction.Write(speed * 10);
                        _HomingFunction.Write((byte)(0x10 + Math.Round(torqueReduction)));
                        Task.Delay(100).Wait();
                        SDODictionary.Values.First(s => s.Index == 0x6040).Points.First().Write(15);
                        Task.Delay(100).Wait();
                        SDODictionary.Values.First(s => s.Index == 0x6040).Points.First().Write(31);
                    }
                    else
                    {
                        MyMessageBox.Show("CiA 402 State has to be enabled first.",
                                            "Changing Bitrate",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Information,
                                            MessageBoxResult.None);
                    }
                }
                else
                {
                    _HomingTimeoutFunction.Write(timeout);
                    _HomingSpeedFunction.Write(speed);
                    _HomingFunction.Write((byte)(0x10 + Math.Round(torqueReduction)));
                }
            }
        }
        /// <summary>
        /// Mode codes 32, 48, 64 and 80 are added to the input number, e.g. a single move on the
        /// rising edge with input 2 writes 50. A mode not listed adds nothing, so only the input
        /// number is written.
        /// </summary>
        public void StartHomingOnInput(sbyte speed, ushort timeout, byte input, HomingMode mode)
        {
            byte homingMode = 0;
            switch (mode)
            {
                case HomingMode.SingleMoveOnFallingEdge:
                    homingMode = 32;
                    break;
                case HomingMode.SingleMoveOnRisingEdge:
                    homingMode = 48;
                    break;
                case HomingMode.DoubleMoveOnFallingEdge:
                    homingMode = 64;
                    break;
                case HomingMode.DoubleMoveOnRisingEdge:
                    homingMode = 80;
                    break;
                default:
                    break;
            }

            lock (this)
            {
                if (IsCia402)
                {
                    if (CiaState == CanStatusWordStates.OperationEnabled)
                    {
                        SDODictionary.Values.First(s => s.Index == 0x6060).Points.First().Write(0xFFFFFFFF);
                        Task.Delay(100).Wait();
                        _HomingTimeoutFunction.Write(timeout);
                        _HomingSpeedFunction.Write(speed);
                        _HomingFunction.Write((byte)(homingMode + input));
                        Task.Delay(100).Wait();
                        SDODictionary.Values.First(s => s.Index == 0x6040).Points.First().Write(15);
                        Task.Delay(100).Wait();
                        SDODictionary.Values.First(s => s.Index == 0x6040).Points.First().Write(31);
                    }
                    else
                    {
                        MyMessageBox.Show("CiA 402 State has to be enabled first.",
                                            "Changing Bitrate",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Information,
                                            MessageBoxResult.None);
                    }
                }
                else
                {
                    _HomingTimeoutFunction.Write(timeout);
                    _HomingSpeedFunction.Write(speed);
                    _HomingFunction.Write((byte)(homingMode + input));
                }
            }
        }
        /// <summary>
        /// Asks for a CSV file name and writes a semicolon-separated summary of the drive. It then
        /// refreshes and writes every point of every SDO table. A failure part-way is printed to
        /// the console, and the file is still flushed and closed with whatever was written.
        /// </summary>
        public void ExportDeviceInformation()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                FileName = $"TrackingData_{DriveUnitProductName}-SNR{SerialNumber}",
                Filter = "(*.csv)|*.csv"
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                // FileMode.Create makes a new file or truncates an existing one before the lock is
                // taken.
                StreamWriter writer = new StreamWriter(new FileStream(saveFileDialog.FileName, FileMode.Create));
                lock (this)
                {
                    try
                    {
                        // The empty cells put the timestamp in the fifth column.
                        writer.WriteLine($"KannMOTION Information: {DriveUnitProductName};;;;{DateTime.Now}");
                        writer.WriteLine($"Drive system;    {DriveUnitArticleNumber}.{DriveUnitArticleIndex:000}");
                        writer.WriteLine($"Controller board;{ArticleNumber}.{ArticleIndex:000}");
                        writer.WriteLine($"Motor;           {Motor.ArticleNumber}.{Motor.ArticleIndex:000}");
                        writer.WriteLine($"Serial number;   {SerialNumber}");
                        writer.WriteLine($"Firmware;        {Firmware.ArticleNumber}");
                        writer.WriteLine($"Firmware Version;{Firmware.Version}");
                        writer.WriteLine($"{string.Join(";", new string[] { "Firmware Features", $"{SupportedFeatures}" })}");
                        writer.WriteLine();
                        writer.WriteLine(_ExportInfoTableHeader);
                        foreach (ISDOTable s in SDODictionary.Values)
                            foreach (ISDOPoint p in s.Points)
                            {
                                // Each point is read from the device just before it is written, so
                                // the export holds current values.
                                p.Update();
                                writer.WriteLine($"{string.Join(";", new object[] { s.Index, p.Index, p.Name, p.Type, p.Value, p.Unit })}");
                            }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
                // Runs after the try block, so the file is closed even when the export stopped
                // early.
                writer.Flush();
                writer.Close();
            }
        }
        /// <summary>
        /// Writes the store command value to the point chosen in the constructor; the device is
        /// expected to have such a point.
        /// </summary>
        public void StoreCommunicationParams()
        {
            lock(this)
            {
                _StoreComParametersFunction.Write(0x65766173);
            }
        }
        #endregion
        #region IHwInfo
        #region INotifyPropertyChanged
        //Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compiled only into DEBUG builds, so calls to it disappear otherwise. It throws when the
        /// name is not a property of this object.
        /// </summary>
        [Conditional("DEBUG")]
        private void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.  
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                throw new ArgumentNullException(GetType().Name + " does not contain property " + propertyName + "!");
            }
        }

        /// <summary>
		/// Raises this object's PropertyChanged event.
		/// </summary>
		/// <param name="propertyName">The property that has a new value.</param>
		protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares with object.Equals, so value types compare by value and nulls are handled. It
        /// returns true only on a real change, and setters use that result to announce dependent
        /// properties. The name defaults to the calling member's name.
        /// </summary>
        protected bool SetProperty<T>(ref T reference, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(reference, newValue))
            {
                reference = newValue;
                OnPropertyChanged(propertyName);
                return true;
            }
            return false;
        }
        #endregion
        #endregion


        //explicit interface members
        bool IVisualDriveSystem.IsMotorReleased => IsMotorReleased;
        bool IVisualDriveSystem.IsDriveUnitReleased => IsDriveUnitReleased;
        bool IVisualControllerBoard.IsDriverReleased => IsDriverReleased;
        #endregion
        #region Object
        public override string ToString()
        {
            // Appends the node label, e.g. the base text followed by "[NODE 5]".
            return base.ToString() + "[" + IdentifierString + "]";
        }
        #endregion
    }
}
