/*
 * Programs and deletes sequences on a StandInDrive through Core. ProgramSequence compiles C code
 * with arm-none-eabi-gcc in the GCC folder of a fresh store path, then erases and writes the
 * drive's sequence flash with the commands of K17a.xml. DeleteSequence only erases. Device sets
 * the features, processor and linker script that the motor database would give, and CSequence puts
 * a body into the Sequence page's C template. The assertions read the drive's flash, its erase
 * count and flash state, and a word sum that the checksum must bring to 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ProgressWindowProject;
using Xunit;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Models.Sequencer;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.KM.Framework.Sequencer;
using Zalretec.KMAPI.BAL;
using Zalretec.KMM.Logic;
using Zalretec.KMM.Model.Devices;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.Model.Exceptions;
using Zalretec.Stubs.Drive;

namespace Zalretec.KMM.Tests
{
    /// <summary>
    /// Programming and deleting sequences: Core → Compiler → GCC folder of the store path (Debian's
    /// arm-none-eabi-gcc) → sequence flash of the stand-in drive (stubs/Drive) through the comXML's commands.
    /// </summary>
    public class SequenceTests : IDisposable
    {
        /// <summary>Sequence memory of K17a_V12.ld: 16 bytes sequence table + 8176 bytes sequence code.</summary>
        private const int SEQUENCE_FLASH_LENGTH = 8192;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test compiles into its own store
        /// path.
        /// </summary>
        private readonly string _StorePath = TestStore.NewStorePath();
        private readonly Core _Core;
        private readonly StandInDrive _Drive;
        private readonly SerialDriver _Driver;

        public SequenceTests()
        {
            TestStore.LayDeviceDescriptions();
            // SuppressDownload is set so Core works with the files laid locally.
            _Core = new Core(_StorePath) { SuppressDownload = true };
            _Driver = StandInDrive.Identified(Path.Combine(TestStore.DownloadServer, "K17a.xml"), out _Drive);
        }

        public void Dispose() => _Driver.Dispose();

        /// <summary>
        /// The drive as the motor database completes it (ControllerBoards.MicroController, FwFeatures of 190082 V1.2).
        /// </summary>
        private SerialDriveSystem Device(FeaturesEnum features)
        {
            // SupportedFeatures decides the compiler flags and whether sequences are accepted at
            // all, as the tests below show with Sequencer, NonVolatileVariables and AxisControl.
            var device = new SerialDriveSystem(_Driver) { SupportedFeatures = features };
            device.Firmware.Processor = "cortex-m0";
            device.Firmware.LinkerScript = "K17a_V12.ld";
            return device;
        }

        /// <summary>
        /// The C template of the Sequence page with <paramref name="body"/> as sequence 1.
        /// </summary>
        private SequenceInC CSequence(string body)
        {
            // Lays the GCC files, the template among them, into the store path before the template
            // is read.
            _Core.LayCompilerFiles();
            string template = File.ReadAllText(Path.Combine(_StorePath, "GCC", "src", "SequenceTemplateC.c"));
            // The body goes right after the opening brace of sequence 1; the search text uses \n
            // line ends.
            int start = template.IndexOf("void AppCSPS_USER_SEQ_STANDARD_1(void)\n{\n") + "void AppCSPS_USER_SEQ_STANDARD_1(void)\n{\n".Length;
            return new SequenceInC { CFileString = template.Insert(start, body + "\n") };
        }

        private static SequenceStatement Flow(params IStatement[] statements) => new SequenceStatement(statements);

        private static IntLiteral Int(int value) => new IntLiteral { Value = value };

        private class Reports : IProgress<ProgressReport>
        {
            public readonly List<int> Progress = new List<int>();
            /// <summary>
            /// Keeps each reported CurrentProgress in the order it arrives.
            /// </summary>
            public void Report(ProgressReport value) => Progress.Add(value.CurrentProgress);
        }

        /// <summary>
        /// The sum of the sequence memory's 32-bit words; the checksum in the sequence table makes it 0.
        /// </summary>
        private uint FlashWordSum() => (uint)Enumerable.Range(0, SEQUENCE_FLASH_LENGTH / 4).Sum(i => (long)BitConverter.ToUInt32(_Drive.Flash, 4 * i));

        [Fact]
        public void ProgramSequence_CompilesTheCSequenceAndWritesItIntoTheSequenceFlash()
        {
            var device = Device(FeaturesEnum.Sequencer | FeaturesEnum.NonVolatileVariables);
            var reports = new Reports();

            byte used = _Core.ProgramSequence(device, CSequence("\tif (stAppCSPS.SPSCallFunctions.RotateFuncP(600) == eMS_OK)\n\t\tstAppCSPS.SPSUserVar.u8_StepChain[0]++;"), reports);

            // Sequencer and NonVolatileVariables appear in make.sh as -DfFeSPS and -DfFeNVVar.
            Assert.Contains("-DfFeSPS -DfFeNVVar ", File.ReadAllText(Path.Combine(_StorePath, "GCC", "make.sh")));
            Assert.Equal(2, _Drive.FlashErases); // the delete before the download, then the erase of the download
            Assert.Equal(SequenceFlashState.Locked, _Drive.FlashState);
            // The first word belongs to the sequence table and no longer reads as erased flash.
            Assert.NotEqual(0xFFFFFFFFu, BitConverter.ToUInt32(_Drive.Flash, 0));
            // Each word is added as long and the total is cast to uint, so the sum wraps modulo
            // 2^32; the checksum word makes that wrapped sum 0.
            Assert.Equal(0u, FlashWordSum());
            Assert.InRange(used, 1, 10);
            // OrderBy is stable, so equality with the sorted copy means the progress never went
            // down.
            Assert.Equal(reports.Progress.OrderBy(p => p), reports.Progress);
            Assert.Equal(100, reports.Progress.Last());
        }

        [Fact]
        public void ProgramSequence_FlowChartSequence_IsBuiltWithItsVersionFromTheFlowChartTemplate()
        {
            IStatement init = Flow(new ParametrizationStatement { ParamID = Int(16), Value = Int(50), Flow = Flow(new ExitStatement()) });
            IStatement sequence = Flow(new HomingStatement
            {
                Mode = Int(4), Speed = Int(-20), DigInputOrTorque = Int(30), TimeoutMs = Int(5000), Flow = Flow(new ReDoStatement()),
            });
            // Version 1.2.3 and the description Homing go into the header of the sequence code.
            FCSequenceInC flowChart = new Sequencer().CompileSequence(new Version(1, 2, 3), "Homing",
                new[] { init.Compile(new CompilerContext()), sequence.Compile(new CompilerContext()), null });

            _Core.ProgramSequence(Device(FeaturesEnum.Sequencer), flowChart, null);

            // The sequence code starts with the version (0x1203) and the description.
            Assert.Equal(0x1203, BitConverter.ToUInt16(_Drive.Flash, 16));
            // Offset 16 is right after the 16-byte sequence table; the two version bytes come
            // first, and the zero-terminated description starts at offset 18.
            Assert.Equal("Homing\0", Encoding.ASCII.GetString(_Drive.Flash, 18, 7));
            Assert.Equal(0u, FlashWordSum());
        }

        [Fact]
        public void ProgramSequence_WithSyntaxError_ThrowsTheCompilerMessageBeforeTouchingTheFlash()
        {
            // mNOP() lacks its semicolon, so gcc fails and its message is carried by the
            // exception.
            var ex = Assert.Throws<CompilerErrorException>(() => _Core.ProgramSequence(Device(FeaturesEnum.Sequencer), CSequence("\tmNOP()"), null));

            Assert.Contains("error: expected ';'", ex.Message);
            Assert.Contains("Sequence.c", ex.Message);
            // Compiling comes before erasing, so the failed build leaves the flash with no erase.
            Assert.Equal(0, _Drive.FlashErases);
        }

        [Fact]
        public void DeleteSequence_ErasesTheSequenceFlash()
        {
            // Two bytes are cleared first, so the check below shows the erase rewrote them.
            _Drive.Flash[0] = _Drive.Flash[100] = 0x00;

            _Core.DeleteSequence(Device(FeaturesEnum.Sequencer));

            Assert.Equal(1, _Drive.FlashErases);
            Assert.Equal(SequenceFlashState.Locked, _Drive.FlashState);
            // Erased flash reads 0xFF in every byte.
            Assert.All(_Drive.Flash, b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void ProgramSequence_WithoutDeviceOrSequencer_IsRefused()
        {
            // A null device fails with SystemNullException and a device without the Sequencer
            // feature with SPSNotSupportedException; neither one erases the flash.
            Assert.Throws<SystemNullException>(() => _Core.ProgramSequence(null, CSequence(""), null));
            Assert.Throws<SPSNotSupportedException>(() => _Core.DeleteSequence(Device(FeaturesEnum.AxisControl)));
            Assert.Equal(0, _Drive.FlashErases);
        }
    }
}
