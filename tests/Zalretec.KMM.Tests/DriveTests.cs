/*
 * Runs a SerialDriver against a StandInDrive identified from the K17a.xml device description, and
 * checks what the driver's online tables, settings, commands and events report. The constructor
 * builds a fresh driver for each test under the de-DE culture, and Dispose puts the culture back
 * and disposes the driver. Tests set values directly on _Drive and then read them back through the
 * driver, so the two objects share the drive's state. The Online and RestartAsked helpers update a
 * whole table before they pick out one point from it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Exceptions;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.HAL.Model.DataPoints;
using Zalretec.KMAPI.HAL.Model.SettingPoints;
using Zalretec.KMAPI.HAL.Model.Tables;
using Zalretec.Stubs.Drive;

namespace Zalretec.KMM.Tests
{
    /// <summary>
    /// The device jobs on the stand-in drive (stubs/Drive), below the program's unchanged Connection, HAL and BAL.
    /// </summary>
    public class DriveTests : IDisposable
    {
        /// <summary>
        /// Captured when the field is initialised, before the constructor body changes the culture,
        /// so Dispose can restore the culture the runner had.
        /// </summary>
        private readonly CultureInfo _Culture = CultureInfo.CurrentCulture;
        private readonly StandInDrive _Drive;
        private readonly SerialDriver _Driver;

        /// <summary>
        /// Runs under a decimal-comma culture, as on the German Windows the program is made for.
        /// </summary>
        public DriveTests()
        {
            // Called first, ahead of the identification that reads K17a.xml from
            // TestStore.DownloadServer.
            TestStore.LayDeviceDescriptions();
            // Set before the driver is built, so the driver is created and used only under de-DE.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // Returns the driver and hands back, through the out parameter, the drive it talks to,
            // so tests can change the drive and read it through the driver.
            _Driver = StandInDrive.Identified(Path.Combine(TestStore.DownloadServer, "K17a.xml"), out _Drive);
        }

        public void Dispose()
        {
            // Restored before the driver is disposed, so the culture is back even if disposing
            // throws.
            CultureInfo.CurrentCulture = _Culture;
            _Driver.Dispose();
        }

        /// <summary>
        /// Single throws if no command, or more than one, carries the tag.
        /// </summary>
        private ICommandTable Command(KMMTag tag) => _Driver.CommandsList.Single(c => c.KMMTag == tag);

        private IDataPoint Online(KMMTag tag)
        {
            // Finds the one online table holding the tag and fails the test if the table does not
            // update, so the returned point always comes from a fresh reading.
            var table = _Driver.OnlineList.Single(t => t.Any(p => p.KMMTag == tag));
            Assert.True(table.Update());
            return table.Single(p => p.KMMTag == tag);
        }

        [Fact]
        public void SerialDriver_OnTheStandIn_IsIdentifiedWithTheComXml()
        {
            Assert.Equal(190082, _Driver.Firmware.ArticleNumber);
            Assert.Equal(new Version(1, 2, 3), _Driver.Firmware.Version);
            Assert.Equal("K17a", _Driver.ArticleDesignation);
            Assert.Equal(100401, _Driver.ArticleNumber);
            Assert.Equal(1, _Driver.ArticleIndex);
            // The serial number is compared with the drive's own, not with a fixed value.
            Assert.Equal(_Drive.SerialNumber, _Driver.SerialNumber);
        }

        /// <summary>
        /// The restart question of the Configuration page: bit NewStartNeeded of L0-Drv:InfoBits, read as
        /// ConfigurationViewModel.ResetNeeded reads it.
        /// </summary>
        private bool RestartAsked()
        {
            // Matches by name, ignoring case, with First rather than Single, because this bitfield
            // is looked up by name and not by KMMTag.
            var table = _Driver.OnlineList.First(t => t.Any(p => p.Name.ToLower().Contains("l0-drv:infobits")));
            Assert.True(table.Update());
            var bits = (Bitfield8DataPoint)table.First(p => p.Name.ToLower().Contains("l0-drv:infobits"));
            // BitNames maps a bit index to its name, and the indexer returns a tuple whose Item2
            // is that bit's state.
            return bits[bits.BitNames.First(b => b.Value.ToLower() == "newstartneeded").Key].Item2;
        }

        [Fact]
        public void OnlineTable_GivesTheDrivesPositionTemperatureAndInputs_AsTheVisualsReadThem()
        {
            _Drive.Position = -1234;
            _Drive.TemperatureCelsius = 47;
            // 0x05 is binary 101, so bits 0 and 2 are set, and DI_1 and DI_3 read True.
            _Drive.DigitalInputs = 0x05;

            var position = (NumericalDataPoint<int>)Online(KMMTag.CurrentPosition);
            var temperature = (NumericalDataPoint<byte>)Online(KMMTag.Temperature);
            var inputs = (BitfieldDataPoint)Online(KMMTag.DigitalInputState);

            // raw 0.1°: the drive-system visual divides it by 10 for the positioning unit degree
            Assert.Equal(-1234, position.Value);
            Assert.Equal(-1234.0, position.GetFormatedValue(), 3);
            // The drive's 47 °C arrives as the raw byte 87, and GetFormatedValue turns it back
            // into 47.
            Assert.Equal(87, temperature.GetParsedValue());
            Assert.Equal(47.0, temperature.GetFormatedValue(), 3);
            // SupplyVoltage is not set in this test, so this checks the value the drive starts
            // with.
            Assert.Equal(24.0, ((NumericalDataPoint<byte>)Online(KMMTag.SupplyVoltage)).GetFormatedValue(), 3);
            // the visuals list the bits named DI_…
            Assert.Equal(new[] { "DI_1:True", "DI_2:False", "DI_3:True", "DI_4:False", "DI_5:False" }, Enumerable.Range(0, 8)
                .Select(i => inputs[(byte)i]).Where(b => b.Item1.Contains("DI")).Select(b => $"{b.Item1}:{b.Item2}"));
        }

        [Fact]
        public void Setting_IsReadWrittenReadBackStoredAndRestored()
        {
            var speed = (NumericSettingPoint)_Driver.Settings.Single(s => s.Name == "Maximum speed");

            // The raw value starts at 1500, and writing 120.5 stores raw 1205 (120.5 × 10), which
            // lands in register 2 of the drive.
            Assert.Equal(1500u, speed.Update());
            speed.Write(120.5);
            Assert.Equal(1205u, speed.Update());
            Assert.Equal(120.5, speed.FormattedValue, 3);
            Assert.Equal(1205u, _Drive.Registers[2]);

            // A plain write of this setting does not raise NewStartNeeded.
            Assert.False(RestartAsked());

            // Stores 1205, then writes 100.0 and changes Step mode, which raises the restart flag.
            // CmdReset brings back the stored 1205, dropping the unstored 100.0, and clears the
            // flag.
            Command(KMMTag.CmdStoreParameter).Send();
            speed.Write(100.0);
            _Driver.Settings.Single(s => s.Name == "Step mode").Write(2);
            Assert.True(RestartAsked());
            Command(KMMTag.CmdReset).Send();
            Assert.Equal(1205u, speed.Update());
            Assert.False(RestartAsked());
        }

        [Fact]
        public void Setting_WithAFormula_IsWrittenAsTheRawValueItReadsBackFrom()
        {
            var speed = (NumericSettingPoint)_Driver.Settings.Single(s => s.Name == "Maximum speed");
            // Reading gives 1205/10 + 20 = 140.5, so writing 140.5 must send the inverse, (140.5 −
            // 20) × 10 = 1205.
            speed.Formula = "x/10+20";

            speed.Write(140.5);

            Assert.Equal(1205u, speed.Update());
            Assert.Equal(140.5, speed.FormattedValue, 3);
        }

        [Fact]
        public void Command_ParameterOutsideItsRange_IsRefusedBeforeSending()
        {
            // 3001 fails the range check in Send, so nothing reaches the drive and it stays Idle.
            var ex = Assert.Throws<ArgumentException>(() => Command(KMMTag.RotateCommand).Send("3001"));

            Assert.StartsWith("Value out of range!", ex.Message);
            Assert.Equal(DriveState.Idle, _Drive.State);
        }

        [Fact]
        public void MotionCommands_ByKMMTag_ShowInTheNextDataUpdate()
        {
            // degree: VSerialDriveSystem.GoToPosition(123.4f) sends 1234 and reads 1234 back as 123.4
            Assert.Equal(1u, _Driver.Settings.Single(s => s.KMMTag == KMMTag.DriveUnitSetting).Update());
            Command(KMMTag.GoToPositionCommand).Send("1", "1234");
            Assert.Equal(1234, Online(KMMTag.CurrentPosition).Value);

            Command(KMMTag.RotateCommand).Send("-1000");
            // Gives the rotation time to move, so the position falls below 1234 at speed −1000.
            System.Threading.Thread.Sleep(100);
            Assert.Equal(Tuple.Create(1, "Rotating"), Online(KMMTag.CurrentStateOfController).Value);
            Assert.True((int)Online(KMMTag.CurrentPosition).Value < 1234);

            // After homing, the position reads 0 and the controller reads Idle.
            Command(KMMTag.HomingCommand).Send("33", "1000", "-20");
            Assert.Equal(0, Online(KMMTag.CurrentPosition).Value);
            Assert.Equal(Tuple.Create(0, "Idle"), Online(KMMTag.CurrentStateOfController).Value);

            Command(KMMTag.GoToPositionCommand).Send("0", "-50");
            Command(KMMTag.ResetCommand).Send();
            // After ResetCommand the position reads 0, not the −50 just sent.
            Assert.Equal(0, Online(KMMTag.CurrentPosition).Value);
        }

        [Fact]
        public void PositionEvent_OfASubscribedTable_IsTakenWithoutAHandler()
        {
            // Single requires that K17a.xml defines exactly one event table.
            var positionReached = (EventTable)_Driver.EventsList.Single();
            Assert.True(positionReached.Subscribe());

            Command(KMMTag.GoToPositionCommand).Send("1", "450");

            // Once the table is subscribed, the event's data point holds the reached position even
            // though no handler is attached.
            Assert.Equal(450, positionReached.DataPoints[0].Value);
        }

        [Fact]
        public void Request_TheDriveDoesNotAnswer_EndsInTheTimeoutPath()
        {
            // With Silent set, the drive gives no answer to any request.
            _Drive.Silent = true;

            // A table update reports the missing answer as false, whereas a command Send throws
            // TimeoutException.
            Assert.False(_Driver.OnlineList[0].Update());
            Assert.Throws<TimeoutException>(() => Command(KMMTag.CmdStoreParameter).Send());
            // Connect wraps the timeout in an UnknownDeviceException whose Port is "COM" followed
            // by the driver's Identifier.
            var unknown = Assert.Throws<UnknownDeviceException>(() => _Drive.Connect());
            Assert.Equal($"COM{_Driver.Identifier}", unknown.Port);
            Assert.IsType<TimeoutException>(unknown.InnerException);
        }
    }
}
