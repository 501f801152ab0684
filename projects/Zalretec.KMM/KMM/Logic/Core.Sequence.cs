using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using ProgressWindowProject;
using Zalretec.IntelHexInterpreter;
using Zalretec.KM.Framework;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KM.Framework.Sequencer;
using Zalretec.KMAPI.BAL.CANOpen;
using Zalretec.KMAPI.HAL;
using Zalretec.KMManager.Logic;
using Zalretec.KMM.Model.Devices;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.Model.Exceptions;
using Zalretec.KMM.Model.Interfaces;
using InHexInt = Zalretec.IntelHexInterpreter.IntelHexInterpreter;

namespace Zalretec.KMM.Logic
{
    /// <summary>
    /// The sequence half of the core: compiles a C sequence with the <see cref="Compiler"/> over the GCC folder of the
    /// store path and writes it into the sequence flash of a drive through the drive's command tables.
    /// </summary>
    public partial class Core
    {
        #region Constant fields

        /// <summary>
        /// Folder of the compiler files, in the installation (beside the program) and in the store path.
        /// </summary>
        public const string GCC_FOLDER = "GCC";

        /// <summary>
        /// Address of the sequence write command that controls the flash (erase, finish programming).
        /// </summary>
        private const ushort SEQUENCE_FLASH_CONTROL_ADDRESS = 0xFFFF;

        /// <summary>
        /// First data byte of the flash control write that erases the sequence flash and opens it for programming.
        /// </summary>
        private const byte SEQUENCE_FLASH_START_ERASE = 0xA0;

        /// <summary>
        /// First data byte of the flash control write that finishes programming.
        /// </summary>
        private const byte SEQUENCE_FLASH_FINISH_PROGRAMMING = 0x11;

        #endregion

        #region Fields

        /// <summary>
        /// Created lazily by SequenceCompiler; null until the first compile or delete.
        /// </summary>
        private Compiler _Compiler;

        #endregion

        #region Properties

        /// <summary>
        /// The compiler over the GCC folder of the store path, laid there from the installation at first use.
        /// </summary>
        private Compiler SequenceCompiler
        {
            get
            {
                // Files are laid only once, on first access; later changes to the installation
                // reach the store path only through another LayCompilerFiles call.
                if (_Compiler == null)
                {
                    // Must run before the Compiler is built, because the Compiler works over the
                    // GCC folder of the store path.
                    LayCompilerFiles();
                    _Compiler = new Compiler(_StorePath);
                }
                return _Compiler;
            }
        }

        #endregion

        #region Sequence

        /// <summary>
        /// Compiles <paramref name="sequence"/> and programs it into the sequence flash of <paramref name="device"/>.
        /// </summary>
        /// <returns>The used sequence memory in percent.</returns>
        /// <exception cref="SystemNullException">No device given.</exception>
        /// <exception cref="SPSNotSupportedException">The device has no sequencer.</exception>
        /// <exception cref="CompilerErrorException">The sequence does not compile (message: the compiler's output).</exception>
        public byte ProgramSequence(IDevice device, SequenceInC sequence, IProgress<ProgressReport> progressIndicator)
        {
            // Runs before the Firmware cast below, so a null or non-sequencer device fails with a
            // KMM exception instead of a cast or null error.
            CheckSequencer(device);

            // Progress reporting is optional; a null indicator is skipped.
            progressIndicator?.Report(new ProgressReport { CurrentProgress = 0, TotalProgress = 100, ProgressMessage = "Compile sequence..." });

            ((Firmware)device.Firmware).UserDefines = GetUserDefines(device.SupportedFeatures);
            // UserDefines are set on the line above, before sending, so the compile sees the
            // device's features. That cast requires device.Firmware to be a Firmware instance.
            SequenceCompiler.SendSequence(device, sequence, progressIndicator);

            progressIndicator?.Report(new ProgressReport { CurrentProgress = 100, TotalProgress = 100, ProgressMessage = "Done" });

            // Math.Round rounds halves to even, so 12.5 % reports 12 and 13.5 % reports 14.
            return (byte)Math.Round(SequenceCompiler.UsedSpsMemory);
        }

        /// <summary>
        /// Erases the sequence of <paramref name="device"/>.
        /// </summary>
        /// <exception cref="SystemNullException">No device given.</exception>
        /// <exception cref="SPSNotSupportedException">The device has no sequencer.</exception>
        public void DeleteSequence(IDevice device)
        {
            // The check comes first, so the compiler files are not laid for a device that cannot
            // take a sequence.
            CheckSequencer(device);

            SequenceCompiler.DeleteSequence(device);
        }

