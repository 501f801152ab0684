using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.HAL;
using Zalretec.KMM.API;
using Zalretec.KMM.Logic;
using Zalretec.Loader;

namespace Zalretec.KMM.Tests
{
    /// <summary>
    /// Downloads from the maker's server, here the stand-in folder stubs/DownloadServer reached as a file:// URL through
    /// the download settings (KMM_HAL_DOWNLOAD_URL, KMM_BAL_DOWNLOAD_URL, KMM_CONNECTIVITY_CHECK_URL).
    /// </summary>
    public class DownloadTests : IDisposable
    {
        /// <summary>
        /// The test serves the bootloader under this name, and the firmware update test checks it
        /// against the drive's description.
        /// </summary>
        private const string _BOOTLOADER = "BootloaderRS232_190092.exe";
        /// <summary>
        /// The trailing separator lets file names be appended directly, as in _Server +
        /// "DeviceList.xml".
        /// </summary>
        private static readonly string _Server = new Uri(TestStore.DownloadServer + Path.DirectorySeparatorChar).AbsoluteUri;
        /// <summary>
        /// Kept so that Dispose can restore it, or remove it if it was unset.
        /// </summary>
        private readonly string _DataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        /// <summary>
        /// This is a property, not a field, because a field initializer would run before the
        /// constructor redirects XDG_DATA_HOME.
        /// </summary>
        private string _LocalDescription => Path.Combine(HALManager.StorePath, "K17a.xml");

        public DownloadTests()
        {
            // Under Mono the local application data folder (HALManager.StorePath) follows XDG_DATA_HOME: these tests
            // delete descriptions from a store of their own, which no other test or test run sees.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", TestStore.NewStorePath());
            // Laid after the store is redirected. The tests below expect K17a.xml there, and
            // SetLastWriteTime throws if the file is absent.
            TestStore.LayDeviceDescriptions();
            // the bootloader stand-in (stubs/Bootloader, built with the tests) is served under the name K17a.xml gives
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bootloader.exe"), Path.Combine(TestStore.DownloadServer, _BOOTLOADER), true);
        }

        public void Dispose()
        {
            // Setting a variable to null removes it, so later tests run without the download
            // settings.
            foreach (var setting in new[] { "KMM_HAL_DOWNLOAD_URL", "KMM_BAL_DOWNLOAD_URL", "KMM_CONNECTIVITY_CHECK_URL" })
                Environment.SetEnvironmentVariable(setting, null);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _DataHome);
        }

        private static void UseServer(bool reachable)
        {
            Environment.SetEnvironmentVariable("KMM_HAL_DOWNLOAD_URL", _Server);
            Environment.SetEnvironmentVariable("KMM_BAL_DOWNLOAD_URL", _Server);
            // Only the connectivity check fails when the server is unreachable; the download URLs
            // stay the same.
            Environment.SetEnvironmentVariable("KMM_CONNECTIVITY_CHECK_URL", _Server + (reachable ? "DeviceList.xml" : "unreachable"));
        }

