/*
 * Tests that Core.GenerateDevice raises NewDeviceEvent with a device built from the laid
 * descriptions and the motor database. With a system article number, the device raised is a
 * SerialDriveSystem filled from the database. With zero, it is an ExtendedSerialControllerBoard.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zalretec.KM.Framework.Events;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMM.Logic;
using Zalretec.KMM.Model.Devices;

namespace Zalretec.KMM.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the descriptions are laid again before
        /// every test.
        /// </summary>
        public CoreTests() => TestStore.LayDeviceDescriptions();

        private static ISerialCommunicator Generate(Core core, float systemArticleNumber)
        {
            ISerialCommunicator found = null;
            // found keeps the last device raised during GenerateDevice and stays null if none is
            // raised before the call returns, so the IsType checks below fail on null.
            core.NewDeviceEvent += (s, d) => found = d;
            core.GenerateDevice(190082, new Version(1, 2, 3), 100401.01f, systemArticleNumber);
            return found;
        }

        [Fact]
        public void GenerateDevice_RaisesADriveSystemCompletedFromTheDatabase()
        {
            TestStore.UseMotorDatabase();
            var core = new Core(TestStore.NewStorePath()) { SuppressDownload = true };
            var messages = new List<LogEventArgs>();
            core.LogEvent += (s, e) => messages.Add(e);

            var system = Assert.IsType<SerialDriveSystem>(Generate(core, 100386));

            Assert.Equal(100386, system.DriveUnitArticleNumber);
            Assert.Equal("KM17a48", system.DriveUnitProductName);
            Assert.Equal("KMK17a", system.ProductName);
            Assert.True(system.IsKnown);
            // At least one logged message must name comXML.
            Assert.Contains(messages, m => m.Message.Contains("comXML"));
        }

        [Fact]
        public void GenerateDevice_WithoutSystemArticle_RaisesAControllerBoard()
        {
            TestStore.UseMotorDatabase();
            var core = new Core(TestStore.NewStorePath()) { SuppressDownload = true };

            // The same firmware and article without a system article give a board that still
            // carries the KMK17a product name from the first test.
            var board = Assert.IsType<ExtendedSerialControllerBoard>(Generate(core, 0));

            Assert.Equal("KMK17a", board.ProductName);
        }
    }
}
