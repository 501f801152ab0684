/*
 * Tests APIManager.GenerateDevice and UIntegerDataPoint against the simulated K17a. Known firmware
 * raises DeviceFound with a device whose firmware, article, tracking, online, command and settings
 * lists match the K17a's replies and description. Unknown firmware throws KeyNotFoundException
 * before any device is raised. The formula theory checks arithmetic, precedence, unary minus and
 * bitwise operators on a raw uint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.HAL.Model.DataPoints;
using Zalretec.KMAPI.HAL.Model.Tables;
using Zalretec.KMM.API;

namespace Zalretec.KMM.Tests
{
    public class DeviceLayersTests
    {
        public DeviceLayersTests() => TestStore.LayDeviceDescriptions();

        [Fact]
        public void GenerateDevice_IdentifiesTheSimulatedK17aFromItsReplies()
        {
            var api = new APIManager { SuppressDownload = true };
            ISerialCommunicator found = null;
            api.DeviceFound += (s, d) => found = d;

            api.GenerateDevice(190082, new Version(1, 2, 3), 100401.01f, 100386);

            Assert.NotNull(found);
            Assert.Equal(190082, found.Firmware.ArticleNumber);
            Assert.Equal(new Version(1, 2, 3), found.Firmware.Version);
            // The float 100401.01f splits into article number 100401 and article index 1.
            Assert.Equal(100401, found.ArticleNumber);
            Assert.Equal(1, found.ArticleIndex);
            Assert.Equal("K17a", found.ArticleDesignation);
            var ri = found.TrackingList.Single(t => t.Command == "RI#0D");
            Assert.Equal(found.SerialNumber, (uint)ri[1].Value);
            // The third value of the RI#0D entry holds the system article above its low 8 bits:
            // shifting it right by 8 must give back 100386.
            Assert.Equal(100386u, (uint)ri[2].Value >> 8);
            Assert.Equal(2, found.OnlineList.Count);
            Assert.Contains(found.CommandsList, c => c.KMMTag == KMMTag.RotateCommand);
            Assert.Equal(6, found.Settings.Count);
        }

        [Fact]
        public void GenerateDevice_WithUnknownFirmware_EndsInTheUnknownDevicePath()
        {
            var api = new APIManager { SuppressDownload = true };
            ISerialCommunicator found = null;
            api.DeviceFound += (s, d) => found = d;

            // Firmware article 123456 is not in DeviceList.xml, and no system article is passed.
            var ex = Assert.Throws<KeyNotFoundException>(() => api.GenerateDevice(123456, new Version(1, 0, 0), 100401.01f));

            Assert.Null(found);
            Assert.Equal("Entry \"123456\" in DeviceList.xml not found or invalid!", ex.Message);
        }

        /// <summary>
        /// Worked cases: 7*2+1 = 15 and (7+1)*2 = 16 show precedence. 23 AND 0x0F keeps 0111,
        /// giving 7. 7 OR 16 sets bit 4, giving 23. -2+5 = 3 shows the unary minus binds to x
        /// before the addition.
        /// </summary>
        [Theory]
        [InlineData("x*2+1", 7, 15)]
        [InlineData("(x+1)*2", 7, 16)]
        [InlineData("x AND 0x0F", 23, 7)]
        [InlineData("x OR 16", 7, 23)]
        [InlineData("-x+5", 2, 3)]
        public void DataPoint_AppliesItsFormula(string formula, long raw, double expected)
        {
            var point = new UIntegerDataPoint(1.0f, formula);
            // The raw value goes in as the four bytes of a uint in the machine's byte order.
            point.AssignRawValue(BitConverter.GetBytes((uint)raw));

            // The formatted value must equal the expected value when both are rounded to 3 decimal
            // places.
            Assert.Equal(expected, point.GetFormatedValue(), 3);
        }
    }
}
