/*
 * Pins down the low-level rules the tool jobs depend on, without the app host. It covers how text
 * and counter commands are built and how RS and CT status packets and buzzer flags map onto
 * RibbonModel. It also covers how advertised names split into model and serial, how CSV fields are
 * escaped and how mail addresses are checked. Each test calls a static helper or a fresh
 * RibbonModel directly.
 */
using WelmeBex.Bluetooth;
using WelmeBex.Csv;
using Xunit;

namespace WelmeBex.Tests
{
    /// <summary>
    /// The rules that the tool jobs rest on: how commands are built and packets are read.
    /// </summary>
    public class ProtocolRuleTests
    {
        [Fact]
        public void TextCommandsCarryHeaderIdOptionalParamAndCrLf()
        {
            // A text command is the header, the id, an optional "|" and parameter, then CR LF;
            // with no parameter the bar is left out.
            Assert.Equal("#OF|5\r\n", BLECommand.CreateCommand(WriteSettingCommandID.HEADER, WriteSettingCommandID.POWER_OFF_TIME, "5"));
            Assert.Equal("=HS\r\n", BLECommand.CreateCommand(GetInfoCommandID.HEADER, GetInfoCommandID.HEATER_STATUS));
            // Counter data is the leading byte followed by each value as two bytes, low byte
            // first: 10 gives 10,0 and 257 gives 1,1.
            Assert.Equal(new byte[] { 3, 0, 10, 0, 1, 1 }, BLECommand.CreateDataCTCounter(3, new ushort[] { 10, 257 }));
        }

        [Fact]
        public void RsStatusPacketFillsEachFieldAndShortPacketKeepsTheRest()
        {
            var model = new RibbonModel();
            var packet = new byte[] { 0x10, 0x27, 0, 0, 0xE8, 0x03, 0, 0, 0xB4, 0, 1, 1, 20, 5, 0x42, 1, 2, 3, 4, 30 };
            model.ParseRSData(packet);
            Assert.Equal(10000u, model.StripCount);
            Assert.Equal(1000u, model.BladeWarning);
            Assert.Equal(180, model.HeaterTemperature);
            Assert.Equal(20, model.BatteryWarningThershold);
            Assert.Equal(5, model.BuzzerVolume);
            Assert.True(model.AtPowerOn);
            Assert.True(model.WhenBatteryChargeFunctionEnd);
            Assert.False(model.AtPowerOff);
            Assert.Equal(2, model.HeatTempuratureLevel);
            Assert.Equal(30, model.RegularCompleteTime);

            // A four-byte packet only reaches the strip count, so RegularCompleteTime keeps the 30
            // from the full packet.
            model.ParseRSData(new byte[] { 1, 0, 0, 0 });
            Assert.Equal(1u, model.StripCount);
            Assert.Equal(30, model.RegularCompleteTime);
        }

        [Fact]
        public void BuzzerFlagsWrittenBackAreTheFlagsThatWereRead()
        {
            var model = new RibbonModel();
            // Reading 0x42 and writing the same flags back must give 0x42 again, so the round trip
            // loses no bits.
            model.ParseBuzzerFlags(0x42);
            model.BuzzerFlags = 0x42;
            model.UpdateBuzzerFlags();
            Assert.Equal(0x42, model.BuzzerFlags);

            // Setting one flag and round-tripping must keep it, and must also keep flags already
            // read, such as AtPowerOn.
            model.AtPowerOff = true;
            model.UpdateBuzzerFlags();
            model.ParseBuzzerFlags(model.BuzzerFlags);
            Assert.True(model.AtPowerOff);
            Assert.True(model.AtPowerOn);
        }

        [Fact]
        public void CtStatusPacketMasksTheCountTopBit()
        {
            var model = new RibbonModel();
            model.ParseCTData(new byte[] { 2, 0, 1, 0, 0x05, 0x80, 80, 0, 0x10, 0x27, 20, 0, 0, 0, 0, 0, 1, 0, 0, 2 });
            Assert.Equal(2, model.RotationPositionOfBlade);
            Assert.Equal(1, model.HeightPositionOfBlade);
            // The count bytes carry a set top bit, yet the expected count is 5, so that bit is
            // kept out of the count.
            Assert.Equal(5, model.CountsAtNowPostion);
            Assert.Equal(80, model.BatteryLevel);
            Assert.True(model.IsPositionChange);
            Assert.True(model.IsIncorrectBladePosition);
        }

        [Fact]
        public void AdvertisedNamesSplitIntoModelAndSerial()
        {
            // The RS serial is the text after the model with its space removed; a name with no
            // serial gives an empty result.
            Assert.Equal(new[] { "RS03-80", "12345678" }, BleUtil.ParseMachineTypeAndSerialNo("RS03-80-1234 5678"));
            Assert.Empty(BleUtil.ParseMachineTypeAndSerialNo("RS03"));
            // FS names split at the underscore into model and serial.
            Assert.Equal(new[] { "FS41", "0123456789ABCDEF" }, BleUtil.ParseMachineTypeAndSerialNoFS("FS41_0123456789ABCDEF"));
        }

        [Fact]
        public void CsvFieldsAreQuotedOnlyWhenTheyNeedIt()
        {
            // Surrounding spaces are trimmed. A field with a quote or comma is wrapped in quotes
            // with inner quotes doubled, and null becomes an empty string.
            Assert.Equal("plain", CSVFormatHelper.ValidateCsvFormat(" plain "));
            Assert.Equal("\"a\"\"b,c\"", CSVFormatHelper.ValidateCsvFormat("a\"b,c"));
            Assert.Equal(string.Empty, CSVFormatHelper.ValidateCsvFormat(null));
        }

        [Fact]
        public void MailAddressesAreCheckedOneByOne()
        {
            Assert.True(WelmeBex.Utils.Utils.IsEmailValidation("a@b.co"));
            Assert.False(WelmeBex.Utils.Utils.IsEmailValidation("not-an-address"));
            // With the list flag, addresses are separated by semicolons, and a space after a
            // separator makes the whole list invalid.
            Assert.True(WelmeBex.Utils.Utils.IsEmailValidation("a@b.co;c@d.co", true));
            Assert.False(WelmeBex.Utils.Utils.IsEmailValidation("a@b.co; c@d.co", true));
        }
    }
}