        /// <summary>
        /// Lays the GCC folder of the installation into the store path, where the compiler and the Sequence page use it;
        /// files of the store path that are as new as the installation's stay.
        /// </summary>
        public void LayCompilerFiles()
        {
            LayInstalledFolder(GCC_FOLDER, Path.Combine(_StorePath, GCC_FOLDER));
        }

        /// <summary>
        /// Lays the folder <paramref name="folder"/> of the installation into <paramref name="target"/>; files there that
        /// are as new as the installation's stay.
        /// </summary>
        private static void LayInstalledFolder(string folder, string target)
        {
            string installedFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            // Without an installed GCC folder nothing is copied, and files already in the store
            // path stay as they are.
            if (!Directory.Exists(installedFolder))
            {
                return;
            }

            foreach (string installedFile in Directory.GetFiles(installedFolder, "*", SearchOption.AllDirectories))
            {
                // Strips the installed folder and its separator to get the relative path:
                // <base>\GCC\sub\a.h becomes <target>\sub\a.h.
                string storedFile = Path.Combine(target, installedFile.Substring(installedFolder.Length + 1));
                // Copies only missing or strictly older files, so a store file with an equal or
                // newer time is kept.
                if (!File.Exists(storedFile) || File.GetLastWriteTimeUtc(storedFile) < File.GetLastWriteTimeUtc(installedFile))
                {
                    // Subfolders of the installation may not exist in the target yet.
                    Directory.CreateDirectory(Path.GetDirectoryName(storedFile));
                    // Overwrite is needed here, because the stored file may exist and merely be
                    // older.
                    File.Copy(installedFile, storedFile, true);
                }
            }
        }

        /// <summary>
        /// The null test must come first, since the feature test dereferences the device.
        /// </summary>
        private static void CheckSequencer(IDevice device)
        {
            if (device == null)
            {
                throw new SystemNullException();
            }

            if (!device.SupportedFeatures.HasFlag(FeaturesEnum.Sequencer))
            {
                throw new SPSNotSupportedException();
            }
        }

        /// <summary>
        /// The compiler defines of the firmware features: "-D" + the description (e.g. fFeSPS) of each feature set.
        /// </summary>
        private static string GetUserDefines(FeaturesEnum features)
        {
            // Only enum fields with a Description are used. HasFlag is always true for a zero
            // value, so a described zero member is always emitted. Output looks like "-DfFeSPS "
            // with a trailing space, or an empty string when no flag matches.
            return string.Concat(typeof(FeaturesEnum).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => field.GetCustomAttribute<DescriptionAttribute>() != null && features.HasFlag((FeaturesEnum)field.GetValue(null)))
                .Select(field => "-D" + field.GetCustomAttribute<DescriptionAttribute>().Description + " "));
        }

        #endregion

        #region Sequence flash (from the older MotorControl)

        /// <summary>
        /// Reads an Intel-HEX file.
        /// </summary>
        internal static HexFile InterpretHexFile(Stream stream)
        {
            return InHexInt.Interpret(stream);
        }

