/*
 * Shows read-only details of the currently selected device (controller board, drive system or
 * converter) as bindable strings, flags and lists, and runs firmware updates through an external
 * bootloader process. The constructor subscribes to two mediator tokens. A selection change
 * re-raises change notifications for the displayed properties and re-queries command states. A
 * device update re-raises only the runtime, analog input and error counter values. Each property
 * recomputes its value from SelectedElement on every read by testing concrete serial or CANopen
 * types, and falls back to "N/A", "-", "Annonymous", true or false when no type matches. The
 * firmware command lets the user pick a version, downloads the files, disconnects the device, runs
 * the bootloader and then starts a new device search.
 */
using Zalretec.KM.Framework.Interfaces;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KM.Framework.Interfaces.Devices.Bus.CANOpen;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.HAL;
using Zalretec.KMM.Logic;
using Zalretec.KMM.Model;
using Zalretec.KMM.Model.Devices;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Models;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using Zalretec.KMM.UI.WPF.Models.Visuals;
using Zalretec.KMM.UI.WPF.Properties;
using Zalretec.KMM.UI.WPF.Views;
using Zalretec.Loader;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Zalretec.KMM.UI.WPF.ViewModels.PageViewModels
{
    /// <summary>
    /// Page view model whose Initialize, Activated, Deactivated and Closing members implement
    /// IPageViewModel. Of these, only Activated does any work.
    /// </summary>
    public class InformationViewModel : BaseViewModel, IPageViewModel
    {
        #region Constructors

        /// <summary>
        /// The payload sent with either mediator token is ignored. Every property reads
        /// SelectedElement directly, so a bare notification is enough to refresh the view.
        /// </summary>
        internal InformationViewModel(ICore core) : base(core)
        {
            // Fires when the user selects another device. The whole page must be re-read,
            // including command enablement.
            Mediator.Subscribe(MediatorToken.SelectedElementChanged,
                (_) =>
                {
                    UpdatePage();
                });

            // Fires when the same device reports new data. Only the values that change over time
            // are re-raised.
            Mediator.Subscribe(MediatorToken.SelectedDeviceUpdated,
                (_) =>
                {
                   UpdatePageOnUpdate();
                });
        }

        /// <summary>
        /// Chains to the internal constructor with a null core. The mediator subscriptions are
        /// still registered on this path.
        /// </summary>
        public InformationViewModel() : this(null)
        {
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// Built by plain concatenation, so StorePath must already end with a backslash.
        /// UpdateFirmware creates this directory and then appends a firmware file name to it to get
        /// the local file path.
        /// </summary>
        private string FirmwareDirectory => StorePath + @"Firmware\";
        /// <summary>
        /// True for any non-null selection, whatever its type. It gives the same result as
        /// ControllerBoardSelected.
        /// </summary>
        public bool IsDeviceSelected => SelectedElement != null;

        /// <summary>
        /// True only when the selection is one of the four visual serial or CANopen board or
        /// drive-system types and its ProtocolLink is set. A null selection or any other type gives
        /// false.
        /// </summary>
        public bool ProtocolDeposited
        {
            get
            {
                if (SelectedElement is VSerialControllerBoard scboard)
                {
                    return scboard.ProtocolLink != null;
                }
                else if (SelectedElement is VSerialDriveSystem sdsystem)
                {
                    return sdsystem.ProtocolLink != null;
                }
                else if (SelectedElement is VCANOpenControllerBoard cbboard)
                {
                    return cbboard.ProtocolLink != null;
                }
                else if (SelectedElement is VCANOpenDriveSystem cdsystem)
                {
                    return cdsystem.ProtocolLink != null;  
                }

                return false;
            }
        }

        /// <summary>
        /// Same type test as ProtocolDeposited, but checks ControllerDatasheetLink. A null
        /// selection or any other type gives false.
        /// </summary>
        public bool ControllerDatasheetDeposited
        {
            get
            {
                if (SelectedElement is VSerialControllerBoard scboard)
                {
                    return scboard.ControllerDatasheetLink != null;
                }
                else if (SelectedElement is VSerialDriveSystem sdsystem)
                {
                    return sdsystem.ControllerDatasheetLink != null;
                }
                else if (SelectedElement is VCANOpenControllerBoard cbboard)
                {
                    return cbboard.ControllerDatasheetLink != null;
                }
                else if (SelectedElement is VCANOpenDriveSystem cdsystem)
                {
                    return cdsystem.ControllerDatasheetLink != null;
                }

                return false;
            }
        }

        /// <summary>
        /// Only the two drive-system types carry a drive unit datasheet link, so every controller
        /// board or converter gives false here.
        /// </summary>
        public bool DriveSystemDatasheetDeposited
        {
            get
            {
                if (SelectedElement is VSerialDriveSystem sdsystem)
                {
                    return sdsystem.DriveUnitDatasheetLink != null;
                }
                else if (SelectedElement is VCANOpenDriveSystem cdsystem)
                {
                    return cdsystem.DriveUnitDatasheetLink != null;
                }

                return false;
            }
        }

        /// <summary>
        /// Despite the name, this is true for any non-null selection, including converters and
        /// drive systems. The firmware command's can-execute check relies on it as a null guard
        /// before it dereferences SelectedElement.
        /// </summary>
        public bool ControllerBoardSelected => SelectedElement != null;
        /// <summary>
        /// Anything that is not an IVisualControllerBoard, including a null selection, reports
        /// true. A board therefore shows as not released only when it says so itself.
        /// </summary>
        public bool ControllerBoardReleased => (SelectedElement is IVisualControllerBoard vcboard) ? vcboard.IsDriverReleased : true;
        /// <summary>
        /// A null selection yields an empty string. A selection with a null or empty ProductName
        /// yields "Annonymous".
        /// </summary>
        public string ControllerBoardProductName => (SelectedElement == null) ? string.Empty : string.IsNullOrEmpty(SelectedElement.ProductName) ? "Annonymous" : SelectedElement.ProductName;
        /// <summary>
        /// The index is zero-padded to three digits. For example, article number 12345 with index 7
        /// gives "12345.007".
        /// </summary>
        public string ControllerBoardArtNrAndIndex => ControllerBoardSelected ? string.Format("{0}.{1:000}", SelectedElement.ArticleNumber, SelectedElement.ArticleIndex) : "N/A";

        /// <summary>
        /// Applies only to the two extended board types; any other selection gives "N/A". A value
        /// of zero means unknown, and the range is dropped if either limit is zero. For example,
        /// rated 24, min 12 and max 48 give "24 VDC (12V..48VDC)", while rated 24 with min 0 gives
        /// "24 VDC (N/A)".
        /// </summary>
        public string ControllerBoardRatedVoltageMinMax
        {
            get
            {
                if (ControllerBoardSelected)
                {
                    string value;
                    if (SelectedElement is ExtendedSerialControllerBoard scboard)
                    {
                        value = scboard.RatedVoltage == 0 ? "N/A" : $"{scboard.RatedVoltage} VDC";
                        var valueMinMax = (scboard.MinVoltage == 0 || scboard.MaxVoltage == 0)? "(N/A)" : $"({scboard.MinVoltage}V..{scboard.MaxVoltage}VDC)";
                        return value + " " + valueMinMax;
                    }                    
                    else if (SelectedElement is ExtendedCANOpenControllerBoard cbboard)
                    {
                        value = cbboard.RatedVoltage == 0 ? "N/A" : $"{cbboard.RatedVoltage} VDC";
                        var valueMinMax = (cbboard.MinVoltage == 0 || cbboard.MaxVoltage == 0) ? "(N/A)" : $"({cbboard.MinVoltage}V..{cbboard.MaxVoltage}VDC)";
                        return value + " " + valueMinMax;
                    }
                }

                return "N/A";
            }
        }

        /// <summary>
        /// Covers both extended boards and both drive-system types. A rated current of 0 shows as
        /// "N/A"; for example, 1500 becomes "1500 mA".
        /// </summary>
        public string ControllerBoardRatedCurrent
        {
            get
            {
                if (ControllerBoardSelected)
                {
                    if (SelectedElement is ExtendedSerialControllerBoard scboard)
                    {
                        return scboard.RatedCurrent == 0 ? "N/A" : $"{scboard.RatedCurrent} mA";
                    }                    
                    else if (SelectedElement is ExtendedCANOpenControllerBoard cbboard)
                    {
                        return cbboard.RatedCurrent == 0 ? "N/A" : $"{cbboard.RatedCurrent} mA";
                    }
                    else if (SelectedElement is SerialDriveSystem sdsystem)
                    {
                        return sdsystem.RatedCurrent == 0 ? "N/A" : $"{sdsystem.RatedCurrent} mA";
                    }
                    else if (SelectedElement is CANOpenDriveSystem cdsystem)
                    {
                        return cdsystem.RatedCurrent == 0 ? "N/A" : $"{cdsystem.RatedCurrent} mA";
                    }
                }

                return "N/A";
            }
        }

        /// <summary>
        /// A null selection gives "N/A" through the null-conditional chain. The direct cast means
        /// any non-null selection must implement ICommunicator, or the cast throws.
        /// </summary>
        public string SerialNumber => ((ICommunicator)SelectedElement)?.SerialNumber.ToString() ?? "N/A";

        /// <summary>
        /// Each routed IO entry's key is shown minus one, with a two-letter code derived from the
        /// enum description of its value. A non-drive-system selection gives a single "N/A".
        /// </summary>
        public List<string> RoutedIOs
        {
            get
            {
                List<string> Result = new List<string>();

                if (SelectedElement is SerialDriveSystem sdsystem)
                {
                    foreach (var routedIO in sdsystem.RoutedIOs)
                    {
                        var desc = routedIO.Value.GetEnumDescription();
                        // The test is case-insensitive. A description containing "analog" gives A,
                        // otherwise D; one containing "out" then adds O, otherwise I. So a
                        // description containing both words becomes "AO".
                        var junc = desc.ToLower().Contains("analog") ? "A" : "D";
                        junc += desc.ToLower().Contains("out") ? "O" : "I";
                        // For example, key 3 with an analog output description produces
                        // "<description> - AO2".
                        Result.Add($"{desc} - {junc}{routedIO.Key - 1}");
                    }
                }
                else if(SelectedElement is CANOpenDriveSystem cdsystem)
                {
                    foreach (var routedIO in cdsystem.RoutedIOs)
                    {
                        var desc = routedIO.Value.GetEnumDescription();
                        var junc = desc.ToLower().Contains("analog") ? "A" : "D";
                        junc += desc.ToLower().Contains("out") ? "O" : "I";
                        Result.Add($"{junc}{routedIO.Key - 1}");
                    }
                }
                else
                {
                    Result.Add("N/A");
                }

                // An empty routing dictionary yields "-". The view can then tell a drive system
                // with no routings apart from a selection that is not a drive system ("N/A").
                if (Result.Count == 0)
                    Result.Add("-");

                return Result;
            }
        }

        /// <summary>
        /// Every routed entry whose description lacks "out" in any case counts as an input,
        /// whatever else the description says.
        /// </summary>
        public List<string> RoutedInputs
        {
            get
            {
                List<string> Result = new List<string>();
                
                if (SelectedElement is SerialDriveSystem sdsystem)
                {
                    foreach (var routedIO in sdsystem.RoutedIOs)
                    {
                        var desc = routedIO.Value.GetEnumDescription();
                        if(!desc.ToLower().Contains("out"))
                        {
                            // AI for analog descriptions, otherwise DI. The key is shown minus
                            // one, so key 1 becomes "<description> - DI0".
                            var junc = desc.ToLower().Contains("analog") ? "AI" : "DI";
                            Result.Add($"{desc} - {junc}{routedIO.Key - 1}");
                        }
                    }
                }
                else if(SelectedElement is CANOpenDriveSystem cdsystem)
                {
                    foreach (var routedIO in cdsystem.RoutedIOs)
                    {
                        var desc = routedIO.Value.GetEnumDescription();
                        if (!desc.ToLower().Contains("out"))
                        {
                            var junc = desc.ToLower().Contains("analog") ? "AI" : "DI";
                            Result.Add($"{desc} - {junc}{routedIO.Key - 1}");
                        }
                    }
                }
                else
                {
                    Result.Add("N/A");
                }

                if (Result.Count == 0)
                    Result.Add("-");
                
                return Result;
            }
        }

        /// <summary>
        /// Keeps exactly the entries that RoutedInputs drops (description contains "out" in any
        /// case). Each routed entry therefore appears in exactly one of the two lists.
        /// </summary>
        public List<string> RoutedOutputs
        {
            get
            {
                List<string> Result = new List<string>();
                
                if (SelectedElement is SerialDriveSystem sdsystem)
                {
                    foreach (var routedIO in sdsystem.RoutedIOs)
                    {
                        var desc = routedIO.Value.GetEnumDescription();
                        if (desc.ToLower().Contains("out"))
                        {
                            var junc = desc.ToLower().Contains("analog") ? "AO" : "DO";
                            Result.Add($"{desc} - {junc}{Result.Count + 1}");
                        }
                    }
                }
                else if (SelectedElement is CANOpenDriveSystem cdsystem)
                {
                    foreach (var routedIO in cdsystem.RoutedIOs)
                    {
                        var desc = routedIO.Value.GetEnumDescription();
                        if (desc.ToLower().Contains("out"))
                        {
                            var junc = desc.ToLower().Contains("analog") ? "AO" : "DO";
                            Result.Add($"{desc} - {junc}{Result.Count + 1}");
                        }
                    }
                }
                else
                {
                    Result.Add("N/A");
                }

                if (Result.Count == 0)
                    Result.Add("-");


                return Result;
            }
        }

        /// <summary>
        /// Lists each IO of an extended board as its enum description followed by its key in
        /// parentheses. Unlike the routed lists, an empty IO dictionary gives an empty list rather
        /// than "-".
        /// </summary>
        public List<string> IOs
        {
            get
            {
                List<string> Result = new List<string>();
                
                if (SelectedElement is ExtendedSerialControllerBoard scboard)
                {
                    foreach (var io in scboard.IOs)
                    {
                        Result.Add($"{io.Value.GetEnumDescription()} - ({io.Key})");
                    }
                }
                else if (SelectedElement is ExtendedCANOpenControllerBoard cbboard)
                {
                    foreach (var io in cbboard.IOs)
                    {
                        Result.Add($"{io.Value.GetEnumDescription()} - ({io.Key})");
                    }
                }
                else
                {
                    Result.Add("N/A");
                }


                return Result;
            }
        }

        /// <summary>
        /// Returns the drive system's own collection instance, or null for other selections.
        /// UpdatePageOnUpdate and Activated re-raise these names so bindings pick up the current
        /// instance.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, int>> ControllerBoardErrorCountersCollection => (SelectedElement as IVisualDriveSystem)?.ErrorCountersCollection;
        public ObservableCollection<KeyValuePair<string, string>> ControllerBoardAnalogInputCollection => (SelectedElement as IVisualDriveSystem)?.AnalogInputCollection;


        /// <summary>
        /// Tests the concrete Converter class, while ConverterSelected tests the IVisualConverter
        /// interface. The two flags can differ for the same selection.
        /// </summary>
        public bool IsConverter => SelectedElement is Converter;
        public bool ConverterSelected => SelectedElement is IVisualConverter;
        /// <summary>
        /// The Count of the converter; 0 for any other selection.
        /// </summary>
        public int NumOfSubdevices => IsConverter ? (SelectedElement as Converter).Count : 0;
        /// <summary>
        /// Falls back to "Annonymous" both when the selection is not a converter and when its
        /// designation is null.
        /// </summary>
        public string ConverterArticleDesignation => (SelectedElement as IVisualConverter)?.ArticleDesignation ?? "Annonymous";

        /// <summary>
        /// Same three-digit index padding as ControllerBoardArtNrAndIndex, and "N/A" for
        /// non-converters.
        /// </summary>
        public string ConverterNumber => (SelectedElement is IVisualConverter conv) ? string.Format($"{conv.ArticleNumber}.{conv.ArticleIndex:000}") : "N/A";
        /// <summary>
        /// Defaults to true when no converter is selected, like the other release flags.
        /// </summary>
        public bool ConverterReleased => (SelectedElement as IVisualConverter)?.IsReleased ?? true;
        public string ConverterTotalRuntime => (SelectedElement is IVisualControllerBoard vcboard) ? (vcboard.TotalRuntimeString ?? "") : "N/A";
        public ObservableCollection<KeyValuePair<string, int>> ConverterErrorCountersCollection => (SelectedElement as IVisualConverter)?.ErrorCountersCollection;

        /// <summary>
        /// Shows only the firmware's article number. It gives "N/A" when the selection is not a
        /// Communicator or has no firmware.
        /// </summary>
        public string FirmwareNumber => (SelectedElement is Communicator com && com.Firmware != null) ? string.Format($"{com.Firmware.ArticleNumber}") : "N/A";
        /// <summary>
        /// "N/A" if the selection is not a Communicator, or if its Firmware or Version is null.
        /// </summary>
        public string FirmwareVersion => (SelectedElement as Communicator)?.Firmware?.Version?.ToString() ?? "N/A";

        /// <summary>
        /// True when no drive system is selected, so release warnings only show for drive systems
        /// that report otherwise.
        /// </summary>
        public bool MotorReleased => (SelectedElement as IVisualDriveSystem)?.IsMotorReleased ?? true;
        /// <summary>
        /// Falls back to "Annonymous" when there is no drive system, no motor, or no motor product
        /// name.
        /// </summary>
        public string MotorProductName => (SelectedElement as IVisualDriveSystem)?.Motor?.ProductName ?? "Annonymous";
        /// <summary>
        /// Needs a motor on the selected drive system. The index is padded to three digits, as in
        /// the other article numbers.
        /// </summary>
        public string MotorNumber => ((SelectedElement as IVisualDriveSystem)?.Motor != null) ? string.Format($"{(SelectedElement as IVisualDriveSystem).Motor.ArticleNumber}.{(SelectedElement as IVisualDriveSystem).Motor.ArticleIndex:000}") : "N/A";
        /// <summary>
        /// Unlike ControllerBoardRatedCurrent, a zero value is printed as is ("0 mA"). Only a
        /// missing motor gives "N/A".
        /// </summary>
        public string MotorRatedCurrent => ((SelectedElement as IVisualDriveSystem)?.Motor != null) ? string.Format($"{(SelectedElement as IVisualDriveSystem).Motor.RatedCurrent} mA") : "N/A";


        /// <summary>
        /// DriveSystemSelected and the related properties below all test the IVisualDriveSystem
        /// interface.
        /// </summary>
        public bool DriveSystemSelected => SelectedElement is IVisualDriveSystem;
        public bool DriveSystemReleased => (SelectedElement as IVisualDriveSystem)?.IsDriveUnitReleased ?? true;
        public string DriveSystemProductName => (SelectedElement as IVisualDriveSystem)?.DriveUnitProductName ?? "Annonymous";
        public string DriveSystemArticleDesignation => (SelectedElement as IVisualDriveSystem)?.DriveUnitArticleDesignation ?? "Annonymous";

        public string DriveSystemNumber => (SelectedElement is IVisualDriveSystem driveSystem) ? string.Format($"{driveSystem.DriveUnitArticleNumber}.{driveSystem.DriveUnitArticleIndex:000}") : "N/A";
        /// <summary>
        /// A drive system with a null runtime string shows empty text. Only a selection that is not
        /// a drive system shows "N/A".
        /// </summary>
        public string DriveSystemTotalRuntime => (SelectedElement is IVisualDriveSystem driveSystem) ? (driveSystem.TotalRuntimeString ?? "") : "N/A";
        /// <summary>
        /// Returns the UserInterface string of either concrete drive-system type unchanged. Any
        /// other selection gives "N/A".
        /// </summary>
        public string DriveSystemComInterface 
        {
            get 
            {
                if (SelectedElement is SerialDriveSystem serialDriveSystem)
                {
                    return serialDriveSystem.UserInterface;
                }
                else if (SelectedElement is CANOpenDriveSystem cbusDriveSystem)
                {
                    return cbusDriveSystem.UserInterface;
                }

                return "N/A";
            }
        }

        #endregion Properties


        #region Commands
       
        /// <summary>
        /// Each command is created lazily on the first getter call and cached in its backing field,
        /// so bindings always get the same instance.
        /// </summary>
        private ICommand _OpenMotorDatasheetCommand;
        public ICommand OpenMotorDatasheetCommand
        {
            get
            {
                // Execution uses the command parameter, while can-execute checks SelectedElement.
                // The binding must pass the drive system as the parameter. Can-execute is false
                // when no drive system is selected or it exposes no motor datasheet command.
                return _OpenMotorDatasheetCommand ?? (_OpenMotorDatasheetCommand = new RelayCommand((obj) =>
                {
                    (obj as IVisualDriveSystem).OpenMotorDatasheetCommand.Execute(null);
                },
                (obj) =>
                {
                    return (SelectedElement as IVisualDriveSystem)?.OpenMotorDatasheetCommand?.CanExecute(null) ?? false;
                }));
            }
        }

        private ICommand _OpenDriveSystemDatasheetCommand;
        public ICommand OpenDriveSystemDatasheetCommand
        {
            get
            {
                // Forwards to the drive system passed as the command parameter, which must
                // therefore be an IVisualDriveSystem. No can-execute predicate is given here.
                return _OpenDriveSystemDatasheetCommand ?? (_OpenDriveSystemDatasheetCommand = new RelayCommand((obj) =>
                {
                    (obj as IVisualDriveSystem).OpenDriveSystemDatasheetCommand.Execute(null);
                }));
            }
        }

        private ICommand _OpenKmHpDownloadsLinkCommand;
        public ICommand OpenKmHpDownloadsLinkCommand
        {
            get
            {
                return _OpenKmHpDownloadsLinkCommand ?? (_OpenKmHpDownloadsLinkCommand = new RelayCommand((obj) =>
                {
                    GenerateDatasheet();
                }));
            }
        }

        private ICommand _OpenControllerDatasheetCommand;
        public ICommand OpenControllerDatasheetCommand
        {
            get
            {
                // Delegates to the selected element's own datasheet command, so a device must be
                // selected when this runs.
                return _OpenControllerDatasheetCommand ?? (_OpenControllerDatasheetCommand = new RelayCommand((obj) =>
                {
                    SelectedElement.OpenControllerDatasheetCommand.Execute(null);
                }));
            }
        }

        private ICommand _OpenComProtocolCommand;
        public ICommand OpenComProtocolCommand
        {
            get
            {
                // Delegates to the selected element's own protocol command, so a device must be
                // selected when this runs.
                return _OpenComProtocolCommand ?? (_OpenComProtocolCommand = new RelayCommand((obj) =>
                {
                    SelectedElement.OpenComProtocolCommand.Execute(null);
                }));
            }
        }

        private ICommand _UpdateFirmwareCommand;
        public ICommand UpdateFirmwareCommand
        {
            get
            {
                // UpdateFirmware shows the version dialog and performs the flashing.
                return _UpdateFirmwareCommand ?? (_UpdateFirmwareCommand = new RelayCommand((obj) =>
                {
                    UpdateFirmware();
                },
                 (obj) =>
                 {
                     // Requires a selection with a bootloader and firmware data.
                     // GetAllPossibleFwVersions lists every available version, compatible or not,
                     // so a count above zero means at least one version exists, not necessarily a
                     // compatible one. UpdatePage's InvalidateRequerySuggested makes WPF
                     // re-evaluate this check.
                     return ControllerBoardSelected && SelectedElement.HasBootloader && SelectedElement.Firmware != null && GetAllPossibleFwVersions().Count > 0;
                 }));         
            }
        }

        private ICommand _ExportDataCommand;
        public ICommand ExportDataCommand
        {
            get
            {
                // ExportData decides by device type whether export is possible.
                return _ExportDataCommand ?? (_ExportDataCommand = new RelayCommand((obj) =>
                {
                    ExportData();
                }));
            }
        }
        #endregion



        #region Methods


        /// <summary>
        /// Flashes a serial device by running the bootloader executable and blocking the calling
        /// thread until it exits. Failures are reported to the user through message boxes rather
        /// than thrown.
        /// </summary>
        private static void LoadFirmwareSerial(ISerialDriver cBoard, string bootloaderPath, string firmwarePath)
        {
            Process process;
            // The port name is "COM" plus the driver's identifier; for example, identifier 3 gives
            // "COM3".
            var portName = $"COM{cBoard.Identifier}";
            // Closing the connection first frees the serial port, which Windows opens exclusively,
            // so the bootloader process can use it.
            cBoard.CloseConnection();

            try
            {
                // Arguments are the port, the quoted firmware path (so spaces survive) and
                // "--hide".
                process = Process.Start(bootloaderPath, $"{portName} \"{firmwarePath}\" --hide");
                process.WaitForExit();
            }
            catch(Exception e)
            {
                // A start failure, such as a missing bootloader file, leaves process null, so the
                // exit-code check below is skipped.
                Logger.Error("Error in LoadFirmwareSerial() from InformationViewModel", e);
                MyMessageBox.Show($"No bootloader available for this controller board." , "Programming failed", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                process = null;
            }
            
            // Any non-zero exit code counts as failure. KMCompiler translates the code into a
            // message using the bootloader path.
            if (process != null && process.ExitCode != 0)
            {
                Logger.Warning($"Programming failed! Bootloader returned error code {process.ExitCode}.");
                MyMessageBox.Show($"Programming failed! Bootloader returned error code [{process.ExitCode}]: \"{KMCompiler.GetBootloaderErrorMessage(bootloaderPath, process.ExitCode)}\".", "Programming failed", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }


        // argOIG = 1 --> -igVfy included
        private static void LoadFirmwareCANopen(ExtendedCANOpenControllerBoard cBoard, string bootloaderPath, string firmwarePath, CanBitrates bitrate)
        {
            // Because argOIG is fixed at 1, the branch below always runs.
            int argOIG = 1;
            Process process;
            // The port comes from the board's converter, while the node number comes from the
            // board itself. For example, converter 4, board 5 and CAN_500_KBIT give "COM4" and
            // "-Node=5-igVfy-CAN_500_KBIT".
            var portName = $"COM{cBoard.Converter.Identifier}";

            var nodeId = $"-Node={cBoard.Identifier}";
            if (argOIG != 0)
                nodeId += "-igVfy";

            // Each branch appends the name of the same enum member it tested. The chain matters
            // only for values not listed, which fall back to the CAN_250_KBIT name.
            if(bitrate == CanBitrates.PeakCANorEmbeddedPC)
                nodeId += "-" + CanBitrates.PeakCANorEmbeddedPC.ToString();

            else if (bitrate == CanBitrates.CAN_10_KBIT)
                nodeId += "-" + CanBitrates.CAN_10_KBIT.ToString();

            else if (bitrate == CanBitrates.CAN_20_KBIT)
                nodeId += "-" + CanBitrates.CAN_20_KBIT.ToString();

            else if (bitrate == CanBitrates.CAN_50_KBIT)
                nodeId += "-" + CanBitrates.CAN_50_KBIT.ToString();

            else if (bitrate == CanBitrates.CAN_125_KBIT)
                nodeId += "-" + CanBitrates.CAN_125_KBIT.ToString();

            else if (bitrate == CanBitrates.CAN_250_KBIT)
                nodeId += "-" + CanBitrates.CAN_250_KBIT.ToString();

            else if (bitrate == CanBitrates.CAN_500_KBIT)
                nodeId += "-" + CanBitrates.CAN_500_KBIT.ToString();

            else if (bitrate == CanBitrates.CAN_800_KBIT)
                nodeId += "-" + CanBitrates.CAN_800_KBIT.ToString();

            else if (bitrate == CanBitrates.CAN_1_MBIT)
                nodeId += "-" + CanBitrates.CAN_1_MBIT.ToString();

            else
                nodeId += "-" + CanBitrates.CAN_250_KBIT.ToString();

            // The converter's port is the one the bootloader opens, so its connection must be
            // closed before the process starts.
            cBoard.Converter.CloseConnection();

            try
            {
                // Unlike the serial variants, no "--hide" is passed; the node, verify and bitrate
                // token follows the firmware path.
                process = Process.Start(bootloaderPath, $"{portName} \"{firmwarePath}\" {nodeId}");
                process.WaitForExit();
            }
            catch (Exception e)
            {
                Logger.Error("Error in LoadFirmwareCANopen() in InformationViewModel", e);
                MyMessageBox.Show("No bootloader available for this controller board.", "Programming failed", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                process = null;
            }
            
            if (process != null && process.ExitCode != 0)
            {
                Logger.Warning($"Programming failed! Bootloader returned error code {process.ExitCode}.");
                MyMessageBox.Show($"Programming failed! Bootloader returned error code [{process.ExitCode}]: \"{KMCompiler.GetBootloaderErrorMessage(bootloaderPath, process.ExitCode)}\".", "Programming failed", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }


        /// <summary>
        /// Same flow as LoadFirmwareSerial, but the port and connection belong to a converter
        /// rather than a serial driver.
        /// </summary>
        private static void LoadFirmwareSerialConverter(IConverter converter, string bootloaderPath, string firmwarePath)
        {
            Process process;
            var portName = $"COM{converter.Identifier}";
            converter.CloseConnection();

            try
            {
                process = Process.Start(bootloaderPath, $"{portName} \"{firmwarePath}\" --hide");
                process.WaitForExit();
            }
            catch (Exception e)
            {
                Logger.Error("Error in LoadFirmwareSerial() from InformationViewModel", e);
                MyMessageBox.Show("No bootloader available for this controller board.", "Programming failed", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                process = null;
            }

            if (process != null && process.ExitCode != 0)
            {
                Logger.Warning($"Programming failed! Bootloader returned error code {process.ExitCode}.");
                MyMessageBox.Show($"Programming failed! Bootloader returned error code [{process.ExitCode}]: \"{KMCompiler.GetBootloaderErrorMessage(bootloaderPath, process.ExitCode)}\".", "Programming failed", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }



        /// <summary>
        /// Property names are string literals, so a renamed or added property needs a matching
        /// entry here. IsDeviceSelected and ConverterTotalRuntime are not in this list.
        /// </summary>
        private void UpdatePage()
        {
            OnPropertyChanged("ControllerBoardSelected");
            OnPropertyChanged("ControllerBoardReleased");
            OnPropertyChanged("ControllerBoardArtNrAndIndex");
            OnPropertyChanged("ControllerBoardProductName");
            OnPropertyChanged("SerialNumber");
            OnPropertyChanged("ControllerBoardRatedVoltageMinMax");
            OnPropertyChanged("ControllerBoardRatedCurrent");
            OnPropertyChanged("IOs");
            OnPropertyChanged("RoutedIOs");
            OnPropertyChanged("RoutedInputs");
            OnPropertyChanged("RoutedOutputs");
            OnPropertyChanged("ControllerBoardErrorCountersCollection");
            OnPropertyChanged("ControllerBoardAnalogInputCollection");
            OnPropertyChanged("IsConverter");
            OnPropertyChanged("ConverterSelected");
            OnPropertyChanged("ConverterArticleDesignation");
            OnPropertyChanged("ConverterNumber");
            OnPropertyChanged("ConverterReleased");
            OnPropertyChanged("ConverterErrorCountersCollection");
            OnPropertyChanged("NumOfSubdevices");
            OnPropertyChanged("FirmwareNumber");
            OnPropertyChanged("FirmwareVersion");
            OnPropertyChanged("DriveSystemSelected");
            OnPropertyChanged("MotorReleased");
            OnPropertyChanged("MotorNumber");
            OnPropertyChanged("MotorProductName");
            OnPropertyChanged("MotorRatedCurrent");
            OnPropertyChanged("DriveSystemReleased");
            OnPropertyChanged("DriveSystemNumber");
            OnPropertyChanged("DriveSystemProductName");
            OnPropertyChanged("DriveSystemTotalRuntime");
            OnPropertyChanged("DriveSystemArticleDesignation");
            OnPropertyChanged("DriveSystemComInterface");
            OnPropertyChanged("ProtocolDeposited");
            OnPropertyChanged("ControllerDatasheetDeposited");
            OnPropertyChanged("DriveSystemDatasheetDeposited");
            // Makes WPF re-run every command's can-execute check, because none of those checks are
            // tied to property notifications.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Raises only the time-varying values. Command states are not re-queried here, because the
        /// selection itself has not changed.
        /// </summary>
        private void UpdatePageOnUpdate()
        {
            OnPropertyChanged("DriveSystemTotalRuntime");
            OnPropertyChanged("ControllerBoardAnalogInputCollection");
            OnPropertyChanged("ControllerBoardErrorCountersCollection");
            OnPropertyChanged("ConverterErrorCountersCollection");
        }

        /// <summary>
        /// Runs on the UI thread and blocks it while the bootloader waits and the synchronous
        /// device search run.
        /// </summary>
        private void UpdateFirmware()
        {

            // The dialog binds to the version-to-compatibility dictionary. Its SelectedVersion is
            // then used as a key into AvailableFWVersions, whose values are firmware file names.
            var dlg = new SelectFirmwareWindow();
            dlg.DataContext = GetAllPossibleFwVersions();
            var bootloaderPath = StorePath + SelectedElement.Bootloader.FileName;
            // The bootloader download starts before the dialog opens, so it overlaps with the
            // user's choice. If the dialog is cancelled, the task is neither awaited nor
            // inspected.
            Task<Status> taskBootloader = new Task<Status>(() =>
            {
                return FileLoader.LoadFile(bootloaderPath, Settings.Default.BootloaderDownloadDirectory + SelectedElement.Bootloader.FileName);
            });
            taskBootloader.Start();

            if (dlg.ShowDialog() == true)
            {
                taskBootloader.Wait();
                // A failed bootloader download aborts before the timers stop or the device is
                // touched.
                if (taskBootloader.Result == Status.FAILED)
                {
                    Logger.Warning($"Unable to load Bootloader with filename {SelectedElement.Bootloader.FileName}.");
                    MyMessageBox.Show("Bootloader not available!", "Bootloader exception", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }


                Directory.CreateDirectory(FirmwareDirectory);
                // The firmware file name is appended both to the download URL setting and to
                // FirmwareDirectory.
                var loadFailed = FileLoader.LoadFile(FirmwareDirectory, Settings.Default.FirmwareDownloadUrl + SelectedElement.Firmware.AvailableFWVersions[dlg.SelectedVersion]) == Status.FAILED;
                var fwPath = FirmwareDirectory + SelectedElement.Firmware.AvailableFWVersions[dlg.SelectedVersion];


                // A failed download is fatal only when no copy of the same firmware file already
                // exists locally. An earlier download is reused otherwise.
                if (loadFailed && !File.Exists(fwPath))
                {
                    Logger.Warning($"Unable to load firmware {SelectedElement.Firmware.AvailableFWVersions[dlg.SelectedVersion]}");
                    MyMessageBox.Show("Firmware not available!", "Firmware exception", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Stopped only after both files are available, since the early returns above leave
                // the timers running. They restart after the search notification at the end.
                StopUpdateTimers();

                // CANopen boards are flashed through their converter. The cast below requires the
                // converter to be a VCANOpenConverter, whose bitrate is read before the selection
                // is cleared.
                if (SelectedElement as ExtendedCANOpenControllerBoard != null)
                {
                    var CANController = (ExtendedCANOpenControllerBoard)SelectedElement;
                    var Bitrate = ((VCANOpenConverter)CANController.Converter).Bitrate;
                    // The local variable keeps the board reference, so clearing the selection here
                    // does not affect the flashing call.
                    SelectedElement = null;
                    Mediator.Notify(MediatorToken.DisconnectDevice, CANController.Converter);
                    LoadFirmwareCANopen(CANController, bootloaderPath, fwPath, Bitrate);
                    // After flashing, devices are searched synchronously, then after a one-second
                    // wait the converter reset is requested.
                    Core.SearchDevicesSync();
                    Task.Delay(1000).Wait();
                    Mediator.Notify(MediatorToken.ResetConverter, null);
                }
                else
                {
                    // Serial drivers are disconnected and flashed directly over their own port.
                    if (SelectedElement is ISerialDriver sdriveSystem)
                    {
                        SelectedElement = null;
                        Mediator.Notify(MediatorToken.DisconnectDevice, sdriveSystem);
                        LoadFirmwareSerial(sdriveSystem, bootloaderPath, fwPath);
                    }    
                    else
                    {
                        // A CANopen converter is flashed over its serial port with the converter
                        // loader. A selection matching none of the branches flashes nothing, but
                        // the search and timer restart below still run.
                        if (SelectedElement is ICANOpenConverter canConv)
                        {
                            SelectedElement = null;
                            Mediator.Notify(MediatorToken.DisconnectDevice, canConv);
                            LoadFirmwareSerialConverter(canConv, bootloaderPath, fwPath);
                        }
                    }
                }

                // Runs for every confirmed dialog that gets past the file checks, whichever branch
                // ran above.
                Mediator.NotifyAsync(MediatorToken.SearchNewDevices, null);
                StartUpdateTimers();
            }
        }


        /// <summary>
        /// Returns every available firmware version, each flagged true when it lies within the
        /// selected device's min and max bounds. SelectedElement and its Firmware must be non-null.
        /// </summary>
        private VersionBoolDictionary GetAllPossibleFwVersions()
        {
            var AvailableFWVersions = SelectedElement.Firmware.AvailableFWVersions.Keys.ToList();

            //Possible Versions
            List<Version> possibleVersions = new List<Version>();
            List<Version> maxVersions = new List<Version>();
            List<Version> posibleFwVersions = new List<Version>();
            VersionBoolDictionary posibleVersionsDict = new VersionBoolDictionary();

            // The three type branches apply identical rules. Both bounds must be non-null to
            // filter at all. A bound equal to a three-part 0.0.0 means unbounded; a two-part 0.0
            // compares unequal to it under Version equality and is used as a real bound.
            if (SelectedElement is ExtendedSerialControllerBoard serialController)
            {
                if ((serialController.FwVersionMin != null) && (serialController.FwVersionMax != null))
                {
                    if (serialController.FwVersionMin != new Version(0, 0, 0))
                    {
                        foreach (var item in AvailableFWVersions)
                        {
                            if (item >= serialController.FwVersionMin)
                            {
                                possibleVersions.Add(item);
                            }
                        }
                    }
                    else
                        possibleVersions = AvailableFWVersions;

                    if (serialController.FwVersionMax != new Version(0, 0, 0))
                    {
                        foreach (var item in AvailableFWVersions)
                        {
                            if (item <= serialController.FwVersionMax)
                            {
                                maxVersions.Add(item);
                            }
                        }
                    }
                    else
                        maxVersions = AvailableFWVersions;


                    // Intersection of the two filtered lists. For example, available 1.0.0, 1.2.0
                    // and 2.0.0 with min 1.1.0 and max 0.0.0 leave 1.2.0 and 2.0.0.
                    posibleFwVersions = possibleVersions.FindAll(v => maxVersions.Contains(v));
                }
                else
                {
                    // If either bound is null, every available version is allowed.
                    posibleFwVersions = AvailableFWVersions;
                }
            }

            else if (SelectedElement is ExtendedCANOpenControllerBoard canController)
            {
                if ((canController.FwVersionMin != null) && (canController.FwVersionMax != null))
                {
                    if (canController.FwVersionMin != new Version(0, 0, 0))
                    {
                        foreach (var item in AvailableFWVersions)
                        {
                            if (item >= canController.FwVersionMin)
                            {
                                possibleVersions.Add(item);
                            }
                        }
                    }
                    else
                        possibleVersions = AvailableFWVersions;

                    if (canController.FwVersionMax != new Version(0, 0, 0))
                    {
                        foreach (var item in AvailableFWVersions)
                        {
                            if (item <= canController.FwVersionMax)
                            {
                                maxVersions.Add(item);
                            }
                        }
                    }
                    else
                        maxVersions = AvailableFWVersions;

                    posibleFwVersions = possibleVersions.FindAll(v => maxVersions.Contains(v));
                }
                else
                {
                    posibleFwVersions = AvailableFWVersions;
                }
            }

            else if (SelectedElement is ExtendedCANOpenConverter canConverter)
            {
                if ((canConverter.FwVersionMin != null) && (canConverter.FwVersionMax != null))
                {
                    if (canConverter.FwVersionMin != new Version(0, 0, 0))
                    {
                        foreach (var item in AvailableFWVersions)
                        {
                            if (item >= canConverter.FwVersionMin)
                            {
                                possibleVersions.Add(item);
                            }
                        }
                    }
                    else
                        possibleVersions = AvailableFWVersions;

                    if (canConverter.FwVersionMax != new Version(0, 0, 0))
                    {
                        foreach (var item in AvailableFWVersions)
                        {
                            if (item <= canConverter.FwVersionMax)
                            {
                                maxVersions.Add(item);
                            }
                        }
                    }
                    else
                        maxVersions = AvailableFWVersions;

                    posibleFwVersions = possibleVersions.FindAll(v => maxVersions.Contains(v));
                }
                else
                {
                    posibleFwVersions = AvailableFWVersions;
                }
            }
            else
                posibleFwVersions = AvailableFWVersions;



            // Every available version is added, in key order, including incompatible ones flagged
            // false, so the dialog can list them. The keys come from a dictionary, so Add never
            // sees a duplicate.
            foreach (var item in AvailableFWVersions)
            {
                if (posibleFwVersions.Contains(item))
                    posibleVersionsDict.Add(item, true);
                else
                    posibleVersionsDict.Add(item, false);
            }



            return posibleVersionsDict;
        }

        /// <summary>
        /// Only the two visual drive-system types can export. Any other selection, including null,
        /// gets an information message.
        /// </summary>
        private void ExportData()
        {
            if(SelectedElement is VSerialDriveSystem vSerial)
            {
                vSerial.ExportDeviceInformation();
                return;
            }
            else if(SelectedElement is VCANOpenDriveSystem vCanOpen)
            {
                vCanOpen.ExportDeviceInformation();
                return;
            }

            MyMessageBox.Show("Export Data not available.", "Export Data", MessageBoxButton.OK, MessageBoxImage.Information);
        }


        /// <summary>
        /// Starts a process whose file name is the datasheets website URL setting.
        /// </summary>
        public void OpenKmHpDownloadsLink()
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(Settings.Default.DatasheetsWebsiteURL));
        }

        public void GenerateDatasheet()
        {
            // Passes the current selection as is, which may be null.
            AutogeneratedDatasheet.AutogenerateDatasheet(SelectedElement);
        }
        #endregion

        #region IPageViewModel Members

        /// <summary>
        /// Nothing needs initializing; state is derived from SelectedElement on each read.
        /// </summary>
        public void Initialize()
        {
        }

        public void Activated()
        {
            // On activation, re-raises the same live values as UpdatePageOnUpdate plus the three
            // link flags. Other properties and command states are left as they were.
            OnPropertyChanged("DriveSystemTotalRuntime");
            OnPropertyChanged("ControllerBoardAnalogInputCollection");
            OnPropertyChanged("ControllerBoardErrorCountersCollection");
            OnPropertyChanged("ConverterErrorCountersCollection");

            OnPropertyChanged("ProtocolDeposited");
            OnPropertyChanged("ControllerDatasheetDeposited");
            OnPropertyChanged("DriveSystemDatasheetDeposited");
        }

        /// <summary>
        /// No work is needed when the page is hidden.
        /// </summary>
        public void Deactivated()
        {
        }

        /// <summary>
        /// Nothing is released on closing.
        /// </summary>
        public void Closing()
        {
        }

        #endregion

    }
}
