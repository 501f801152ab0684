/*
 * Static facade that the UI layer calls to reach connected motor drivers. Most methods forward to
 * MotorControl and pick the overload by system type (SerialSystem, ConverterSystem or
 * CANOpenSystem), and CANOpen systems are addressed through their Converter and Node. A static
 * constructor builds one SystemsConsolider and one Compiler that every call shares, and it
 * re-raises the consolider's unrecognized-systems event as Core's own event. ProgramSequence runs
 * the programming pipeline: feature checks, interpretation of the sequence into C, filtering to
 * the features the driver lacks, then sending through the compiler with progress reports. The
 * command-sending methods catch communication errors, log them and show a message box instead of
 * throwing.
 */
using Zalretec.KMManager.Data;
using Zalretec.KMManager.HW.API;
using Zalretec.KMManager.Logging;
using Zalretec.KMManager.Logic.Instructions;
using Zalretec.KMManager.Logic.Interpreter;
using Zalretec.KMManager.Logic.Properties;
using Zalretec.KMManager.Model;
using Zalretec.Loader;
using InHexInt = IntelHexInterpreter.IntelHexInterpreter;
using ProgressWindowProject;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace Zalretec.KMManager.Logic
{
    public static class Core
    {
        // Events
        public static event EventHandler<List<double>> UnrecognizedSystemsEvent;
        /// <summary>
        /// Raised by ProgramSequence with the interpreter as sender and the set of features the
        /// sequence needs that the driver does not list as supported.
        /// </summary>
        public static event EventHandler<HashSet<UserFeature>> ReportUnsupportedFeaturesEvent;

        /// <summary>
        /// Single consolider created in the static constructor and used for connection updates and
        /// for deleting the local database.
        /// </summary>
        private static readonly SystemsConsolider _Consolider;
        /// <summary>
        /// Single compiler shared by ProgramSequence and DeleteSequence.
        /// </summary>
        private static readonly Compiler _Compiler;

        #region Interface methods

        /// <summary>
        /// The three version properties read MotorControl on every access; Core keeps no copy.
        /// </summary>
        public static Version LllVersion => MotorControl.LllVersion;

        public static Version HalVersion => MotorControl.HalVersion;

        public static Version BalVersion => MotorControl.BalVersion;

        #endregion Interface methods
        #region Constructors
        /// <summary>
        /// Runs once before Core is first used, so the consolider's event is forwarded before any
        /// UpdateHardware call can raise it.
        /// </summary>
        static Core()
        {
            _Consolider = new SystemsConsolider();
            _Consolider.UnrecognizedSystemsEvent += Consolider_UnrecognizedSystemsEvent;
            _Compiler = new Compiler();
        }

        #endregion Constructors

        #region Interface methods

        /// <summary>
        /// Disposes MotorControl only; the consolider and compiler held by Core are left as they
        /// are.
        /// </summary>
        public static void Dispose()
        {
            MotorControl.Dispose();
        }

        /// <summary>
        /// Creates a fresh interpreter per call. Any other Interpretation value throws a bare
        /// Exception, which ends ProgramSequence before any progress is reported.
        /// </summary>
        private static SequenceInterpreter CreateInterpreter(Interpretation interpretation)
        {
            switch (interpretation)
            {
                case Interpretation.CFile:
                    return new CFileInterpreter();
                case Interpretation.FlowChart:
                    return new FlowChartInterpreter();
                default:
                    throw new Exception();
            }
        }

        public static void DeleteLocalDB() 
        {
            _Consolider.DeleteLocalDB();
        }

        /// <summary>
        /// Make new connections and return them as KMSystems.
        /// </summary>
        public static List<KMSystem> UpdateHardware()
        {
            return _Consolider.UpdateConnections(false);
        }


        // Live data

        public static List<DriverData> GetTrackingAndOnlineData(KMSystem currentSystem)
        {
            return MotorControl.GetTrackingAndOnlineData(currentSystem);
        }

        public static bool PingDevice(KMSystem device)
        {
            return MotorControl.PingDevice(device);
        }

        public static void DisconnectDevice(SerialSystem system)
        {
            MotorControl.DisposeSystem(system);
        }

        public static void DisconnectDevice(ConverterSystem system)
        {
            MotorControl.DisposeSystem(system);
        }

        public static DeviceLiveData GetDeviceLiveData(SerialSystem system)
        {
            return MotorControl.GetDeviceLiveData(system);
        }

        public static DeviceLiveData GetDeviceLiveData(CANOpenSystem system)
        {
            return MotorControl.GetDeviceLiveData(system);
        }

        public static string GetSequenceVersion(SerialSystem system)
        {
            return MotorControl.GetSequenceVersion(system);
        }

        public static string GetSequenceVersion(CANOpenSystem system)
        {
            return MotorControl.GetSequenceVersion(system);
        }

        public static string GetSequenceDescription(SerialSystem system)
        {
            return MotorControl.GetSequenceDescription(system);
        }

        public static string GetSequenceDescription(CANOpenSystem system)
        {
            return MotorControl.GetSequenceDescription(system);
        }


        #region Firmware Update
        /// <summary>
        /// Updates the Firmware method of the given system
        /// </summary>
        /// <param name="system">The system to update</param>
        /// <param name="version">The version to update to</param>
        public static void UpdateFirmware(KMSystem system, Version version)
        {
            #region Download firmware
            string fwFile;
            // Firmware files are cached in a fixed folder under the user's local application data;
            // CreateDirectory leaves an existing folder as it is.
            var devicePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Adlos\KannMOTION\Firmware\";
            Directory.CreateDirectory(devicePath);
            // Serial and converter systems follow the same steps. Each looks up the file name for
            // the requested version, fetches it from the configured download URL into the cache
            // folder, then flashes the local copy, whose path is the folder plus that same file
            // name. Any other KMSystem type throws a bare Exception.
            if (system is SerialSystem device)
            {
                fwFile = device.Driver.Firmware.AvailableFWVersions[version];
                FileLoader.LoadFile(devicePath, Settings.Default.FirmwareDownloadUrl + fwFile, false);

                devicePath += fwFile;
                MotorControl.UpdateDeviceFirmware((system as SerialSystem), devicePath);
            }
            else if (system is ConverterSystem devices)
            {
                fwFile = devices.Driver.Firmware.AvailableFWVersions[version];
                FileLoader.LoadFile(devicePath, Settings.Default.FirmwareDownloadUrl + fwFile, false);

                devicePath += fwFile;
                MotorControl.UpdateDeviceFirmware((system as ConverterSystem), devicePath);
            }
            else
                throw new Exception();
            #endregion Downbload firmware
        }

        /// <summary>
        /// Same download-and-flash steps as the KMSystem overload; C# picks this overload only when
        /// the argument's static type is CANOpenSystem.
        /// </summary>
        public static void UpdateFirmware(CANOpenSystem system, Version version)
        {
            #region Download firmware
            string fwFile = system.Driver.Firmware.AvailableFWVersions[version];
            var devicePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Adlos\KannMOTION\Firmware\";
            Directory.CreateDirectory(devicePath);
            FileLoader.LoadFile(devicePath, Settings.Default.FirmwareDownloadUrl + fwFile, false);

            devicePath += fwFile;
            MotorControl.UpdateDeviceFirmware(system, devicePath);
            #endregion Downbload firmware
        }

        #endregion Firmware Update

        // Basic I/O
        /// <summary>
        /// Sends a string message to the driver
        /// </summary>
        /// <param name="system">The system to send to</param>
        /// <param name="cmd">The given command</param>
        public static void SendCommand(SerialSystem system, string cmd)
        {
            // Failures are logged, shown in a message box on the default desktop and then
            // swallowed, so callers get no sign that the command failed.
            try
            {
                MotorControl.SendCommand(system, cmd);
            }
            catch (Exception ex)
            {
                Logger.Error("Communication Error: " + ex.Message, ex);
                MessageBox.Show("Communication error",
                    "Communication error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK,
                    MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// Returns the response bytes as hex pairs joined by '#'; for example, bytes 0x0A and 0xFF
        /// give "0A#FF". On any failure the error is logged and shown, and the empty string is
        /// returned.
        /// </summary>
        public static string SendRawCommand(SerialSystem system, string cmd, int responseLength)
        {
            string cmdString = "";
            try
            {
                List<byte> response;
                response = MotorControl.SendRawCommand(system, cmd, responseLength);
                cmdString += BitConverter.ToString(response.ToArray()).Replace("-", "#");

            }
            catch (Exception ex)
            {
                Logger.Error("Communication Error: " + ex.Message, ex);
                MessageBox.Show("Communication error in SendRawCommand()",
                    "Communication error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK,
                    MessageBoxOptions.DefaultDesktopOnly);
            }
            return cmdString;
        }

        /// <summary>
        /// Sends a string message to the converter
        /// </summary>
        /// <param name="system">The converter</param>
        /// <param name="cmd">The given command</param>
        public static void SendCommand(ConverterSystem system, string cmd)
        {
            try
            {
                MotorControl.SendCommand(system, cmd);
            }
            catch (Exception ex)
            {
                Logger.Error("Communication Error: " + ex.Message, ex);
                MessageBox.Show("Communication error",
                    "Communication error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK,
                    MessageBoxOptions.DefaultDesktopOnly);
            }
        }
        /// <summary>
        /// Sends only the Command text of the DriverCommand; failures are handled as in the string
        /// overload.
        /// </summary>
        public static void SendCommand(ConverterSystem system, DriverCommand cmd)
        {
            try
            {
                MotorControl.SendCommand(system, cmd.Command);
            }
            catch (Exception ex)
            {
                Logger.Error("Communication Error: " + ex.Message, ex);
                MessageBox.Show("Communication error",
                    "Communication error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK,
                    MessageBoxOptions.DefaultDesktopOnly);
            }
        }
        /// <summary>
        /// CANOpen commands go through the system's converter, addressed by the node number cast to
        /// int.
        /// </summary>
        public static void SendCommand(CANOpenSystem system, string cmd)
        {
            try
            {
                MotorControl.SendCommand(system.Converter, (int)system.Node, cmd);
            }
            catch (Exception ex)
            {
                Logger.Error("Communication Error: " + ex.Message, ex);
                MessageBox.Show("Communication error",
                    "Communication error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK,
                    MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        #region Device I/O

        /// <summary>
        /// The checks run in order (null system, missing feature list, missing SPS feature), and
        /// each throws its own exception before any progress is reported.
        /// </summary>
        public static void ProgramSequence(KMSystem system, Interpretation interpretation, Version sequenceVersion, string sequenceDescription, Object sequence, IProgress<ProgressReport> progress = null)
        {
            if (system == null)
            {
                throw new SystemNullException("Please select a valid system.", "Invalid system");
            }

            if (system.Driver.SupportedFeatures == null)
            {
                throw new FeatureNotSupportedException();
            }

            if (!system.Driver.SupportedFeatures.Contains(UserFeature.SPS))
            {
                throw new SPSNotSupportedException();
            }

            // The first IO flagged Analog with a non-zero factor sets the static
            // Instruction.AnalogInputConversionFactor before interpretation. If no IO qualifies,
            // the static keeps whatever value an earlier call left in it.
            foreach (IO io in system.Driver.IOs)
            {
                // Type may combine several IOType bits, so the Analog bit is masked out rather
                // than compared for equality.
                if ((io.Type & IOType.Analog) == IOType.Analog && io.ConversionFactor != 0)
                {
                    Instruction.AnalogInputConversionFactor = io.ConversionFactor;
                    break;
                }
            }


            // Collects the features the interpreter reports through ref; it is narrowed below to
            // those the driver lacks.
            var unsupportedFeatues = new HashSet<UserFeature>();

            // Interpret
            SequenceInterpreter interpreter = CreateInterpreter(interpretation);

            // Feedback
            if (progress != null)
            {
                progress.Report(new ProgressReport
                {
                    CurrentProgress = 0,
                    TotalProgress = 100,
                    ProgressMessage = "Compile sequence to C..."
                });
            }

            // Interpret
            SequenceInC sequenceInC = interpreter.Interpret(sequenceVersion, sequenceDescription, sequence, system, ref unsupportedFeatues);

            // Environment Check
            unsupportedFeatues = unsupportedFeatues.Where(feat => !system.Driver.SupportedFeatures.Contains(feat)).ToHashSet();
            // Only a non-empty set raises the event, and programming continues afterwards, so
            // reporting does not stop the send.
            if (unsupportedFeatues.Count > 0)
            {
                ReportUnsupportedFeaturesEvent.Invoke(interpreter, unsupportedFeatues);
            }

            // Compile
            _Compiler.SendSequence(system, sequenceInC, progress);

            // Feedback
            if (progress != null)
            {
                // The final 100% report comes only after SendSequence has returned.
                progress.Report(new ProgressWindowProject.ProgressReport
                {
                    CurrentProgress = 100,
                    TotalProgress = 100,
                    ProgressMessage = "Done"
                });
            }
        }

        public static void DeleteSequence(KMSystem system)
        {
            _Compiler.DeleteSequence(system);
        }

        public static void WriteMotorConfig(SerialSystem system, ConfigParameters userConfig)
        {
            MotorControl.WriteStandardConfigurationParameters(system, userConfig);
        }

        public static void WriteMotorConfig(CANOpenSystem system, ConfigParameters userConfig)
        {
            MotorControl.WriteStandardConfigurationParameters(system, userConfig);
        }

        public static bool StoreDriveParameters(SerialSystem system)
        {
            return MotorControl.StoreDriveParameters(system);
        }

        public static bool StoreDriveParameters(CANOpenSystem system)
        {
            return MotorControl.StoreDriveParameters(system);
        }

        public static ConfigParameters ReadMotorConfig(SerialSystem system)
        {
            return MotorControl.ReadStandardConfigurationParameters(system);
        }

        public static ConfigParameters ReadMotorConfig(CANOpenSystem system)
        {
            return MotorControl.ReadStandardConfigurationParameters(system);
        }

        public static double GetActualPosition(SerialSystem system)
        {
            var result = MotorControl.GetActualPosition(system);

            // A null result becomes NaN. NaN compares unequal to everything, itself included, so
            // callers must test for it with double.IsNaN.
            return (result is not null) ? (double)result : double.NaN;
        }

        public static double GetActualPosition(CANOpenSystem system)
        {
            var result = MotorControl.GetActualPosition(system.Converter, (int)system.Node);

            return (result is not null) ? (double)result : double.NaN;
        }

        public static void GoToPosition(SerialSystem system, double position)
        {
            // Position is rounded to a whole number and sent as text; Math.Round rounds halves to
            // even, so 10.5 gives "10" and 11.5 gives "12".
            MotorControl.GoToPosition(system, Math.Round(position).ToString());
        }

        public static void GoToPosition(CANOpenSystem system, double positionGrade)
        {

            // Rounded the same way, but passed as an int together with the converter and node.
            MotorControl.GoToPosition(system.Converter, (int)system.Node, (int)Math.Round(positionGrade));
        }

        public static void Rotate(SerialSystem system, double speedPlaceholder)
        {
            // Speed is multiplied by ten before rounding, which keeps one decimal place in an
            // integer; for example, 12.34 becomes 123.4 and is sent as "123".
            MotorControl.Rotate(system, Math.Round(speedPlaceholder * 10).ToString());
        }

        public static void Rotate(CANOpenSystem system, double speedRpm)
        {
            // Uses the same tenfold scaling as the serial overload but passes an int; for example,
            // -3.25 becomes -32.5, which rounds to even as -32.
            MotorControl.Rotate(system.Converter, (int)system.Node, (int) Math.Round(speedRpm * 10));
        }

        public static void DoHoming(SerialSystem system, HomingMode mode, byte modeValue, uint timeoutMs, sbyte dirSpeed)
        {
            // Code convention: first nibble on low side!
            byte driverMode = 0;
            // Each mode adds modeValue to its own base value, except CurrentLimit, which first
            // scales modeValue by 15/100 with integer division; for example, 50 gives 750/100 = 7
            // and a driverMode of 16 + 7 = 23. A mode not listed leaves driverMode at 0, the same
            // as SetCurrentPositionAsHomePosition.
            switch (mode)
            {
                case HomingMode.CurrentLimit:
                    driverMode = (byte)(16 + (((modeValue * 15) / 100)));  // position mode, scaled by 15/100 due to driver firmware
                    break;
                case HomingMode.NegativeEdgeStop:
                    // Edge modes add modeValue unscaled; for example, NegativeEdgeStop with 3
                    // gives 48 + 3 = 51.
                    driverMode = (byte)(48 + modeValue);
                    break;
                case HomingMode.PositiveEdgeStop:
                    driverMode = (byte)(32 + modeValue);
                    break;
                case HomingMode.NegativeEdgeSlide:
                    driverMode = (byte)(80 + modeValue);
                    break;
                case HomingMode.PositiveEdgeSlide:
                    driverMode = (byte)(64 + modeValue);
                    break;
                case HomingMode.SetCurrentPositionAsHomePosition:
                    driverMode = 0;
                    break;
            }

            // Serial drivers take all three homing values as decimal strings.
            MotorControl.DoHoming(system, driverMode.ToString(), timeoutMs.ToString(), dirSpeed.ToString());
        }

        public static void DoHoming(CANOpenSystem system, HomingMode mode, byte modeValue, uint timeoutMs, sbyte dirSpeed)
        {
            // Code convention: first nibble on low side!
            byte driverMode = 0;
            // Computes driverMode exactly as the serial overload does, so a change to either
            // switch must be mirrored in the other.
            switch (mode)
            {
                case HomingMode.CurrentLimit:
                    driverMode = (byte)(16 + (((modeValue * 15) / 100)));  // position mode, scaled by 15/100 due to driver firmware
                    break;
                case HomingMode.NegativeEdgeStop:
                    driverMode = (byte)(48 + modeValue);
                    break;
                case HomingMode.PositiveEdgeStop:
                    driverMode = (byte)(32 + modeValue);
                    break;
                case HomingMode.NegativeEdgeSlide:
                    driverMode = (byte)(80 + modeValue);
                    break;
                case HomingMode.PositiveEdgeSlide:
                    driverMode = (byte)(64 + modeValue);
                    break;
                case HomingMode.SetCurrentPositionAsHomePosition:
                    driverMode = 0;
                    break;
            }

            // CANOpen homing passes the numeric values unconverted, together with the converter
            // and node.
            MotorControl.DoHoming(system.Converter, (int)system.Node, driverMode, timeoutMs, dirSpeed);
        }

        public static void SetActualPosAsHome(CANOpenSystem cOpenSystem)
        {
            MotorControl.SetActualPosAsHome(cOpenSystem.Converter, (int)cOpenSystem.Node);
        }
        #endregion Device I/O

        #endregion Interface methods
        #region Consolider events

        /// <summary>
        /// Re-raises the consolider's event with the original sender; with no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        private static void Consolider_UnrecognizedSystemsEvent(object sender, List<double> args)
        {
            UnrecognizedSystemsEvent?.Invoke(sender, args);
        }

        #endregion Consolider events
    }
}
