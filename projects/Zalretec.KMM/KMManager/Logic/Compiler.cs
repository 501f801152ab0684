/*
 * Turns a user sequence into a C source file, compiles it with a GCC toolchain kept under the
 * store path, and programs the resulting Intel HEX image onto a device. SendSequence runs the
 * steps in order: write the make script from a template, read the flash layout from the linker
 * script, write Sequence.c, run the make script, erase the device, then transfer and verify. The
 * flash bounds read by ExtractMemorySpace are kept in fields and used later by
 * SendHexFileAndVerify, so that method only works after ExtractMemorySpace has run. For serial
 * devices, each 16-byte line is written with retries, then a 32-bit checksum is computed and
 * stored both on the device and in the hex file on disk. CANOpen devices instead receive the hex
 * file path through Core.ProgramOrDeleteUserSeq.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Zalretec.IntelHexInterpreter;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KM.Framework.Sequencer;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.BAL.CANOpen;
using Zalretec.KMAPI.HAL;
using Zalretec.KMM.Logic;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.Model.Exceptions;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMManager.Logic.Properties;
using Zalretec.KMManager.Logging;
using Zalretec.Loader;
using ProgressWindowProject;

namespace Zalretec.KMManager.Logic
{
    /// <summary>
    /// storePath is captured by the primary constructor; it roots GCC_DIRECTORY and is passed
    /// through to the CANOpen program and delete calls.
    /// </summary>
    internal class Compiler(string storePath)
    {
        #region --- Constant fields ---

        /// <summary>
        /// The separator test picks the script flavour: a backslash separator (Windows) gives
        /// ".bat", anything else gives ".sh". Compile uses the same value to decide how to launch
        /// the script.
        /// </summary>
        public static readonly string MAKE_FILE_EXTENSION = Path.DirectorySeparatorChar == '\\' ? ".bat" : ".sh";
        /// <summary>
        /// Ends with a separator so the paths below can be built by plain string concatenation,
        /// e.g. GCC_DIRECTORY + "make.bat".
        /// </summary>
        public readonly string GCC_DIRECTORY = Path.Combine(storePath, "GCC") + Path.DirectorySeparatorChar;
        public string MAKE_TEMPLATE_PATH => GCC_DIRECTORY + "makeTemplate" + MAKE_FILE_EXTENSION;
        public string MAKE_FILE_PATH => GCC_DIRECTORY + "make" + MAKE_FILE_EXTENSION;
        public string C_TEMPLATE_PATH_FLOWCHART => Path.Combine(GCC_DIRECTORY, "src", "SequenceTemplateF.c");
        public string C_FILE_PATH => Path.Combine(GCC_DIRECTORY, "src", "Sequence.c");
        public string HEX_FILE_PATH => GCC_DIRECTORY + "SPS_Sequence.hex";
        /// <summary>
        /// Upper bound for each retry loop in TryWriteSpsLine and
        /// StartSequenceEraseOrFinishProgramming; past it, an exception is thrown.
        /// </summary>
        public const int SPS_WRITE_TIMEOUT_MS = 5000;

        public const string REPLACEMENT_MAKE_PROCESSOR = "$PROCESSOR_TYPE$";
        public const string REPLACEMENT_MAKE_LINKER_SCRIPT = "$LINKER_SCRIPT$";
        public const string REPLACEMENT_MAKE_USER_DEFINES = "$USER_DEFINES$";
        public const string REPLACEMENT_C_FILE_DATE = "$DATE";
        public const string REPLACEMENT_C_FILE_VERSION_STRING = "$VERSION_STRING";
        public const string REPLACEMENT_C_FILE_AUTHOR = "$AUTHOR";
        /// <summary>
        /// This marker is a prefix of REPLACEMENT_C_FILE_VERSION_STRING, so PrepareCFiles must
        /// replace the string marker first. Otherwise "$VERSION_STRING" would become e.g.
        /// "0x1203_STRING".
        /// </summary>
        public const string REPLACEMENT_C_FILE_VERSION = "$VERSION";
        public const string REPLACEMENT_C_FILE_DESCRIPTION = "$DESCRIPTION";
        /// <summary>
        /// The leading tab is part of the marker, so the template's indent before it is replaced
        /// along with it by the inserted user code.
        /// </summary>
        public const string REPLACEMENT_C_FILE_USER_SEQ_ONE = "\t$USER_SEQUENCE_ONE";
        public const string REPLACEMENT_C_FILE_USER_SEQ_TWO = "\t$USER_SEQUENCE_TWO";
        public const string REPLACEMENT_C_FILE_ERROR_FUNCTION = "\t$ERROR_FUNCTION";
        public const string REPLACEMENT_C_FILE_CHECKSUM = "$CHECKSUM";
        /// <summary>
        /// When the matching feature flag is set, each of these names must occur exactly twice in
        /// the C file; CheckForNeededFunctionPointersForFwFeatures enforces that.
        /// </summary>
        public const string FUNCTION_POINTER_NAME_CAN_RX = "AppCSPS_USER_SEQ_CAN_RX_Event";
        public const string FUNCTION_POINTER_NAME_CAN_TX = "AppCSPS_USER_SEQ_CAN_TX_SynxEvent";
        public const string FUNCTION_POINTER_NAME_232_RX = "AppCSPS_USER_SEQ_232_RX_Event";
        public const string FUNCTION_POINTER_NAME_100_MS = "AppCSPS_USER_100ms_Event";
        #endregion

        #region --- Properties ---
        public string Output { get; private set; }
        /// <summary>
        /// Percentage of the SPS flash area covered by the sequence, rounded to one decimal; set
        /// only after a serial transfer.
        /// </summary>
        public double UsedSpsMemory { get; private set; }
        #endregion

        #region --- Fields, Private ---
        /// <summary>
        /// Start user sequence flash memory address
        /// </summary>
        private UInt32 _FlashStartAddress;
        /// <summary>
        /// End user sequence flash memory address
        /// </summary>
        private UInt32 _FlashEndAddress;
        /// <summary>
        /// Start and length of the second memory line after the MY_FLASH_CNTRL marker in the linker
        /// script; used for UsedSpsMemory and the end of the flash range.
        /// </summary>
        private UInt32 _SpsFlashStartAddress;
        private UInt32 _SpsFlashLength;
        /// <summary>
        /// One past the last byte of the final line in the flash range, worked out after
        /// verification.
        /// </summary>
        private UInt32 _SpsUsedEndAdress;
        #endregion

        #region --- Methods, Private ---

        /// <summary>
        /// Writes the make script from its template. It fetches the linker script first if it is
        /// not already in GCC_DIRECTORY, because ExtractMemorySpace reads that file next.
        /// </summary>
        private void PrepareBatchFile(Firmware driver)
        {
            string batchContent;

            using (StreamReader reader = new StreamReader(new FileStream(MAKE_TEMPLATE_PATH, FileMode.Open)))
            {
                batchContent = reader.ReadToEnd();
            }

            //let linker script pass-thru
            if (!System.IO.File.Exists(GCC_DIRECTORY + driver.LinkerScript))
            {
                string localPath = GCC_DIRECTORY + driver.LinkerScript;
                string url = Settings.Default.LinkerScriptDownloadUrl + driver.LinkerScript;
                // The download URL is the configured base plus the linker script file name; only
                // an Error status aborts the process.
                Loader.Status status = FileLoader.LoadFile(localPath, url, false);
                if (status == Loader.Status.Error)
                {
                    // FileLoadException is not an ArgumentException, so SendSequence lets it pass
                    // through without wrapping it.
                    throw new FileLoadException("\nLinker script can't be found at \"" + GCC_DIRECTORY + driver.LinkerScript + "\" and can't be downloaded!");
                }
            }

            batchContent = batchContent.Replace(Compiler.REPLACEMENT_MAKE_PROCESSOR, driver.Processor);
            batchContent = batchContent.Replace(Compiler.REPLACEMENT_MAKE_LINKER_SCRIPT, driver.LinkerScript);
            batchContent = batchContent.Replace(Compiler.REPLACEMENT_MAKE_USER_DEFINES, driver.UserDefines);

            // FileMode.Create truncates any earlier make script, so each build starts from the
            // freshly filled template.
            using (StreamWriter writer = new StreamWriter(new FileStream(MAKE_FILE_PATH, FileMode.Create)))
            {
                writer.Write(batchContent);
                writer.Flush();
            }
        }

        /// <summary>
        /// Reads the user flash layout from the linker script. The first line that contains
        /// MY_FLASH_CNTRL gives the sequence start and length, and the line right after it gives
        /// the SPS start and length. The script must have that marker; the loop stops only when a
        /// line contains it.
        /// </summary>
        private void ExtractMemorySpace(Firmware driver)
        {
            StreamReader reader = new StreamReader(new FileStream(GCC_DIRECTORY + driver.LinkerScript, FileMode.Open));
            string line;
            do
            {
                line = reader.ReadLine();
            } while (!line.Contains("MY_FLASH_CNTRL"));

            _FlashStartAddress = ExtractMemoryAddress(line);
            UInt32 seqFlashLength = ExtractMemoryLength(line);

            line = reader.ReadLine();
            _SpsFlashStartAddress = ExtractMemoryAddress(line);
            _SpsFlashLength = ExtractMemoryLength(line);
            reader.Close();

            // The end is inclusive and covers both areas back to back, e.g. start 0x1000, sequence
            // length 64 and SPS length 4096 give 0x1000 + 0x40 + 0x1000 - 1 = 0x203F.
            _FlashEndAddress = _FlashStartAddress + seqFlashLength + _SpsFlashLength - 1;
        }

        /// <summary>
        /// Takes everything after "LENGTH = " to the end of the line as a decimal number, so
        /// "LENGTH = 2048" gives 2048. A suffix or hex text there makes Parse throw.
        /// </summary>
        private UInt32 ExtractMemoryLength(string line)
        {
            int startIndex = line.IndexOf("LENGTH = ") + "LENGTH = ".Length;
            return UInt32.Parse(line.Substring(startIndex), NumberStyles.Integer);
        }

        /// <summary>
        /// Takes the hex digits between the first "0x" and the next comma, so "ORIGIN = 0x1000,
        /// LENGTH = 64" gives 0x1000.
        /// </summary>
        private UInt32 ExtractMemoryAddress(string line)
        {
            int startIndex = line.IndexOf("0x") + "0x".Length;
            var hexAddress = line.Substring(startIndex).Split(',').First();
            return UInt32.Parse(hexAddress, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Builds Sequence.c for SaveSequence, which skips the function pointer check. A ready C
        /// text in CFileString is used as is; otherwise the flowchart template is filled with the
        /// user functions, version and description. Date, author and checksum markers are filled in
        /// both cases.
        /// </summary>
        private void PrepareCFiles(SequenceInC sequence)
        {
            string cFileContent;

            if (sequence.CFileString != null)
            {
                cFileContent = sequence.CFileString;
            }
            else
            {
                using (StreamReader reader = new StreamReader(new FileStream(C_TEMPLATE_PATH_FLOWCHART, FileMode.Open)))
                {
                    cFileContent = reader.ReadToEnd();
                }
                cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_USER_SEQ_ONE, sequence.UserFunctionOne);
                cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_USER_SEQ_TWO, sequence.UserFunctionTwo);
                cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_ERROR_FUNCTION, sequence.ErrorFunction);
                // Packs the version into 16 bits: Major's low nibble and Minor form the high byte,
                // Build is the low byte. For version 1.2.3: 1 << 4 = 0x10, plus 2 gives 0x12,
                // shifted by 8 gives 0x1200, plus 3 gives 0x1203, written as "0x1203".
                UInt16 version = (byte)sequence.Version.Major;
                version = (UInt16)(((byte)(version << 4)) + ((byte)sequence.Version.Minor));
                version = (UInt16)((((UInt16)(version << 8))) + ((byte)sequence.Version.Build));
                cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_VERSION_STRING, sequence.Version.ToString());
                cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_VERSION, "0x" + version.ToString("X4"));

                cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_DESCRIPTION, sequence.Description);
            }

            cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_DATE, DateTime.Now.ToString());
            // The author is the Windows account name of the current process, so this call ties the
            // method to Windows identity APIs.
            cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_AUTHOR, WindowsIdentity.GetCurrent().Name);
            // The checksum marker gets a fixed value. The real flash checksum is worked out later
            // in SendHexFileAndVerify and patched into the hex file, not into the C source.
            cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_CHECKSUM, "0x11111111");

            using (StreamWriter writer = new StreamWriter(new FileStream(C_FILE_PATH, FileMode.Create)))
            {
                writer.Write(cFileContent);
                writer.Flush();
            }
        }

        /// <summary>
        /// Same steps as the single-argument overload, but it checks the finished text against the
        /// device's feature flags before writing, so Sequence.c is not overwritten when the check
        /// fails.
        /// </summary>
        private void PrepareCFiles(SequenceInC sequence, FeaturesEnum userFeatures)
        {
            string cFileContent;

            if (sequence.CFileString != null)
            {
                cFileContent = sequence.CFileString;
            }
            else
            {
                using (StreamReader reader = new StreamReader(new FileStream(C_TEMPLATE_PATH_FLOWCHART, FileMode.Open)))
                {
                    cFileContent = reader.ReadToEnd();
                }
                cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_USER_SEQ_ONE, sequence.UserFunctionOne);
                cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_USER_SEQ_TWO, sequence.UserFunctionTwo);
                cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_ERROR_FUNCTION, sequence.ErrorFunction);
                UInt16 version = (byte)sequence.Version.Major;
                version = (UInt16)(((byte)(version << 4)) + ((byte)sequence.Version.Minor));
                version = (UInt16)((((UInt16)(version << 8))) + ((byte)sequence.Version.Build));
                cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_VERSION_STRING, sequence.Version.ToString());
                cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_VERSION, "0x" + version.ToString("X4"));

                cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_DESCRIPTION, sequence.Description);
            }

            cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_DATE, DateTime.Now.ToString());
            cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_AUTHOR, WindowsIdentity.GetCurrent().Name);
            cFileContent = cFileContent.Replace(Compiler.REPLACEMENT_C_FILE_CHECKSUM, "0x11111111");

            CheckForNeededFunctionPointersForFwFeatures(cFileContent, userFeatures);

            using (StreamWriter writer = new StreamWriter(new FileStream(C_FILE_PATH, FileMode.Create)))
            {
                writer.Write(cFileContent);
                writer.Flush();
            }
        }

        /// <summary>
        /// Each name is used as a regex pattern (the names hold no special characters) and must
        /// match exactly twice. For example, with CANOpenRxTxEnabled set, one or three occurrences
        /// of the CAN RX name throw. The ArgumentException is turned into a CompilerErrorException
        /// by SendSequence.
        /// </summary>
        private void CheckForNeededFunctionPointersForFwFeatures(string cFileContent, FeaturesEnum userFeatures)
        {
            if (userFeatures.HasFlag(FeaturesEnum.CANOpenRxTxEnabled))
            {
                if (Regex.Matches(cFileContent, FUNCTION_POINTER_NAME_CAN_RX).Count != 2 || Regex.Matches(cFileContent, FUNCTION_POINTER_NAME_CAN_TX).Count != 2)
                {
                    throw new ArgumentException("C-File does not contain needed CAN RX/TX function pointer.\n\n" +
                        "Refresh your C-file with the newest sequence template (see Sequence>New)");
                }
            }
            if (userFeatures.HasFlag(FeaturesEnum.RS232RxEvent))
            {
                if (Regex.Matches(cFileContent, FUNCTION_POINTER_NAME_232_RX).Count != 2)
                {
                    throw new ArgumentException("C-File does not contain needed RS232 RX function pointer.\n\n" +
                        "Refresh your C-file with the newest sequence template (see Sequence>New)");
                }
            }
            if (userFeatures.HasFlag(FeaturesEnum._100msEvent))
            {
                if (Regex.Matches(cFileContent, FUNCTION_POINTER_NAME_100_MS).Count != 2)
                {
                    throw new ArgumentException("C-File does not contain needed 100ms event function pointer.\n\n" +
                        "Refresh your C-file with the newest sequence template (see Sequence>New)");
                }
            }
        }

        /// <summary>
        /// Runs the make script in GCC_DIRECTORY and judges success only by whether
        /// SPS_Sequence.hex exists afterwards, not by the exit code. The old hex is deleted first
        /// so a stale file cannot pass as a fresh build; any delete error is ignored.
        /// </summary>
        private void Compile()
        {
            try
            {
                File.Delete(HEX_FILE_PATH);
            }
            catch { }

            using (Process process = new Process())
            {
                // On Windows the .bat is started directly; otherwise "sh make.sh" is run, with the
                // relative name resolved by the working directory set below.
                ProcessStartInfo startInfo = MAKE_FILE_EXTENSION == ".bat" ? new ProcessStartInfo(MAKE_FILE_PATH) : new ProcessStartInfo("sh", "make.sh");
                startInfo.WorkingDirectory = GCC_DIRECTORY;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;

                process.StartInfo = startInfo;
                process.Start();
                // stderr is read asynchronously while stdout is drained synchronously, so neither
                // redirected pipe can fill up and block the child before WaitForExit returns.
                Task<string> errorTask = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                if (!File.Exists(HEX_FILE_PATH))
                {
                    string errorOutput = errorTask.Result;
                    // The message is cut at the first "arm-none-eabi-gcc.exe:" marker; without
                    // that marker, the whole stderr text is reported.
                    int errorEnd = errorOutput.IndexOf("arm-none-eabi-gcc.exe:");
                    throw new ArgumentException(errorEnd < 0 ? errorOutput : errorOutput.Substring(0, errorEnd));
                }
            }
        }

        /// <summary>
        /// Copies the hex file into memory and hands that stream to Core.InterpretHexFile, so the
        /// file handle is closed before parsing. The caller gets lines keyed by address.
        /// </summary>
        private HexFile LoadHexfile()
        {
            MemoryStream hexStream = new MemoryStream();
            StreamWriter hexWriter = new StreamWriter(hexStream);
            using (StreamReader reader = new StreamReader(new FileStream(HEX_FILE_PATH, FileMode.Open)))
            {
                hexWriter.Write(reader.ReadToEnd());
                hexWriter.Flush();
            }
            hexStream.Seek(0, SeekOrigin.Begin);
            HexFile hexFile = Core.InterpretHexFile(hexStream);
            hexWriter.Dispose();

            return hexFile;
        }

        /// <summary>
        /// Rewrites the hex file on disk in two passes. The first pass patches the last four data
        /// bytes of the second record (counter 1) with the checksum and recomputes that record's
        /// checksum. The second pass writes the result back without the lines between
        /// ":020000042000DA" and the next line starting with ":04000005".
        /// </summary>
        private void WriteChecksumInHexFile(byte first, byte second, byte third, byte fourth)//moves inside compiler, because the end address of the sequence can differ
        {
            MemoryStream hexStream = new MemoryStream();
            StreamWriter hexWriter = new StreamWriter(hexStream);

            StreamReader hexReader = new StreamReader(new FileStream(HEX_FILE_PATH, FileMode.Open));
            string line;
            int counter = 0;
            while (!hexReader.EndOfStream)
            {
                line = hexReader.ReadLine();
                if (counter == 1)//this should be the first line of flash, so when this isn't true, something was wrong in HexReader and maybe there is another problem lurking.
                {
                    // ReadLine already drops the line ending, so this removes the last two
                    // characters, which are the record checksum digits of the hex line.
                    line = line.Substring(0, line.Length - 2);//remove CRLF

                    // Skips the leading ':' and the last eight hex digits (the four old data
                    // bytes). What remains is byte count, address, type and the other data bytes,
                    // which are summed byte by byte.
                    string data = line.Substring(1, line.Length - 1 - 8);
                    byte calculatedChkSum = 0;

                    for (int i = 0; i < data.Length; i += 2)
                    {
                        calculatedChkSum += (byte)((byte.Parse(data[i].ToString(), NumberStyles.HexNumber) << 4) + byte.Parse(data[i + 1].ToString(), NumberStyles.HexNumber));
                    }
                    calculatedChkSum += (byte)(first + second + third + fourth);//byte1+byte2+byte3+byte4+r
                    // Two's complement of the byte sum, so all bytes of the record plus this value
                    // add up to 0 mod 256. A sum of 0x34 gives 0xCC.
                    calculatedChkSum = (byte)((~(calculatedChkSum)) + 1);
                    line = line.Substring(0, line.Length - 8) + first.ToString("X2") + second.ToString("X2") + third.ToString("X2") + fourth.ToString("X2") + calculatedChkSum.ToString("X2");
                }
                hexWriter.WriteLine(line);
                counter++;
            }
            hexWriter.Flush();
            hexReader.Close();
            hexReader.Dispose();

            hexStream.Seek(0, SeekOrigin.Begin);
            hexReader = new StreamReader(hexStream);
            hexWriter = new StreamWriter(new FileStream(HEX_FILE_PATH, FileMode.Create));

            // Lines are first buffered in memory, because the same file is then reopened with
            // FileMode.Create for writing.
            bool dataZone = false; //hexfile is splitted in data part and hex sequence part, between data part and start of sequence hex-specific line should be ignored.

            while (!hexReader.EndOfStream)
            {
                line = hexReader.ReadLine();
                if (dataZone)
                {
                    if (line.StartsWith(":04000005")) //look for start of sequence line
                    {
                        dataZone = false;
                        hexWriter.WriteLine(line);//write first line of sequence
                    }
                    //ignore line
                }
                else
                {
                    // This exact line is not written; all later lines are dropped until the
                    // ":04000005" line, which is written again.
                    if (line == ":020000042000DA")
                    {
                        dataZone = true; //we are now entering data zone in hex file, so ignore lines!
                    }
                    else
                    {
                        hexWriter.WriteLine(line);
                    }
                }
            }
            hexWriter.Flush();
            hexWriter.Close();
            hexWriter.Dispose();
            hexReader.Close();
            hexReader.Dispose();
        }

        /// <summary>
        /// Retries Core.WriteSequence every 200 ms until it reports success. If that does not
        /// happen within SPS_WRITE_TIMEOUT_MS, the caller gets an exception.
        /// </summary>
        private void TryWriteSpsLine(ICommunicator device, UInt16 address, byte[] buffer)
        {
            Task t = new Task(() =>
            {
                while (!Core.WriteSequence(device, address, buffer))
                {
                    Task.Delay(200).Wait();
                }
            });
            t.Start();
            if (!t.Wait(SPS_WRITE_TIMEOUT_MS))
            {
                throw new Exception("Can't write sequence line on device.");
            }
        }

        /// <summary>
        /// Same retry pattern as TryWriteSpsLine: true starts the flash erase, false finishes
        /// programming.
        /// </summary>
        private void StartSequenceEraseOrFinishProgramming(ICommunicator device, bool doStartErase)
        {
            Task t = new Task(() =>
            {
                while (!Core.StartSequenceEraseOrFinishProgramming(device, doStartErase))
                {
                    Task.Delay(200).Wait();
                }
            });
            t.Start();
            if (!t.Wait(SPS_WRITE_TIMEOUT_MS))
            {
                throw new Exception("Can't start sequence flash erase OR finish programming on device.");
            }
        }

        /// <summary>
        /// Serial devices get a line-by-line transfer: erase, write every line after the 16-byte
        /// header, then the header with the checksum, then read back and rewrite once on mismatch.
        /// CANOpen devices get the hex file path; any other device type is left untouched.
        /// </summary>
        private void SendHexFileAndVerify(IDevice device, IProgress<ProgressReport> progress)
        {
            if (device is SerialDriver)
            {
                var sps = (SerialDriver)device;
                HexFile hexFile = LoadHexfile();
                byte[] buffer = new byte[16];

                StartSequenceEraseOrFinishProgramming(sps, true);

                // Offsets must strictly increase; starting at 0 also holds because the range test
                // below already excludes the header at offset 0.
                UInt16 lastAddress = 0;//filter out gaps in the received hex file and substitute them with 0xFFFFFFFF
                float currentProgressPercentage = 40f;
                if (progress != null)
                {
                    progress.Report(new ProgressReport { CurrentProgress = (int)currentProgressPercentage, TotalProgress = 100 });
                }
                // Progress runs from 40 to 100, with 60 points shared over all hex lines,
                // including lines outside the flash range.
                float progressPerLine = 60f / hexFile.LinesDictionary.Count;
                UInt32 sequenceChecksum = 0;
                int sequenceFlashLength = 0;
                foreach (var line in hexFile.LinesDictionary.Values)
                {
                    if ((line.Data.Length % 4) != 0)
                    {
                        throw new FormatException("Sequence hex not four-aligned!");
                    }
                    // The first 16 bytes at _FlashStartAddress are the header line, which is
                    // written last once the checksum is known.
                    if (line.Address >= (_FlashStartAddress) + 16 && line.Address <= _FlashEndAddress)
                    {
                        // The device is addressed by 16-bit offsets from the flash start; the cast
                        // keeps only the low 16 bits of the difference.
                        UInt16 address0Based = (UInt16)(line.Address - _FlashStartAddress);
                        if (address0Based <= lastAddress)
                        {
                            throw new FormatException("Address mismatch in sequence hex file");
                        }
                        lastAddress = address0Based;

                        //filter 0xFFFFFFFF data per 4 bytes = 32bit to reach userflashtable[AppCSPS_UserFlashTableElementCount] == 0xFFFFFFFF -> AppCspsGetUserSeqFlags() returns false for next sequence
                        //Assume the fw bootloader is working correctly (which it should).
                        for (int i = 0; i < buffer.Length; i++)
                        {
                            if (i < line.Data.Length)
                            {
                                buffer[i] = line.Data[i];
                                // Adds the bytes as little-endian 32-bit words, so bytes 01 02 03
                                // 04 add 0x04030201. Padding bytes of 0xFF are not added; they are
                                // counted as gaps below.
                                sequenceChecksum += (UInt32)buffer[i] << ((i % 4) * 8);
                            }
                            else
                            {
                                buffer[i] = 0xFF;
                            }
                        }
                        // Counts only the whole 32-bit words of real data; short lines have
                        // already been rejected by the four-byte alignment check.
                        sequenceFlashLength += line.Data.Length / 4;
                        TryWriteSpsLine(device, lastAddress, buffer);
                        currentProgressPercentage += progressPerLine;
                        if (progress != null)
                        {
                            progress.Report(new ProgressReport { CurrentProgress = (int)currentProgressPercentage, TotalProgress = 100 });
                        }
                    }
                }

                //write checksum in hex file and on device FLASH
                //calculate checksum
                for (int i = 0; i < 12; ++i)
                {
                    // Adds the header's first three words; the fourth word is the checksum slot.
                    // The key must exist and hold at least 16 bytes.
                    buffer[i] = hexFile.LinesDictionary[_FlashStartAddress].Data[i];
                    sequenceChecksum += (UInt32)buffer[i] << ((i % 4) * 8);
                }
                // All four header words count as written, including the checksum word, which takes
                // part in the sum as its own value.
                sequenceFlashLength += 4;
                //subtract gaps
                sequenceChecksum -= (UInt32)((((_FlashEndAddress + 1 - _FlashStartAddress) / 4) - sequenceFlashLength));
                // Two's complement negation, so all words in the range including the checksum sum
                // to 0 mod 2^32. A sum of 0x00000010 gives 0xFFFFFFF0.
                sequenceChecksum = UInt32.MaxValue - sequenceChecksum + 1;
                // Stored little-endian, the same byte order used when the words were summed.
                buffer[12] = (byte)sequenceChecksum;
                buffer[13] = (byte)(sequenceChecksum >> 8);
                buffer[14] = (byte)(sequenceChecksum >> 16);
                buffer[15] = (byte)(sequenceChecksum >> 24);

                //write checksum in hex line, so flash can be written by the hexfile softwise directly later on
                hexFile.LinesDictionary[_FlashStartAddress].Data[12] = buffer[12];
                // Keeps the in-memory header equal to what goes to the device, so the verify loop
                // below compares against the checksum as well.
                hexFile.LinesDictionary[_FlashStartAddress].Data[13] = buffer[13];
                hexFile.LinesDictionary[_FlashStartAddress].Data[14] = buffer[14];
                hexFile.LinesDictionary[_FlashStartAddress].Data[15] = buffer[15];

                TryWriteSpsLine(device, 0, buffer);//write first line at last, because then the bootloader knows all has been written already

                //write checksum in hexfile                  
                WriteChecksumInHexFile(buffer[12], buffer[13], buffer[14], buffer[15]);

                bool sequenceIsDifferent = false;
                // The verify loop covers the header line too. A mismatch gets one rewrite and one
                // re-read; a second mismatch is logged and thrown.
                foreach (var line in hexFile.LinesDictionary.Values)
                {
                    if (line.Address >= _FlashStartAddress && line.Address <= _FlashEndAddress)//transmit only user sequence data, without other unnecessary stuff in the file
                    {
                        // The returned buffer must hold at least as many bytes as the hex line;
                        // only that many bytes are compared.
                        buffer = Core.ReadSequence(device, (UInt16)(line.Address - _FlashStartAddress));
                        for (int i = 0; i < line.Data.Length; i++)
                        {
                            if (buffer[i] != line.Data[i])
                            {
                                sequenceIsDifferent = true;
                                break;
                            }
                        }
                        if (sequenceIsDifferent)
                        {
                            TryWriteSpsLine(device, (UInt16)(line.Address - _FlashStartAddress), line.Data);
                            sequenceIsDifferent = false;
                            buffer = Core.ReadSequence(device, (UInt16)(line.Address - _FlashStartAddress));
                            for (int i = 0; i < line.Data.Length; i++)
                            {
                                if (buffer[i] != line.Data[i])
                                {
                                    sequenceIsDifferent = true;
                                }
                            }
                        }
                        if (sequenceIsDifferent)
                        {
                            var ex = new Exception("Sequence verification failed.");
                            Logger.Error("Sequence verification failed.", ex);
                            throw ex;
                        }
                    }
                }

                UInt32 lastlineAddress = 0, lastLineLength = 0;
                // Walks the lines in dictionary order and stops at the first one outside the flash
                // range. The used end is the address of the last in-range line plus its byte
                // count.
                foreach (var line in hexFile.LinesDictionary.Values)
                {
                    if (line.Address < _FlashStartAddress || line.Address > _FlashEndAddress)
                    {
                        _SpsUsedEndAdress = lastlineAddress + lastLineLength;
                        break;
                    }
                    lastlineAddress = line.Address;
                    lastLineLength = line.ByteCount;
                }
                // For example, an SPS length of 4096 with the used end 1024 bytes past the SPS
                // start gives 100 / 4096 * 1024 = 25.0.
                UsedSpsMemory = Math.Round(100d / _SpsFlashLength * (_SpsUsedEndAdress - _SpsFlashStartAddress), 1);

                // Finishing is sent only after verification, so a failed verify leaves the device
                // without the finish call.
                StartSequenceEraseOrFinishProgramming(sps, false);
            }
            else if (device is CANOpenDriver)
            {
                var canOpen = (CANOpenDriver)device;
                // true selects programming; the hex file built by Compile is read from
                // HEX_FILE_PATH.
                Core.ProgramOrDeleteUserSeq(canOpen, HEX_FILE_PATH, true, storePath);
            }
        }

        private void StoreCFile(string path)
        {
            // Overwrites any file already at path.
            File.Copy(C_FILE_PATH, path, true);
        }
        #endregion

        #region --- Methods, Public ---

        /// <summary>
        /// Sends given sequence to the device in C and other possible languages in future
        /// </summary>
        /// <param name="system"></param>
        /// <param name="cSequence"></param>
        public void SendSequence(IDevice system, SequenceInC cSequence, IProgress<ProgressReport> progress)
        {
            try
            {
                if (progress != null)
                {
                    progress.Report(new ProgressReport { CurrentProgress = 10, TotalProgress = 100, ProgressMessage = "Prepare files for compiler..." });
                }
                PrepareBatchFile((Firmware)system.Firmware);
                ExtractMemorySpace((Firmware)system.Firmware);
                PrepareCFiles(cSequence, system.SupportedFeatures);
                if (progress != null)
                {
                    progress.Report(new ProgressReport { CurrentProgress = 20, TotalProgress = 100, ProgressMessage = "Start compiler..." });
                }
                Compile();
                if (progress != null)
                {
                    progress.Report(new ProgressReport { CurrentProgress = 30, TotalProgress = 100, ProgressMessage = "Delete current sequence..." });
                }
                // Only serial devices are erased here; CANOpen programming goes through
                // Core.ProgramOrDeleteUserSeq in SendHexFileAndVerify.
                if (system is SerialDriver)
                {
                    DeleteSequence(system);
                }
                if (progress != null)
                {
                    progress.Report(new ProgressReport { CurrentProgress = 40, TotalProgress = 100, ProgressMessage = "Send sequence..." });
                }
                SendHexFileAndVerify(system, progress);
            }
            catch (ArgumentException ex)
            {
                if (progress != null)
                {
                    progress.Report(new ProgressReport { CurrentProgress = 100, TotalProgress = 100, ProgressMessage = ex.Message });
                }
                throw new CompilerErrorException(ex.Message, "Compiler Error");
            }
        }

        /// <summary>
        /// Starts the flash erase operation on the device
        /// </summary>
        /// <param name="system"></param>
        public void DeleteSequence(IDevice system)
        {
            // Serial devices get an erase start, a 300 ms pause, then a finish call; CANOpen
            // devices are passed false (delete) together with the hex path. Any other device type
            // is ignored.
            SerialDriver sps = system as SerialDriver;
            CANOpenDriver canOpen = system as CANOpenDriver;
            if (sps != null)
            {
                StartSequenceEraseOrFinishProgramming(sps, true);
                Task.Delay(300).Wait();
                StartSequenceEraseOrFinishProgramming(sps, false);
            }
            else if (canOpen != null)
            {
                Core.ProgramOrDeleteUserSeq(canOpen, HEX_FILE_PATH, false, storePath);//false = DeleteSeq
            }
        }

        /// <summary>
        /// Stores the given sequence in C language as file
        /// </summary>
        /// <param name="cSequence"></param>
        /// <param name="path"></param>
        public void SaveSequence(SequenceInC cSequence, string path)
        {
            // Uses the overload without the feature check, so a C file lacking the function
            // pointers can still be saved; it overwrites Sequence.c before copying it.
            PrepareCFiles(cSequence);
            StoreCFile(path);
        }
        #endregion
    }
}