        /// <summary>
        /// Generates the simulated K17a at a program start (a fresh application domain: HALManager and BALManager keep
        /// every description they loaded for the life of the domain) with downloads on; returns its designation or
        /// the exception it ended in.
        /// </summary>
        private static string GenerateDeviceAtProgramStart()
        {
            // Uses the same setup information, so the new domain resolves the test's assemblies
            // from the same base directory.
            var domain = AppDomain.CreateDomain("program start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The callback captures no locals and returns its result as a string through
                // SetData, because it runs in the other domain.
                domain.DoCallBack(() =>
                {
                    string result;
                    try
                    {
                        ISerialCommunicator found = null;
                        var api = new APIManager { SuppressDownload = false };
                        api.DeviceFound += (s, d) => found = d;
                        api.GenerateDevice(190082, new Version(1, 2, 3), 100401.01f, 100386);
                        result = found?.ArticleDesignation;
                    }
                    catch (Exception e)
                    {
                        // For example "FileNotFoundException: K17a.xml not available!"; an
                        // exception is turned into text so that only a string crosses back.
                        result = $"{e.GetType().Name}: {e.Message}";
                    }
                    AppDomain.CurrentDomain.SetData("result", result);
                });
                return (string)domain.GetData("result");
            }
            finally
            {
                // Unloading drops every description HALManager and BALManager loaded in that
                // domain, even when the callback throws.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void GenerateDevice_WithDownloads_FetchesTheAbsentDescriptionAndIdentifiesTheDrive()
        {
            UseServer(reachable: true);
            // File.Delete does not throw when the file is already absent.
            File.Delete(_LocalDescription);

            Assert.Equal("K17a", GenerateDeviceAtProgramStart());

            Assert.Equal(File.ReadAllText(Path.Combine(TestStore.DownloadServer, "K17a.xml")), File.ReadAllText(_LocalDescription));
            // A successful download leaves no backup file behind.
            Assert.Empty(Directory.GetFiles(HALManager.StorePath, "*" + FileLoader.BACKUP_FILE_ENDING));
        }

        [Fact]
        public void GenerateDevice_WithTheServerUnreachable_UsesTheLocalDescription()
        {
            UseServer(reachable: false);
            var written = new DateTime(2020, 1, 1);
            // An old write time that survives the run shows the local description was used without
            // being rewritten.
            File.SetLastWriteTime(_LocalDescription, written);

            Assert.Equal("K17a", GenerateDeviceAtProgramStart());

            Assert.Equal(written, File.GetLastWriteTime(_LocalDescription));
        }

        [Fact]
        public void GenerateDevice_WithTheServerUnreachableAndNoLocalDescription_EndsInNotAvailable()
        {
            UseServer(reachable: false);
            File.Delete(_LocalDescription);

            Assert.Equal("FileNotFoundException: K17a.xml not available!", GenerateDeviceAtProgramStart());
        }

        [Fact]
        public void LoadFile_WhenTheServerLacksTheFile_RestoresTheLocalCopy()
        {
            UseServer(reachable: true);
            // A fresh directory holding a file that the server folder does not have.
            var local = Path.Combine(TestStore.NewStorePath(), "NotServed.xml");
            File.WriteAllText(local, "local copy");

            Assert.Equal(Status.LocalOnly, FileLoader.LoadFile(local, _Server + "NotServed.xml"));

            Assert.Equal("local copy", File.ReadAllText(local));
            // The backup made before the download attempt must be gone once the local copy is
            // restored.
            Assert.False(File.Exists(Path.ChangeExtension(local, FileLoader.BACKUP_FILE_ENDING)));
        }

        /// <summary>
        /// The firmware update of the Information page (InformationViewModel.UpdateFirmware and LoadFirmwareSerial):
        /// bootloader and firmware named by the drive's description are downloaded into the store path, and the
        /// bootloader is started with the arguments the page builds.
        /// </summary>
        [Fact]
        public void FirmwareUpdate_DownloadsBootloaderAndFirmwareAndRunsTheBootloader()
        {
            UseServer(reachable: true);
            ISerialCommunicator found = null;
            // Downloads are off while the device is generated; the test fetches the files itself
            // through FileLoader.
            var api = new APIManager { SuppressDownload = true };
            api.DeviceFound += (s, d) => found = d;
            api.GenerateDevice(190082, new Version(1, 2, 3), 100401.01f, 100386);
            var storePath = TestStore.NewStorePath();
            var firmwareDirectory = Path.Combine(storePath, "Firmware") + Path.DirectorySeparatorChar;
            var firmware = found.Firmware.AvailableFWVersions[new Version(1, 2, 3)];

            var bootloaderPath = storePath + found.Bootloader.FileName;
            Assert.Equal(Status.UpToDate, FileLoader.LoadFile(bootloaderPath, _Server + found.Bootloader.FileName));
            Directory.CreateDirectory(firmwareDirectory);
            Assert.Equal(Status.UpToDate, FileLoader.LoadFile(firmwareDirectory, _Server + firmware));
            // The firmware path is quoted so that a store path containing spaces stays one
            // argument.
            var process = Process.Start(bootloaderPath, $"COM{found.Identifier} \"{firmwareDirectory + firmware}\" --hide");
            process.WaitForExit();

            Assert.Equal(_BOOTLOADER, found.Bootloader.FileName);
            Assert.Equal(0, process.ExitCode);
        }

        [Fact]
        public void FirmwareUpdate_BootloaderExitCode_GivesKMCompilersMessage()
        {
            var bootloaderPath = Path.Combine(TestStore.DownloadServer, _BOOTLOADER);

            // The firmware file is named in a fresh store where it does not exist, so the
            // bootloader ends with an error code.
            var process = Process.Start(bootloaderPath, $"COM1 \"{Path.Combine(TestStore.NewStorePath(), "190082_V1.2.3.hex")}\" --hide");
            process.WaitForExit();

            // a Unix exit status keeps the low 8 bits of the code: -2 arrives as 254
            Assert.Equal("File not found", KMCompiler.GetBootloaderErrorMessage(bootloaderPath, (sbyte)process.ExitCode));
        }
    }
}
