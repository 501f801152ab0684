/*
 * Checks DBManager.CompleteDevice, which fills the board, firmware, drive-unit and motor data of a
 * SerialDriveSystem from the MariaDB motor database. When the server cannot be reached, it takes
 * the data from the XML repositories it keeps under the store path. In TestMotorDB,
 * APIManager.GenerateDevice creates a simulated SerialDriver for firmware 190082 v1.2.3 and the
 * given articles, and K17aDriveSystem wraps it with drive unit 100386. TestStore switches the
 * database between reachable and unreachable, so the first test completes the device once online,
 * writing the cache, and once offline from that cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;
using Zalretec.KM.Framework.Events;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.BAL;
using Zalretec.KMM.API;
using Zalretec.KMM.Model.Devices;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.MotorDB;

namespace Zalretec.KMM.Tests
{
    /// <summary>
    /// The simulated devices completed from the motor database of the tests (tests/db.sh with Data/motordb-rows.sql).
    /// </summary>
    internal static class TestMotorDB
    {
        /// <summary>
        /// The simulated drive with firmware 190082 v1.2.3 (its comXML is K17a.xml) and the given hardware article.
        /// </summary>
        internal static SerialDriver Simulate(float hardwareArticle, float systemArticle = 0)
        {
            // The device descriptions must exist before GenerateDevice looks up the firmware's
            // comXML.
            TestStore.LayDeviceDescriptions();
            var api = new APIManager { SuppressDownload = true };
            ISerialCommunicator found = null;
            // The device is handed out only through DeviceFound, so the handler must be attached
            // before GenerateDevice; if the event does not fire, found stays null and so does the
            // result.
            api.DeviceFound += (s, d) => found = d;
            api.GenerateDevice(190082, new Version(1, 2, 3), hardwareArticle, systemArticle);
            return (SerialDriver)found;
        }

        /// <summary>
        /// The simulated K17a (controller board 100401.001) as drive system 100386.000.
        /// </summary>
        internal static SerialDriveSystem K17aDriveSystem() =>
            new SerialDriveSystem(Simulate(100401.01f, 100386)) { DriveUnitArticleNumber = 100386, DriveUnitArticleIndex = 0 };
    }

    public class MotorDBTests
    {
        [Fact]
        public void CompleteDevice_FillsTheDriveSystemFromMariaDB_AndFromItsXmlCacheWhenTheServerIsDown()
        {
            // The database is reachable, and the store path is new, so no cache exists yet.
            TestStore.UseMotorDatabase();
            var store = TestStore.NewStorePath();
            var fromServer = TestMotorDB.K17aDriveSystem();

            // Completing online also writes the controller boards repository into the store.
            new DBManager(store).CompleteDevice(fromServer);

            AssertK17aCompleted(fromServer);
            Assert.True(File.Exists(Path.Combine(store, "Repositories", "XmlControllerBoardsRepository.xml")));

            // Same store path with the server now unreachable, so the data must come from the
            // cache written above.
            TestStore.UseMotorDatabase(reachable: false);
            var offline = new DBManager(store);
            var logs = new List<LogEventArgs>();
            // Log entries are collected to show that the failed server access is logged, not
            // thrown.
            offline.LogEvent += (s, e) => logs.Add(e);
            var fromCache = TestMotorDB.K17aDriveSystem();

            offline.CompleteDevice(fromCache);

            // The MySqlException in the logs shows the server was tried first, and the completed
            // values must equal the online ones.
            Assert.Contains(logs, e => e.Exception is MySqlException);
            AssertK17aCompleted(fromCache);
        }

        [Fact]
        public void CompleteDevice_OfAnArticleInNeitherSource_EndsAsUnknownDevice()
        {
            TestStore.UseMotorDatabase();
            // Articles 100999 and 100998 exist neither in the database nor in the new store's
            // cache.
            var device = new SerialDriveSystem(TestMotorDB.Simulate(100999f, 100998f)) { DriveUnitArticleNumber = 100998 };

            new DBManager(TestStore.NewStorePath()).CompleteDevice(device);

            // An unknown article gives UNKNOWN for both names and IsKnown false, not an exception.
            Assert.Equal("UNKNOWN", device.ProductName);
            Assert.Equal("UNKNOWN", device.DriveUnitProductName);
            Assert.False(device.IsKnown);
        }

        private static void AssertK17aCompleted(SerialDriveSystem device)
        {
            // controller board
            Assert.Equal("KMK17a", device.ProductName);
            Assert.Equal("K17a-RS232", device.ArticleDesignation);
            Assert.True(device.IsKnown);
            Assert.True(device.IsReleased);
            // Tuples compare item by item, so one assertion checks all four ratings.
            Assert.Equal((24, 12, 48, 1500), (device.RatedVoltage, device.MinVoltage, device.MaxVoltage, device.RatedCurrent));
            Assert.Equal(new Dictionary<int, IoTypes> { [1] = IoTypes.AnalogDigitalInput24V, [2] = IoTypes.DigitalVoltageInput,
                [3] = IoTypes.DigitalOutputVoltage }, device.IOs);
            Assert.Equal("RS232", device.UserInterface);
            Assert.Equal("Bootloader RS232", device.Bootloader.ArticleDesignation);
            Assert.Equal("TMC2209", device.MotorDriver.Designation);
            Assert.Equal(MicroSteps.Step256th, device.MotorDriver.MicroStepsVoltageMode.Last());
            Assert.Equal("cortex-m3", device.Firmware.Processor);
            // firmware: the newest features row not newer than 1.2.3
            Assert.Equal("K17a_V12.ld", device.Firmware.LinkerScript);
            Assert.Equal(FeaturesEnum.UserSPS | FeaturesEnum.NonVolatileVariables | FeaturesEnum.ComCommand | FeaturesEnum._100msEvent,
                device.SupportedFeatures);
            Assert.Equal(UserSize.UserSize08k, device.UserSize);
            Assert.Equal((new Version(1, 0, 0), new Version(2, 15, 255)), (device.FwVersionMin, device.FwVersionMax));
            // Only the end of the snippet is fixed: the analog input value ends in a right shift
            // by 8.
            Assert.EndsWith(">> 8)", device.SequenceSnippets.AnalogInputValue);
            // drive system and motor
            Assert.Equal("KM17a48", device.DriveUnitProductName);
            // Only IOs 1 and 3 are routed, out of the board's 1, 2 and 3.
            Assert.Equal(new[] { 1, 3 }, device.RoutedIOs.Keys);
            Assert.Equal("NEMA17L48", device.Motor.ProductName);
            Assert.Equal((100300, (byte)2, 1680), (device.Motor.ArticleNumber, device.Motor.ArticleIndex, device.Motor.RatedCurrent));
            // The cast to StepperMotor requires this motor to be a stepper before StepSize can be
            // read.
            Assert.Equal(1.8f, ((StepperMotor)device.Motor).StepSize);
        }
    }
}