        /// <summary>
        /// Writes 16 bytes into the sequence flash of the device (<see cref="KMMTag.SequenceWriteCommand"/>).
        /// </summary>
        /// <param name="system">A serial device.</param>
        /// <param name="address">Address in the sequence flash.</param>
        /// <param name="sequence">The 16 bytes.</param>
        /// <returns>Returns success or failure as a bool.</returns>
        internal static bool WriteSequence(ICommunicator system, ushort address, byte[] sequence)
        {
            // Locks on the communicator, so writes and reads on the same device from different
            // threads do not interleave.
            lock (system)
            {
                try
                {
                    // Any exception, including a non-serial communicator or a missing write
                    // command (Find returns null), ends as false.
                    ICommandTable writeSequenceCommand = ((ISerialCommunicator)system).CommandsList.Find(cmd => cmd.KMMTag == KMMTag.SequenceWriteCommand);
                    List<string> parameters = new List<string>();
                    // The parameters are the address followed by each byte as a decimal string,
                    // e.g. "16", "0", "255", ...
                    parameters.Add(address.ToString());
                    foreach (byte b in sequence)
                    {
                        parameters.Add(b.ToString());
                    }
                    writeSequenceCommand.Send(parameters.ToArray());
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Erases the sequence flash and opens it for programming, or finishes programming.
        /// </summary>
        /// <returns>Returns success or failure as a bool.</returns>
        internal static bool StartSequenceEraseOrFinishProgramming(ICommunicator system, bool doStartErase)
        {
            // The control block is 16 bytes at address 0xFFFF; only the first byte selects the
            // action, and the rest stay zero.
            byte[] control = new byte[16];
            control[0] = doStartErase ? SEQUENCE_FLASH_START_ERASE : SEQUENCE_FLASH_FINISH_PROGRAMMING;
            return WriteSequence(system, SEQUENCE_FLASH_CONTROL_ADDRESS, control);
        }

        /// <summary>
        /// Reads 16 bytes from the sequence flash of the device (<see cref="KMMTag.SequenceReadCommand"/>).
        /// </summary>
        /// <param name="system">A serial device.</param>
        /// <param name="address">Address in the sequence flash.</param>
        /// <returns>Returns the read byte array.</returns>
        internal static byte[] ReadSequence(ICommunicator system, ushort address)
        {
            lock (system)
            {
                // Unlike WriteSequence there is no catch, so a missing command or send failure
                // propagates to the caller.
                ICommandTable readSequenceCommand = ((ISerialCommunicator)system).CommandsList.Find(cmd => cmd.KMMTag == KMMTag.SequenceReadCommand);
                readSequenceCommand.Send(address.ToString());
                // The first point of the reply is skipped; the raw values of the rest are joined
                // and cut to 16 bytes, or fewer if the reply is shorter.
                return readSequenceCommand.Skip(1).SelectMany(point => point.RawValue).Take(16).ToArray();
            }
        }

        /// <summary>
        /// Programs (<paramref name="doProgram"/>) or erases the sequence of a CANopen drive with the CAN bootloader, as
        /// the older MotorControl.ProgramOrDeleteUserSeq did: the converter's port is handed to the bootloader program, which
        /// lies in the <paramref name="storePath"/> as the firmware update downloads it.
        /// </summary>
        /// <exception cref="KMMCommunicationException">The bootloader is missing or returned an error code.</exception>
        internal static void ProgramOrDeleteUserSeq(CANOpenDriver system, string hexFilePath, bool doProgram, string storePath)
        {
            var converter = (CANOpenConverter)system.Converter;
            // For example, converter identifier 3 gives "COM3".
            string conPort = "COM" + converter.Identifier;
            string arguments;
            string argumentSalt;
            try
            {
                // get bitrate
                // the converter's list index is the CanBitrates value; its name is the token LoadFirmwareCANopen passes
                argumentSalt = string.Format("-{0}", (CanBitrates)((Tuple<int, string>)converter.TrackingList.Concat(converter.OnlineList).First(data => data.Command == "RA#0D")
                    .First(dp => dp.Name.ToLower().Contains("bitrate")).Value).Item1);
            }
            catch
            {
                // Any failure (no RA#0D entry, no bitrate point, or a value that is not a Tuple)
                // leaves the bitrate argument out entirely.
                argumentSalt = "";  // for backwards compatibility of bootloader
            }
            if (doProgram)  // Program
            {
                // The tokens have no spaces between them. For example, node 5 with no salt gives
                // "-Node=5-igUSequ".
                arguments = string.Format("-Node={0}-igUSequ{1}", system.Identifier, argumentSalt);
            }
            else    // Erase
            {
                // A driver that is not an ExtendedCANOpenControllerBoard erases with UserSizeAuto.
                UserSize userSize = (system as ExtendedCANOpenControllerBoard)?.UserSize ?? UserSize.UserSizeAuto;
                arguments = string.Format("-Node={0}{1}{2}", system.Identifier, userSize.GetDescription(), argumentSalt);
            }

            string bootloaderPath = Path.Combine(storePath, system.Bootloader.FileName);
            // The port is closed so the bootloader program can open it; the finally block reopens
            // it whatever the outcome.
            converter.CloseConnection();
            try
            {
                // Program mode passes the port, the hex path in quotes (it may contain spaces),
                // and the arguments; erase mode passes the port and the arguments.
                var process = Process.Start(bootloaderPath, doProgram ? conPort + " \"" + hexFilePath + "\" " + arguments : conPort + " " + arguments);
                // Blocks without a timeout until the bootloader exits.
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new KMMCommunicationException("Programming failed! Bootloader returned error code [" + process.ExitCode + "]: \"" + KMCompiler.GetBootloaderErrorMessage(bootloaderPath, process.ExitCode) + "\".", "Programming failed");
                }
            }
            catch (Win32Exception ex)
            {
                // Process.Start raises Win32Exception when the bootloader file cannot be started.
                throw new KMMCommunicationException("No bootloader available for this driver.", "Programming failed", ex);
            }
            finally
            {
                converter.OpenConnection();
            }
        }

        #endregion
    }
}
