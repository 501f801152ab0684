/*
 * Wraps a CANopen controller board for WPF binding, exposing its live readings, settings and
 * maintenance commands as properties that raise change notifications. The constructor scans the
 * board's SDO tables once, keeps the points tagged for motion, homing, parameter storing and live
 * monitoring, and gives each setting wrapper a store action and a reset action. Ping and Update
 * refresh the points in the update list and turn them into Status, Temperature, TotalRuntime and
 * ErrorsList. UpdateSequenceHeader separately reads the stored program's version and header text.
 * Bitrate and node-address changes run a fixed sequence: NMT command, SDO write, parameter store,
 * then reset, with pauses between steps. Ping, Update, Reset, StoreCommunicationParams and both
 * change sequences all lock the instance.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel.Design;
using Zalretec.KM.Framework.Interfaces.ComObjects;
using Zalretec.Framework;
using Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMAPI.HAL.Model.Tables;
using Zalretec.KMAPI.HAL.Model.SettingPoints;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using Zalretec.KMAPI.HAL.Model.DataPoints;
using Serilog;
using Zalretec.KMM.Model.Devices;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.UI.WPF.Views;

namespace Zalretec.KMM.UI.WPF.Models.Visuals
{
    /// <summary>
    /// Notifications go out through this class's own PropertyChanged event via SetProperty. Derived
    /// display strings are raised explicitly from the setters of the values they depend on.
    /// </summary>
    public class VCANOpenControllerBoard : ExtendedCANOpenControllerBoard, IVisualControllerBoard, INotifyPropertyChanged
    {
        /// <summary>
        /// Points refreshed by Update. The list is filled once in the constructor, in the order of
        /// the SDO tables and of the points within each table.
        /// </summary>
        private List<ISDOPoint> _UpdateList = new List<ISDOPoint>();
        private bool _IsSelected = false;
        /// <summary>
        /// Stays "N/A" until Update reads the move-status point. The sequence properties read it
        /// and report an active sequence only when it contains "sps".
        /// </summary>
        private string _Status = "N/A";
        private string _SequenceHeader = null;
        private string _SequenceHeaderDisplayed = null;
        private Version _SequenceVersion = null;
        /// <summary>
        /// NaN means not read yet. TemperatureString and TotalRuntimeString show "N/A" for it.
        /// </summary>
        private double _Temperature = double.NaN;
        private double _TotalRuntime = double.NaN;
        /// <summary>
        /// Null means the device has reported no memory usage. HasMemoryUsage tests this field
        /// directly, because the public getter turns null into 0.
        /// </summary>
        private byte? _SequenceMemoryUsage = null;
        private bool _IsTesting = false;
        /// <summary>
        /// The app mode is read once, when the instance is created. Later changes go through
        /// ShowAdminFunctions.
        /// </summary>
        private bool _ShowTestFunctions = Properties.Settings.Default.CurrentAppMode == AppMode.Admin;
        private string _DeviceInfoStatusString = "";
        private ObservableCollection<KeyValuePair<string, int>> _ErrorCountersCollection = new ObservableCollection<KeyValuePair<string, int>>();
        private CanBitrates _Bitrate;
        /// <summary>
        /// Assigned only when the converter offers the NMT-change command. Without it, Reset does
        /// nothing.
        /// </summary>
        private Action _ResetAction = null;
        /// <summary>
        /// Each of these points is resolved once in the constructor and stays null when no SDO
        /// table holds a point with the matching tag.
        /// </summary>
        private ISDOPoint _RotateFunction = null;
        private ISDOPoint _GoToPosFunction = null;
        private ISDOPoint _HomingFunction = null;
        private ISDOPoint _HomingTimeoutFunction = null;
        private ISDOPoint _HomingSpeedFunction = null;
        /// <summary>
        /// Chosen among the StoreDevParameters points of the first table that has any. A name
        /// containing "communication" wins, then one containing "all". When it stays null, the
        /// bitrate and node-address changes are refused.
        /// </summary>
        private ISDOPoint _StoreComParametersFunction = null;

        uint IVisualElement.Identifier { get { return Identifier; } }

        public string IdentifierString { get { return string.Format("NODE {0}", Identifier); } }
        /// <summary>
        /// The index is padded to three digits, so article 1234 with index 5 gives "1234.005".
        /// </summary>
        public string ArticleNumberIndexString { get { return string.Format("{0}.{1:000}", ArticleNumber, ArticleIndex); } }
        public bool HasBootloader { get { return Bootloader != null && !string.IsNullOrEmpty(Bootloader.FileName); } }
        /// <summary>
        /// Fixed to false, whether or not a reset action exists.
        /// </summary>
        public bool CanReset { get { return false; } }
        public bool DatasheetDeposited { get { return DatasheetLink != null; } }
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                this.SetProperty(ref _IsSelected, value);
            }
        }
        public string Status
        {
            get { return _Status; }
            private set
            {
                // The three sequence properties compute their values from Status, so they are
                // re-raised only when Status actually changes.
                if (this.SetProperty(ref _Status, value))
                {
                    this.OnPropertyChanged(nameof(SequenceHeader));
                    this.OnPropertyChanged(nameof(SequenceHeaderDisplayed));
                    this.OnPropertyChanged(nameof(SequenceVersionString));
                }
            }
        }
        public double Temperature
        {
            get { return _Temperature; }
            private set
            {
                if (this.SetProperty(ref _Temperature, value))
                {
                    this.OnPropertyChanged(nameof(TemperatureString));
                }
            }
        }
        /// <summary>
        /// Uses the default number format, so a Temperature of 25 gives "25 °C".
        /// </summary>
        public string TemperatureString { get { return !double.IsNaN(Temperature) ? string.Format("{0} °C", Temperature) : "N/A"; } }
        public double TotalRuntime
        {
            get { return _TotalRuntime; }
            private set
            {
                if (this.SetProperty(ref _TotalRuntime, value))
                {
                    this.OnPropertyChanged(nameof(TotalRuntimeString));
                }
            }
        }
        public string TotalRuntimeString { get { return !double.IsNaN(TotalRuntime) ? string.Format("{0} h", TotalRuntime) : "N/A"; } }
        public ObservableCollection<KeyValuePair<string, int>> ErrorCountersCollection
        {
            get { return _ErrorCountersCollection; }
            private set { this.SetProperty(ref _ErrorCountersCollection, value); }
        }
        public ObservableCollection<IVisualSettingPoint> SettingsCollection { get; private set; }
        public string SequenceHeader
        {
            get
            {
                // The check is case-insensitive. The stored header is kept, but while no sequence
                // runs a placeholder resource is returned instead.
                if (Status.ToLower().Contains("sps") == false) return Properties.Resources.NoActiveSequenceString;
                else return _SequenceHeader;
            }
            set
            {
                if (this.SetProperty(ref _SequenceHeader, value))
                {
                    this.OnPropertyChanged(nameof(SequenceHeaderDisplayed));
                }
            }
        }
        public string SequenceHeaderDisplayed
        {
            get
            {
                if (Status.ToLower().Contains("sps") == false) return Properties.Resources.NoActiveSequenceString;
                else
                {
                    // Headers longer than 20 characters are cut. A 25-character header shows its
                    // first 20 characters followed by "...".
                    if (_SequenceHeader == null || _SequenceHeader.Length <= 20) return _SequenceHeader;
                    else return _SequenceHeader.Substring(0, 20) + "...";
                }
            }
            set { this.SetProperty(ref _SequenceHeaderDisplayed, value); }
        }
        public Version SequenceVersion
        {
            get { return _SequenceVersion; }
            set
            {
                if (this.SetProperty(ref _SequenceVersion, value))
                {
                    this.OnPropertyChanged(nameof(SequenceVersionString));
                }
            }
        }
        public string SequenceVersionString
        {
            get
            {
                // Empty while no sequence is active or while no version has been read.
                if (Status.ToLower().Contains("sps") == false) return "";
                else return SequenceVersion?.ToString() ?? "";
            }
        }
        public bool HasMemoryUsage { get { return _SequenceMemoryUsage != null; } }
        public byte? SequenceMemoryUsage
        {
            // Null reads as 0, so bindings always get a number. HasMemoryUsage tells "not
            // reported" apart from a real zero.
            get { return _SequenceMemoryUsage ?? 0; }
            set
            {
                if (this.SetProperty(ref _SequenceMemoryUsage, value))
                {
                    this.OnPropertyChanged(nameof(HasMemoryUsage));
                }
            }
        }
        public bool ShowAdminFunctions
        {
            get { return _ShowTestFunctions; }
            set { this.SetProperty(ref _ShowTestFunctions, value); }
        }
        public bool IsTesting
        {
            get { return _IsTesting; }
            set { this.SetProperty(ref _IsTesting, value); }
        }
        public string DeviceInfoStatusString
        {
            get
            {
                return _DeviceInfoStatusString;
            }
            set
            {
                this.SetProperty(ref _DeviceInfoStatusString, value);
            }
        }
        public CanBitrates Bitrate
        {
            get { return _Bitrate; }
            set { this.SetProperty(ref _Bitrate, value); }
        }

        private ICommand _OpenControllerDatasheetCommand;
        private ICommand _OpenComProtocolCommand;
        private ICommand _StartTestsCommand;
        private ICommand _ChangeNMTStateCommand;
        private ICommand _ChangeBitrateCommand;
        private ICommand _ChangeNodeAddrCommand;
        public ICommand OpenControllerDatasheetCommand
        {
            get
            {
                // Each command is created on first access and cached, so bindings keep getting the
                // same instance.
                return _OpenControllerDatasheetCommand ?? (_OpenControllerDatasheetCommand = new RelayCommand(
                    obj =>
                    {
                        OpenWebsite(ControllerDatasheetLink);
                    }));
            }
        }
        public ICommand OpenComProtocolCommand
        {
            get
            {
                return _OpenComProtocolCommand ?? (_OpenComProtocolCommand = new RelayCommand(
                    obj =>
                    {
                        // Whether object index 0x6042 appears in the SDO dictionary decides
                        // between the board's ProtocolLink and the legacy link stored in the
                        // application settings.
                        if ((from i in SDODictionary.Keys where i == 0x6042 select i).Any()) OpenWebsite(ProtocolLink);
                        else OpenWebsite(new Uri(Properties.Settings.Default.OldCanOpenComProtocolLink));
                    }));
            }
        }
        public ICommand StartTestsCommand
        {
            get
            {
                return _StartTestsCommand ?? (_StartTestsCommand = new RelayCommand(
                    obj =>
                    {
                        // Hands this board to whichever listener handles device tests.
                        Mediator.Notify(MediatorToken.StartDeviceTest, this);
                    }));
            }
        }
        public ICommand ChangeNMTStateCommand
        {
            get
            {
                return _ChangeNMTStateCommand ?? (_ChangeNMTStateCommand = new RelayCommand(
                    obj =>
                    {
                        ChangeNMTStateProcess();
                    }));
            }
        }
        public ICommand ChangeBitrateCommand
        {
            get
            {
                return _ChangeBitrateCommand ?? (_ChangeBitrateCommand = new RelayCommand(
                    obj =>
                    {
                        ChangeBitrateProcess();
                    }));
            }
        }
        public ICommand ChangeNodeAddrCommand
        {
            get
            {
                return _ChangeNodeAddrCommand ?? (_ChangeNodeAddrCommand = new RelayCommand(
                    obj =>
                    {
                        ChangeNodeAddrProcess();
                    }));
            }
        }

        public VCANOpenControllerBoard(ExtendedCANOpenControllerBoard canOpenCBoard) : base(canOpenCBoard) 
        {
            // The reset action is created only when the converter supports the NMT-change command,
            // and it sends 0x81 through WriteNMTCommand.
            if ((from c in Converter.CommandsList where c.KMMTag == KMMTag.CmdChangeNMTState select c).Any())
                this._ResetAction = () =>
                {
                    WriteNMTCommand(0x81);
                };

            // Each lookup takes the first table that holds a point with the tag, then the first
            // such point in that table. Absent tags leave the field null.
            if ((from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.DgtlOutRotate select p).Any() select s).Any())
                this._RotateFunction = (from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.DgtlOutRotate select p).Any() select s).First().Points.Where(p => p.KMMTag == KMMTag.DgtlOutRotate).First();
            if ((from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.DgtlOutMoveInt select p).Any() select s).Any())
                this._GoToPosFunction = (from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.DgtlOutMoveInt select p).Any() select s).First().Points.Where(p => p.KMMTag == KMMTag.DgtlOutMoveInt).First();
            if ((from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.DgtlOutMoveHome select p).Any() select s).Any())
                this._HomingFunction = (from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.DgtlOutMoveHome select p).Any() select s).First().Points.Where(p => p.KMMTag == KMMTag.DgtlOutMoveHome).First();
            if ((from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.HomingTimeout select p).Any() select s).Any())
                this._HomingTimeoutFunction = (from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.HomingTimeout select p).Any() select s).First().Points.Where(p => p.KMMTag == KMMTag.HomingTimeout).First();
            if ((from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.DgtlInMoveTrackingError select p).Any() select s).Any())
                this._HomingSpeedFunction = (from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.DgtlInMoveTrackingError select p).Any() select s).First().Points.Where(p => p.KMMTag == KMMTag.DgtlInMoveTrackingError).First();
            // Only the first table holding StoreDevParameters points is searched. A point without
            // "communication" or "all" in its name is never picked.
            if ((from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.StoreDevParameters select p).Any() select s).Any())
            {
                var table = (from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.StoreDevParameters select p).Any() select s).First();
                if ((from p in table.Points where p.KMMTag == KMMTag.StoreDevParameters && p.Name.ToLower().Contains("communication") select p).Any())
                    this._StoreComParametersFunction = (from p in table.Points where p.KMMTag == KMMTag.StoreDevParameters && p.Name.ToLower().Contains("communication") select p).First();
                else if ((from p in table.Points where p.KMMTag == KMMTag.StoreDevParameters && p.Name.ToLower().Contains("all") select p).Any())
                    this._StoreComParametersFunction = (from p in table.Points where p.KMMTag == KMMTag.StoreDevParameters && p.Name.ToLower().Contains("all") select p).First();
                else
                    this._StoreComParametersFunction = null;
            }

            // Gathers monitoring points from every table. The Update switch handles only some of
            // these tags; the others are just refreshed.
            foreach (var sdo in SDODictionary.Values)
            {
                sdo.Points.Where(p => p.KMMTag == KMMTag.DgtlOutMoveStatus || p.KMMTag == KMMTag.DgtlOutMoveProgress
                                      || p.KMMTag == KMMTag.DgtlInMoveBreakPoint
                                      || p.KMMTag == KMMTag.CurrentPos || p.KMMTag == KMMTag.DevTemperature
                                      || p.KMMTag == KMMTag.DevRuntime || p.KMMTag == KMMTag.CriticalFailures).ForEach(p => _UpdateList.Add(p));
            }

            foreach (var item in canOpenCBoard.Settings)
            {
                // For enum settings whose name contains "microstep", keeps only the options the
                // motor driver lists. The voltage-mode list is used when it is non-empty,
                // otherwise the current-mode list. When both are empty, no option is kept. For
                // example, options keyed 1, 2, 4 and 8 with a voltage-mode list of {1, 2} leave
                // only 1 and 2.
                if (item.Name.ToLower().Contains("microstep"))
                {
                    if (item is EnumSettingPoint settingPoint)
                    {
                        IDictionary<uint, string> valuesAdpadted = new Dictionary<uint, string>();
                        foreach (var item2 in settingPoint.ListValues)
                        {
                            if (canOpenCBoard.MotorDriver.MicroStepsVoltageMode.Count > 0)
                            {
                                if (canOpenCBoard.MotorDriver.MicroStepsVoltageMode.Contains((MicroSteps)item2.Key))
                                    valuesAdpadted.Add(item2);
                            }
                            else if (canOpenCBoard.MotorDriver.MicroStepsCurrentMode.Count > 0)
                            {
                                if (canOpenCBoard.MotorDriver.MicroStepsCurrentMode.Contains((MicroSteps)item2.Key))
                                    valuesAdpadted.Add(item2);
                            }
                        }
                        // The kept options are collected first and the list is cleared afterwards,
                        // because a collection cannot be modified while it is being enumerated.
                        settingPoint.ListValues.Clear();
                        // The cast to ICollection makes it possible to add whole key/value pairs
                        // back into ListValues.
                        foreach (var item2 in valuesAdpadted)
                        {
                            ((ICollection<KeyValuePair<uint, string>>)settingPoint.ListValues).Add(item2);
                        }
                    }
                }
            }
            // Only numeric, enum and bitfield setting points get wrappers. Any other type is left
            // out of SettingsCollection.
            SettingsCollection = GenerateSettings(canOpenCBoard.Settings);
            SettingsCollection.ForEach(sp =>
            {
                // A store point whose name contains "kannmotion" is preferred; otherwise the first
                // StoreDevParameters point is used. The query runs again each time the action is
                // invoked, and it writes the same constant as StoreCommunicationParams.
                if ((from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.StoreDevParameters && p.Name.ToLower().Contains("kannmotion") select p).Any() select s).Any())
                {
                    sp.StoreParameterAction = new Action(() =>
                    {
                        (from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.StoreDevParameters select p).Any() select s).First().Points.Where(p => p.KMMTag == KMMTag.StoreDevParameters && p.Name.ToLower().Contains("kannmotion")).First().Write(0x65766173);
                    });
                }
                else if ((from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.StoreDevParameters select p).Any() select s).Any())
                {
                    sp.StoreParameterAction = new Action(() =>
                    {
                        (from s in SDODictionary.Values where (from p in s.Points where p.KMMTag == KMMTag.StoreDevParameters select p).Any() select s).First().Points.Where(p => p.KMMTag == KMMTag.StoreDevParameters).First().Write(0x65766173);
                    });
                }
                else
                {
                    sp.StoreParameterAction = null;
                }
                // Reset is a no-op on boards without the NMT-change command, so this action may do
                // nothing.
                sp.ResetDeviceAction = new Action(() =>
                {
                    Reset();
                });
            });
        }

        #region CommonFunctions

        private void ChangeNMTStateProcess()
        {
            // Placeholders[0].Enumerations supplies the states the user can pick. Boards whose
            // converter lacks the command only get an information box.
            if ((from c in Converter.CommandsList where c.KMMTag == KMMTag.CmdChangeNMTState select c).FirstOrDefault() is CommandTable changeNMTStateCmd)
            {
                KeyValuePair<int, string> currentNMT = GetNMTState();
                SelectNMTStateWindow nmtStateWindow;
                // A current state with key 0 or no name shows as "N/A". Otherwise the name is
                // followed by its key in hex, so key 127 shows "(0x7F)".
                if (currentNMT.Key != 0 && currentNMT.Value != null) nmtStateWindow = new SelectNMTStateWindow(changeNMTStateCmd.Placeholders[0].Enumerations, string.Format("{0} (0x{1:X00})", currentNMT.Value, currentNMT.Key));
                else nmtStateWindow = new SelectNMTStateWindow(changeNMTStateCmd.Placeholders[0].Enumerations, "N/A");
                if (nmtStateWindow.ShowDialog() == true)
                {
                    if (Model.MyMessageBox.Show("NMT State of device is about to be changed.\n\n Would you like to continue?", "Changing Bitrate", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        // The state is sent only after the dialog is confirmed and the warning is
                        // accepted. A failed send is reported in a message box instead of
                        // propagating.
                        byte newNMTState = nmtStateWindow.SelectedNMTState.Key;
                        try
                        {
                            WriteNMTCommand(newNMTState);
                        }
                        catch (Exception ex)
                        {
                            Model.MyMessageBox.Show("Changing NMT State failed.\n\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            else Model.MyMessageBox.Show("Changing NMT state not available.", "Change NMT State", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void WriteNMTCommand(byte nmtState)
        {
            // The placeholders are filled in order: the state value first, then this board's node
            // identifier, both as decimal strings.
            if ((from c in Converter.CommandsList where c.KMMTag == KMMTag.CmdChangeNMTState select c).FirstOrDefault() is CommandTable changeNMTStateCmd)
                changeNMTStateCmd.Send(new string[] { nmtState.ToString(), Identifier.ToString() });
            else Model.MyMessageBox.Show("Changing NMT state is not available.", "Change NMT State", MessageBoxButton.OK, MessageBoxImage.Information);
        }


        private KeyValuePair<int, string> GetNMTState()
        {
            if ((from c in Converter.CommandsList where c.KMMTag == KMMTag.CmdCheckNMTState select c).FirstOrDefault() is CommandTable checkNMTStateCmd)
            {
                // Sends the query for this node, then reads element 1 of the command's response as
                // an enum point.
                checkNMTStateCmd.Send(new string[] { Identifier.ToString() });
                var stateValue = (checkNMTStateCmd[1] as EnumDataPoint).GetParsedValue().Item1;
                // Enum.GetName returns null for a value NMTState does not define, which the caller
                // then shows as "N/A".
                var stateKey = Enum.GetName(typeof(NMTState), stateValue);
                return new KeyValuePair<int, string>(stateValue, stateKey);
            }
            else return default(KeyValuePair<int, string>);
        }

        private void ChangeBitrateProcess()
        {
            // The bitrate point is found by its ExtraBitrate tag. Both steps tolerate a missing
            // table or point and yield null.
            var bitrateTable = (from s in SDODictionary.Values where s.Points.Where(p => p.KMMTag == KMMTag.ExtraBitrate).Any() select s).FirstOrDefault();
            var bitrateFunc = bitrateTable != null ? bitrateTable.Points.Where(p => p.KMMTag == KMMTag.ExtraBitrate).FirstOrDefault() : null;

            // Reset and StoreCommunicationParams take this same lock again inside the sequence;
            // that works because Monitor locks are reentrant on the same thread. An Update on
            // another thread waits for the whole sequence, dialogs included.
            lock (this)
            {
                // Needs the bitrate point, a store point and the NMT-change command. The sequence
                // below depends on all three.
                if (bitrateFunc == null || _StoreComParametersFunction == null || !(from c in Converter.CommandsList where c.KMMTag == KMMTag.CmdChangeNMTState select c).Any())
                {
                    Model.MyMessageBox.Show("Changing bitrate not available.", "Change Bitrate", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    var currentBitrate = GetBitrate();
                    // The point's list keys are cast straight to CanBitrates, so their numeric
                    // values must match the enum's values.
                    var bitrateList = bitrateFunc.List.Keys.ToList();
                    SelectBitrateWindow bitrateWindow;
                    var canBitratesItems = new List<CanBitrates>();
                    foreach (var bitrateItem in bitrateList)
                    {
                        canBitratesItems.Add((CanBitrates)bitrateItem);
                    }
                    bitrateWindow = new SelectBitrateWindow(canBitratesItems, currentBitrate);
                    if (bitrateWindow.ShowDialog() == true)
                    {
                        if (Model.MyMessageBox.Show("If bitrate on device is changed, it is changed on the converter too, otherwise devices cannot be found anymore.\n\n Would you like to continue?", "Changing Bitrate", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                        {
                            try
                            {
                                // Order matters: the NMT command comes first, then the new bitrate
                                // is written, stored and applied by a reset. Each 100 ms pause
                                // blocks the calling thread.
                                WriteNMTCommand(0x80);
                                Task.Delay(100).Wait();
                                bitrateFunc.Write((int)bitrateWindow.SelectedBitrate);
                                Task.Delay(100).Wait();
                                StoreCommunicationParams();
                                Task.Delay(100).Wait();
                                Reset();
                                Task.Delay(100).Wait();
                                // The local Bitrate and the converter are switched only after
                                // every device step has succeeded. An exception skips the
                                // remaining steps and leaves Bitrate unchanged.
                                Bitrate = bitrateWindow.SelectedBitrate;
                                Model.MyMessageBox.Show("Bitrate of device changed succesfully to " + Bitrate.GetEnumDescription() + "!", "Changing Bitrate", MessageBoxButton.OK, MessageBoxImage.Information);
                                ((VCANOpenConverter)Converter).ChangeBitrate(bitrateWindow.SelectedBitrate);
                            }
                            catch (Exception ex)
                            {
                                Model.MyMessageBox.Show("Changing bitrate failed.\n\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                }
            }
        }


        private void ChangeNodeAddrProcess()
        {
            // The node-address point is matched by name, not by tag. Names are lowercased with
            // spaces removed and compared against both spellings, so "Node Address" matches
            // "nodeaddress".
            var nodeAddrSDO = (from s in SDODictionary.Values where s.Points.Where(p => p.Name.ToLower().Replace(" ", "") == "nodeadress" || p.Name.ToLower().Replace(" ", "") == "nodeaddress").Any() select s).FirstOrDefault();
            var nodeAddrFunc = nodeAddrSDO != null ? nodeAddrSDO.Points.Where(p => p.Name.ToLower().Replace(" ", "") == "nodeadress" || p.Name.ToLower().Replace(" ", "") == "nodeaddress").FirstOrDefault() : null;

            lock (this)
            {
                if (nodeAddrFunc == null || _StoreComParametersFunction == null || !(from c in Converter.CommandsList where c.KMMTag == KMMTag.CmdChangeNMTState select c).Any())
                {
                    Model.MyMessageBox.Show("Changing node address not available.", "Change Node Address", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    var nodeAddrWindow = new SelectNodeAddressWindow(this.Identifier);
                    if (nodeAddrWindow.ShowDialog() == true)
                    {
                        // The info window stays open for the whole sequence and is closed in
                        // finally, whether the sequence succeeds or fails.
                        var loadingInfoWindow = new CustomInfoInFrontWindow();
                        try
                        {
                            loadingInfoWindow.MessageString = "Changing node address of device to " + nodeAddrWindow.SelectedNodeAddr + "...";
                            loadingInfoWindow.Show();
                            // Same order as the bitrate change, but with longer pauses. After the
                            // reset, the converter is reset and its connection closed so the
                            // device can be found again.
                            WriteNMTCommand(0x80);
                            Task.Delay(200).Wait();
                            nodeAddrFunc.Write((int)nodeAddrWindow.SelectedNodeAddr);
                            Task.Delay(500).Wait();
                            StoreCommunicationParams();
                            Task.Delay(500).Wait();
                            Reset();
                            Task.Delay(500).Wait();
                            Mediator.Notify(MediatorToken.ResetConverter, null);
                            Task.Delay(500).Wait();
                            Converter.CloseConnection();
                            Task.Delay(2000).Wait();
                            // Identifier takes the new address only after the connection has been
                            // closed. The following device search then finds the board under that
                            // node.
                            Identifier = nodeAddrWindow.SelectedNodeAddr;
                            ((VCANOpenConverter)Converter).DisconnectCommand.Execute(null);
                            Mediator.Notify(MediatorToken.SearchNewDevices, null);
                            Model.MyMessageBox.Show("Node address of device changed succesfully to " + Identifier + "!", "Changing Node Address", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        catch (Exception ex)
                        {
                            Model.MyMessageBox.Show("Changing Node Address failed.\n\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        finally
                        {
                            loadingInfoWindow.Close();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Requires _StoreComParametersFunction to be set. Both change sequences check it before
        /// they get here.
        /// </summary>
        public void StoreCommunicationParams()
        {
            lock (this)
            {
                _StoreComParametersFunction.Write(0x65766173);
            }
        }



        #endregion


        /// <summary>
        /// Any failure to start the URI, including a null link dereferenced inside the try, is
        /// absorbed by the empty catch.
        /// </summary>
        private static void OpenWebsite(Uri uri)
        {
            try
            {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
            }
            catch { }
        }
        private static ObservableCollection<IVisualSettingPoint> GenerateSettings(ISettingsTable table)
        {
            // A null or unreadable table yields an empty collection, never null.
            var tabelCollection = new ObservableCollection<IVisualSettingPoint>();
            if (table != null && table.CanRead)
            {
                foreach (var sp in table)
                {
                    if (sp is KMAPI.HAL.Model.SettingPoints.NumericSettingPoint numericPoint) tabelCollection.Add(new Models.Visuals.DataPoints.VNumericSettingPoint(numericPoint));
                    else if (sp is KMAPI.HAL.Model.SettingPoints.EnumSettingPoint enumPoint) tabelCollection.Add(new Models.Visuals.DataPoints.VEnumSettingPoint(enumPoint));
                    else if (sp is KMAPI.HAL.Model.SettingPoints.BitfieldSettingPoint bitfieldPoint) tabelCollection.Add(new Models.Visuals.DataPoints.VBitfieldSettingPoint(bitfieldPoint));
                }
            }
            return tabelCollection;
        }

        /// <summary>
        /// Calls to this method are compiled only in DEBUG builds. It throws when the name is not a
        /// property of this instance.
        /// </summary>
        [Conditional("DEBUG")]
        private void VerifyPropertyName(string propertyName)
        {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null) throw new ArgumentNullException(GetType().Name + " does not contain property " + propertyName + "!"); ;
        }
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Uses object.Equals, so assigning a new list instance counts as a change even when its
        /// contents are equal. It returns true only on change, so callers raise dependent
        /// properties only then.
        /// </summary>
        protected bool SetProperty<T>(ref T reference, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (!object.Equals(reference, newValue))
            {
                reference = newValue;
                OnPropertyChanged(propertyName);
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            // Appends the node, for example "[NODE 5]".
            return base.ToString() + "[" + IdentifierString + "]";
        }

        public void CloseConnection()
        {
            Converter.CloseConnection();
        }
        public void Reset()
        {
            // Shares the instance lock, so a reset cannot interleave with Update or a change
            // sequence.
            lock (this)
            {
                _ResetAction?.Invoke();
            }
        }

        #region Live data (as VCANOpenDriveSystem, for the points of this board's update list)

        private List<string> _ErrorsList = new List<string>();
        private List<string> _DigitalInputsStatusList = new List<string>();
        private ObservableCollection<KeyValuePair<string, string>> _AnalogInputCollection = new ObservableCollection<KeyValuePair<string, string>>();

        /// <summary>
        /// Computed from the current ErrorsList. It is raised whenever ErrorsList is replaced.
        /// </summary>
        public bool HasErrors { get { return ErrorsList.Count > 0; } }
        public List<string> ErrorsList
        {
            get { return _ErrorsList; }
            set
            {
                if (this.SetProperty(ref _ErrorsList, value))
                {
                    this.OnPropertyChanged(nameof(HasErrors));
                }
            }
        }
        public List<string> DigitalInputsStatusList
        {
            get { return _DigitalInputsStatusList; }
            set { this.SetProperty(ref _DigitalInputsStatusList, value); }
        }
        public ObservableCollection<KeyValuePair<string, string>> AnalogInputCollection
        {
            get { return _AnalogInputCollection; }
            private set { this.SetProperty(ref _AnalogInputCollection, value); }
        }

        public bool Ping()
        {
            // Refreshes the first point of the first SDO table as a reachability probe. Boards
            // that are not known report true without any bus traffic.
            if (IsKnown)
            {
                lock (this)
                    return SDODictionary.Values.First().Points.First().Update();
            }
            return true;
        }

        public bool Update()
        {
            if (IsKnown)
            {
                bool updated = true;
                List<string> errors = null;
                lock (this)
                {
                    try
                    {
                        foreach (var datapoint in _UpdateList)
                        {
                            // The first point that fails to refresh ends the loop, so the points
                            // after it keep their old values for this cycle.
                            if (!datapoint.Update())
                                throw new ApplicationException("Can't update selected device!");

                            switch (datapoint.KMMTag)
                            {
                                case KMMTag.DgtlOutMoveStatus:
                                    // The raw value is looked up in the point's list. A missing
                                    // list or an unknown value shows "N/A".
                                    Status = datapoint.List != null && datapoint.List.ContainsKey((int)datapoint.Value) ? datapoint.List[(int)datapoint.Value] : "N/A";
                                    break;
                                case KMMTag.CriticalFailures:
                                    if (errors == null)
                                        errors = new List<string>();
                                    if (datapoint is BitfieldDataPoint bfDp)
                                    {
                                        // Every set bit adds its name followed by a "|" separator.
                                        // Bits A and C set give A, |, C, | before the trailing
                                        // separator is removed below.
                                        for (byte i = 0; i < bfDp.Size * 8; i++)
                                        {
                                            if (bfDp[i].Item2)
                                            {
                                                errors.Add(bfDp[i].Item1);
                                                errors.Add("|");
                                            }
                                        }
                                    }
                                    break;
                                case KMMTag.DevTemperature:
                                    // The raw value is offset by 50, so a raw 75 gives 25 °C.
                                    Temperature = datapoint.Value - (double)50;
                                    break;
                                case KMMTag.DevRuntime:
                                    // Seconds to hours, so 7200 gives 2 h.
                                    TotalRuntime = datapoint.Value / 3600d;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    catch (ApplicationException)
                    {
                        // Entries already gathered from the failures point are kept, and
                        // "COMError" is appended after them.
                        if (errors == null)
                            errors = new List<string>();
                        errors.Add("COMError");
                        errors.Add("|");
                        updated = false;
                    }
                    // ErrorsList is replaced only when the failures point was processed or a COM
                    // error occurred. An empty list clears HasErrors.
                    if (errors != null)
                    {
                        // Removes the trailing "|", so A, |, C, | becomes A, |, C.
                        if (errors.Count > 1)
                            errors.RemoveAt(errors.Count - 1);
                        ErrorsList = errors;
                    }
                }
                return updated;
            }
            return true;
        }

        public void UpdateSequenceHeader()
        {
            // Reading failures are swallowed, so the previous SequenceVersion and SequenceHeader
            // stay in place.
            if (SDODictionary.Values.Any(t => t.Points.Any(p => p.KMMTag == KMMTag.StoredProgramVersion)))
            {
                try
                {
                    var p = SDODictionary.Values.First(t => t.Points.Any(x => x.KMMTag == KMMTag.StoredProgramVersion)).Points.First(x => x.KMMTag == KMMTag.StoredProgramVersion);
                    p.Update();
                    // Only the low 16 bits are used: the top nibble gives the major part, the next
                    // nibble the minor part and the low byte the build. Raw 0x1203 gives 1.2.3.
                    ushort rawVersion = (ushort)((0xFFFF) & p.Value);
                    SequenceVersion = new Version((rawVersion >> 12) & 0x0F, (rawVersion >> 8) & 0x0F, (byte)rawVersion);
                }
                catch (Exception) { }
            }

            if (SDODictionary.Values.Any(t => t.Points.Any(p => p.KMMTag == KMMTag.StoredProgram)))
            {
                try
                {
                    string header = string.Empty;
                    // Each StoredProgram point in the first matching table contributes the four
                    // bytes of its 32-bit value, in BitConverter order, one character per byte.
                    // NUL characters are stripped at the end, so two points yield up to eight
                    // characters.
                    foreach (var p in SDODictionary.Values.First(t => t.Points.Any(x => x.KMMTag == KMMTag.StoredProgram)).Points.Where(x => x.KMMTag == KMMTag.StoredProgram))
                    {
                        p.Update();
                        foreach (var b in BitConverter.GetBytes((uint)p.Value))
                        {
                            header += Convert.ToChar(b).ToString();
                        }
                    }
                    SequenceHeader = header.Replace("\x00", "");
                }
                catch (Exception) { }
            }
        }

        #endregion

        /// <summary>
        /// Forwards to the base property, so the interface reports the inherited driver state.
        /// </summary>
        bool IVisualControllerBoard.IsDriverReleased { get { return base.IsDriverReleased; } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
