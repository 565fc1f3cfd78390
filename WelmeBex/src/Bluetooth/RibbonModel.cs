/*
 * Mirrors one connected device: GATT service and characteristic UUIDs, delegate slots through
 * which outside code performs writes, and public fields for the values read back. ParseCommonData,
 * ParseRSData, ParseFSData and ParseCTData decode byte buffers into those fields at fixed offsets.
 * Each field is set only when the buffer reaches its last byte, so a short buffer leaves later
 * fields as they were. The buzzer bits travel three ways: ParseRSData passes byte 14 to
 * ParseBuzzerFlags, which sets the bool flags; UpdateBuzzerSetting sets the same flags from a
 * digit string; and UpdateBuzzerFlags packs them back into BuzzerFlags.
 */
using SQLite;
using System;
using WelmeBex.Utils;

namespace WelmeBex.Bluetooth
{
	public class RibbonModel
	{
		//GenericAccess
		public const string SERVICE_GENERIC_ACCESS_UUID = "00001800-0000-1000-8000-00805f9b34fb";
		public const string CHARACTERISTIC_DEVICE_NAME_UUID = "00002a00-0000-1000-8000-00805f9b34fb";
		public const string CHARACTERISTIC_APPEARANCE_UUID = "00002a01-0000-1000-8000-00805f9b34fb";

		//DeviceInformation
		public const string SERVICE_DEVICE_INFORMATION_UUID = "0000180a-0000-1000-8000-00805f9b34fb";
		public const string CHARACTERISTIC_MANUFACTURER_UUID = "00002a29-0000-1000-8000-00805f9b34fb";
		public const string CHARACTERISTIC_MODEL_NUMBER_UUID = "00002a24-0000-1000-8000-00805f9b34fb";
		public const string CHARACTERISTIC_SERIAL_NUMBER_UUID = "00002a25-0000-1000-8000-00805f9b34fb";
		public const string CHARACTERISTIC_FIRMWARE_REVISION_UUID = "00002a26-0000-1000-8000-00805f9b34fb";
		public const string CHARACTERISTIC_SOFTWARE_REVISION_UUID = "00002a28-0000-1000-8000-00805f9b34fb";

		//Battery
		public const string SERVICE_BATTERY_UUID = "0000180f-0000-1000-8000-00805f9b34fb";
		public const string CHARACTERISTIC_BATTERY_UUID = "00002a19-0000-1000-8000-00805f9b34fb";
		/// <summary>
		/// Short forms holding only the first eight hex digits of the battery service and
		/// characteristic UUIDs above.
		/// </summary>
		public const string SERVICE_BATTERY_UUID_IOS = "0000180f";
		public const string CHARACTERISTIC_BATTERY_UUID_IOS = "00002a19";


		//SELNODOR COMMON
		public const string SERVICE_SELNODOR_COMMON_UUID = "000014af-0169-4677-ad3f-049934943c8d";
		/// <summary>
		/// Apart from the TEST_TIMEOUT entry, each characteristic here is the service UUID with its
		/// first hex digit changed to 1 through 5. The RS, FS, FS41, pseudo-serial, cleaver and PC
		/// serial groups follow the same pattern.
		/// </summary>
		public const string CHARACTERISTIC_DELETE_BONDING_UUID = "100014af-0169-4677-ad3f-049934943c8d";
		public const string CHARACTERISTIC_DEVICE_NICKNAME_UUID = "200014af-0169-4677-ad3f-049934943c8d";
		public const string CHARACTERISTIC_DEVICE_NICKNAME_UUID_TEST_TIMEOUT = "200014af-0169-4677-ad3f-049934941111";
		public const string CHARACTERISTIC_ERROR_EVENT_UUID = "300014af-0169-4677-ad3f-049934943c8d";
		public const string CHARACTERISTIC_BONDING_TERMINATION_UUID = "400014af-0169-4677-ad3f-049934943c8d";
		public const string CHARACTERISTIC_COMMON_DATA_UUID = "500014af-0169-4677-ad3f-049934943c8d";

		//RS
		public const string SERVICE_RS_UUID = "00003c0a-82a0-4294-b234-acebc6cef5b7";
		/// <summary>
		/// SERVICE_RS_UUID holds the same text as RIBBON_STRIPPER_SERVICE_UUID further down, so
		/// both names match one service.
		/// </summary>
		public const string RS_CHARACTERISTIC_USER_OPERATION_EVENT = "10003c0a-82a0-4294-b234-acebc6cef5b7";
		public const string RS_CHARACTERISTIC_DATA_UUID = "20003c0a-82a0-4294-b234-acebc6cef5b7";

		//FS
		public const string SERVICE_FS_UUID = "0000d6e1-924b-45cd-a71b-341d960a24ae";
		public const string FS_CHARACTERISTIC_USER_OPERATION_EVENT = "1000d6e1-924b-45cd-a71b-341d960a24ae";
		public const string FS_CHARACTERISTIC_DATA_UUID = "2000d6e1-924b-45cd-a71b-341d960a24ae";

		//FS41
		public const string SERVICE_FS41_UUID = "0000469c-36ec-4019-8a6a-88630322baa6";
		public const string FS41_CHARACTERISTIC_USER_OPERATION_EVENT = "1000469c-36ec-4019-8a6a-88630322baa6";
		public const string FS41_CHARACTERISTIC_DATA_UUID = "2000469c-36ec-4019-8a6a-88630322baa6";
		// SELNODOR COMMON UPDATE
		public const string SERVICE_SELNODOR_COMMON_UPDATE_UUID = "82337f5f-7ddb-4025-9250-3887260bd4fe";
		public const string CHARACTERISTIC_SELNODOR_OTA_CONTROL_UUID = "75d368d7-0368-436b-bbd8-75bceb932db5";
		public const string CHARACTERISTIC_SELNODOR_OTA_DATA_UUID = "b2835d99-316a-47e8-b80d-f50ded20c54a";
		public const string CHARACTERISTIC_SELNODOR_SEGMENT_POINTER_UUID = "db508d2f-548a-4231-9f85-50d6cd6a9836";

		// PUSEUD SERIAL
		public const string SERVICE_PUSEUD_SERIAL_UUID = "0000d505-1623-455e-9c02-07c04640b377";
		public const string CHARACTERISTIC_RX_BUFFER_UUID = "1000d505-1623-455e-9c02-07c04640b377";
		public const string CHARACTERISTIC_TX_BUFFER_UUID = "2000d505-1623-455e-9c02-07c04640b377";

		// BLE MODULE OTA
		public const string SERVICE_BLE_MODULE_OTA_UUID = "1d14d6ee-fd63-4fa1-bfa4-8f47b42119f0";
		public const string CHARACTERISTIC_MODULE_OTA_CONTROL_UUID = "f7bf3564-fb6d-4e53-88a4-5e37e0326063";
		public const string CHARACTERISTIC_MODULE_OTA_DATA_UUID = "984227f3-34fc-4045-a5d0-2c581f81a153";

		//Common
		public const string DESCRIPTOR_CLIENT_CONFIG_UUID = "00002902-0000-1000-8000-00805f9b34fb";
	
		//CT
		// RibbonStripper SERVICE
		public const string RIBBON_STRIPPER_SERVICE_UUID = "00003c0a-82a0-4294-b234-acebc6cef5b7";
		// Cleaver SERVICE
		public const string CLEAVER_SERVICE_UUID = "000031b3-3f5c-4990-a64d-e2dff34464ac";
		public const string CT_CHARACTERISTIC_DATA_UUID = "200031b3-3f5c-4990-a64d-e2dff34464ac";
		public const string CT_CHARACTERISTIC_CUTTED_EVENT = "100031b3-3f5c-4990-a64d-e2dff34464ac";
		public const string CT_CHARACTERISTIC_COUNTER_COMMAND_UUID = "300031b3-3f5c-4990-a64d-e2dff34464ac";
		public const string CT_CHARACTERISTIC_COUNTER_UUID = "400031b3-3f5c-4990-a64d-e2dff34464ac";
		// PC Serial Service
		public const string FS_CHARACTERISTIC_RX_BUFFER_UUID = "1000b559-d71f-4bae-889c-e85c8e9e3693";
		public const string FS_CHARACTERISTIC_TX_BUFFER_UUID = "2000b559-d71f-4bae-889c-e85c8e9e3693";
		public const string FS_BINARY_TRANSFER_SERVICE_UUID = "0000b559-d71f-4bae-889c-e85c8e9e3693";

		/// <summary>
		/// Delegate types for the writable characteristics; the matching Execute* fields below hold
		/// the code that performs each write.
		/// </summary>
		public delegate void DeleteBonding(int value = 1);
		public delegate void WriteDeviceNickname(string name);
		public delegate void WriteSelnodorOTAControl(ushort value);
		public delegate void WriteSelnodorOTAData(ushort[] value);
		public delegate void WriteSelnodorOTASegmentPointer(ushort value);
		public delegate void WriteRxBuffer(ushort[] value);
		public delegate void WriteModuleOTAControl(ushort value);
		public delegate void WriteModuleOTAData(ushort[] value);

		public const int NICK_NAME_MAX_LENGTH = 8;
		public const int SERIAL_NO_MAX_LENGTH = 6;
		public const int UP_DATE_NICK_NAME_TIME_OUT = 5 * 1000;
		
		public string ModelName;

		//generic access
		public string Address;
		public string DeviceName;
		public ushort Appearance;

		//device informatio
		public string ManufacturerName;
		public string ModelNumber;
		public string SerialNumber;
		public string FirmwareRevision;
		public string SoftwareRevision;

		//battery
		public ushort BatteryLevel;

		//SELNODOR COMMON
		public DeleteBonding ExecuteDeleteBonding;
		public string DeviceNickName;
		/// <summary>
		/// Execute* fields are null until a caller assigns them, and invoking one that is still
		/// null throws NullReferenceException.
		/// </summary>
		public WriteDeviceNickname ExecuteWriteDeviceNickname;
		public byte[] CommonServiceDataAtOnce;
		public byte[] RSServiceDataAtOnce;

		// SELNODOR COMMON UPDATE
		public WriteSelnodorOTAControl ExecuteWriteOTAControl;
		public WriteSelnodorOTAData ExecuteWriteOTAData;
		public uint SelnodorOTASegmentPointer;
		public WriteSelnodorOTASegmentPointer ExecuteWriteSelnodorOTASegmentPointer;

		//Pseudo SErial Buffer
		public WriteRxBuffer ExecuteWriteRxBuffer;
		public ushort[] TxBuffer;

		// BLE MODULE OTA
		public WriteModuleOTAData ExecuteWriteModuleOTAControl;
		public WriteModuleOTAData ExecuteWriteModuleOTAData;

		public void ReceiveErrorEvent(ushort value)
		{
		}

		public void ReceiveBondingTerminationEvent(short value)
		{
		}

		public void ReceiveHeatComplete(short value)
		{
		}

		public void ReceiveTxBuffer(ushort[] value)
		{
		}


		//type: 0
		public short AmbientTemperature;
		public ushort PowerOffTime;

		//type: 1
		public uint StripCount;
		public uint TotalStripCount;
		public ushort HeaterTemperature;
		public ushort HeaterStatus;
		public ushort LidStatus;
		public ushort Thickness;
		public ulong ShippmentDate;
		public ushort BuzzerVolume;
		/// <summary>
		/// Derived from BuzzerVolume and has no setter: any volume above 0 reads as enabled, so the
		/// buzzer counts as off only when the volume is 0.
		/// </summary>
		public bool BuzzerEnable
		{
			get
			{
				return (this.BuzzerVolume > 0) ? true : false;
			}
		}
		/// <summary>
		/// Raw buzzer byte. ParseBuzzerFlags splits bits 7 to 1 into Reserved and the six At/When
		/// flags below, and UpdateBuzzerFlags writes the six flags back into it.
		/// </summary>
		public byte BuzzerFlags;
		public bool Reserved;
		public bool AtPowerOn;
		public bool AtPowerOff;
		public bool AtEndOfHeating;
		public bool WhenTheAutoShutdownFunction;
		public bool WhenBatteryChargeFunctionStart;
		public bool WhenBatteryChargeFunctionEnd;
		public ushort EcoMode;
		public ushort HeatTempuratureLevel;
		public ushort PreHeatTempuratureLevel;
		public ushort RegularCompleteTime;
		public uint BladeWarning;
		public ushort BatteryWarningThershold;
		public ushort HeatTimeExtension;

		//type: 2
		public uint ArcCount;
		public uint TotalCount;
		public ushort PrevMaintainenceYear;
		public int PrevMaintainenceMonth;
		public int PrevMaintainenceDay;
		public ushort NextMaintainenceYear;
		public int NextMaintainenceMonth;
		public int NextMaintainenceDay;

		//type: 3
		public int NumberOfPairedRS;
		/// <summary>
		/// These four are filled from bytes 16 to 19 of the ParseFSData buffer, after the
		/// maintenance dates.
		/// </summary>
		public int NumberOfPairedCT;
		public int Mask;
		public int Dummy2;

		public int IsLocked;
		public int Duration;
		public bool IsActive;
		public bool IsBonded;
		public string ServiceClassUUID;
		public string MacAddress;
		public string Password;
		public string LimitDate;
		public string EffectiveTime;
		public string LockData;

		//type: 4
		public ushort RotationPositionOfBlade;
		public ushort HeightPositionOfBlade;
		public ushort CountsAtNowPostion;
		public ushort CleaveCountLimit;
		public ushort BatteryWarningLimit;
		public ushort MotorState;
		public ushort DummyCT;

		public bool IsPositionChange;
		public bool IsHeightChange;
		public bool IsReplacement;
		public bool IsIncorrectBladePosition;

		/// <summary>
		/// Reads a signed 16-bit temperature from bytes 0–1 and an unsigned 16-bit power-off time
		/// from bytes 2–3, in BitConverter's host byte order. A null buffer changes nothing, and a
		/// 2- or 3-byte buffer sets only the temperature. On a little-endian host, bytes E8 FF give
		/// -24.
		/// </summary>
		public void ParseCommonData(byte[] value)
		{
			if (value == null)
			{
				return;
			}
			// "1 < Length" means index 1 exists; each length test in these parsers checks the
			// highest index its field reads.
			if (1 < value.Length)
			{
				this.AmbientTemperature = BitConverter.ToInt16(new byte[] { value[0], value[1] }, 0);
			}
			if (3 < value.Length)
			{
				this.PowerOffTime = BitConverter.ToUInt16(new byte[] { value[2], value[3] }, 0);
			}
		}

		/// <summary>
		/// Decodes a buffer of up to 20 bytes: two 32-bit values at 0–3 and 4–7, a 16-bit heater
		/// temperature at 8–9, then one byte per field from 10 to 19. Single bytes widen to ushort
		/// without sign, so 0xFF becomes 255. Bytes past index 19 are ignored, and a shorter buffer
		/// updates only the fields it fully covers.
		/// </summary>
		public void ParseRSData(byte[] value)
		{
			if (value == null) {
				return;
			}
			if (3 < value.Length) {
				StripCount = BitConverter.ToUInt32(new byte[] { value[0], value[1], value[2], value[3] }, 0);
			}
			if (7 < value.Length) {
				BladeWarning = BitConverter.ToUInt32(new byte[] { value[4], value[5], value[6], value[7] }, 0);
			}
			if (9 < value.Length) {
				HeaterTemperature = BitConverter.ToUInt16(new byte[] { value[8], value[9] }, 0);
			}
			if (10 < value.Length) {
				this.HeaterStatus = value[10];
			}
			if (11 < value.Length) {
				LidStatus = value[11];
			}
			if (12 < value.Length) {
				BatteryWarningThershold = value[12];
			}
			if (13 < value.Length) {
				BuzzerVolume = value[13];
			}
			if (14 < value.Length) {
				BuzzerFlags = value[14];
				// BuzzerFlags is stored before being split, so after this call the raw byte and
				// the bool flags agree.
				ParseBuzzerFlags(BuzzerFlags);
			}
			if (15 < value.Length) {
				EcoMode = value[15];
			}
			if (16 < value.Length) {
				HeatTempuratureLevel = value[16];
			}
			if (17 < value.Length) {
				PreHeatTempuratureLevel = value[17];
			}
			if (18 < value.Length) {
				HeatTimeExtension = value[18];
			}
			if (19 < value.Length) {
				RegularCompleteTime = value[19];
			}
		}

		/// <summary>
		/// Decodes arc and total counts from bytes 0–3 and 4–7, then the previous maintenance date
		/// (16-bit year at 8–9, month at 10, day at 11), the next date in the same layout at 12–15,
		/// and four single-byte fields at 16–19. Month and day are copied as they come, so byte
		/// 0x0D yields month 13.
		/// </summary>
		public void ParseFSData(byte[] value)
		{
			if (value == null) {
				return;
			}
			if (3 < value.Length) {
				ArcCount = BitConverter.ToUInt32(new byte[] { value[0], value[1], value[2], value[3] }, 0);
			}
			if (7 < value.Length) {
				TotalCount = BitConverter.ToUInt32(new byte[] { value[4], value[5], value[6], value[7] }, 0);
			}
			if (9 < value.Length) {
				PrevMaintainenceYear = BitConverter.ToUInt16(new byte[] { value[8], value[9] }, 0);
			}
			if (10 < value.Length) {
				PrevMaintainenceMonth = value[10];
			}
			if (11 < value.Length) {
				PrevMaintainenceDay = value[11];
			}
			if (13 < value.Length) {
				NextMaintainenceYear = BitConverter.ToUInt16(new byte[] { value[12], value[13] }, 0);
			}
			if (14 < value.Length) {
				NextMaintainenceMonth = value[14];
			}
			if (15 < value.Length) {
				NextMaintainenceDay = value[15];
			}
			if (16 < value.Length) {
				NumberOfPairedRS = value[16];
			}
			if (17 < value.Length) {
				NumberOfPairedCT = value[17];
			}
			if (18 < value.Length) {
				Mask = value[18];
			}
			if (19 < value.Length) {
				Dummy2 = value[19];
			}
		}

		/// <summary>
		/// Decodes eight 16-bit values from bytes 0–15 and four flags from bytes 16–19.
		/// BatteryLevel is also set here, although it is declared with the battery service fields.
		/// Each flag is true for any nonzero byte, because BitConverter.ToBoolean tests only for
		/// zero.
		/// </summary>
		public void ParseCTData(byte[] value)
		{
			if (value == null){ return;}

			if (1 < value.Length){
				RotationPositionOfBlade = BitConverter.ToUInt16 (new byte[] { value [0], value [1] }, 0);
			}

			if (3 < value.Length){
				HeightPositionOfBlade = BitConverter.ToUInt16 (new byte[] { value [2], value [3] }, 0);
			}

			// Bit 15 of bytes 4–5 is dropped and the low 15 bits are kept, so a raw 0x8005 gives a
			// count of 5.
			if (5 < value.Length){
				ushort tmp = BitConverter.ToUInt16(new byte[] { value[4], value[5] }, 0);
				CountsAtNowPostion = (ushort)(tmp & 0x7FFF);
			}

			if (7 < value.Length){
				BatteryLevel = BitConverter.ToUInt16(new byte[] { value[6], value[7] }, 0);
			}

			if (9 < value.Length){
				CleaveCountLimit = BitConverter.ToUInt16 (new byte[] { value [8], value [9] }, 0);
			}

			if (11 < value.Length){
				BatteryWarningLimit = BitConverter.ToUInt16 (new byte[] { value [10], value [11] }, 0);
			}

			if (13 < value.Length){
				MotorState = BitConverter.ToUInt16 (new byte[] { value [12], value [13] }, 0);
			}

			if (15 < value.Length){
				DummyCT = BitConverter.ToUInt16 (new byte[] { value [14], value [15] }, 0);
			}

			if (16 < value.Length){
				IsPositionChange = BitConverter.ToBoolean (new byte[] { value [16] }, 0);
			}

			if (17 < value.Length){
				IsHeightChange = BitConverter.ToBoolean (new byte[] { value [17] }, 0);
			}

			if (18 < value.Length){
				IsReplacement = BitConverter.ToBoolean (new byte[] { value [18] }, 0);
			}

			if (19 < value.Length){
				IsIncorrectBladePosition = BitConverter.ToBoolean (new byte[] { value [19] }, 0);
			}
		}

		/// <summary>
		/// Reads bit n by shifting the byte right n places and keeping the lowest bit, for bits 7
		/// down to 1; bit 0 is not read. Example: 0x50 (0101 0000) sets AtPowerOn (bit 6) and
		/// AtEndOfHeating (bit 4) and clears the others.
		/// </summary>
		public void ParseBuzzerFlags(byte value)
		{
			//bit7ÇÕÉäÉUÅ[ÉuÅ°çlë∂â€èä
			//0000000 0 : ÉäÉUÅ[ÉuÅ°
			byte bitmask = (byte)(value >> 7);
			// Bit 7 goes to Reserved. Each flag below is overwritten on every call, so flags whose
			// bit is 0 become false.
			Reserved = (bitmask & 0x01) == 0x01 ? true : false;

			//bit6 : ìdçêìÆçÏâπ
			//0000000 0 : ìdçêìÆçÏâπóL
			bitmask = (byte)(value >> 6);
			this.AtPowerOn = (bitmask & 0x01) == 0x01 ? true : false;

			//bit5 : ìdç¿óéâπ
			//0000000 0 : ìdç¿óéâπóL
			bitmask = (byte)(value >> 5);
			AtPowerOff = (bitmask & 0x01) == 0x01 ? true : false;

			//bit4 : â€ì°â…â…ìôåäço
			//0000000 0 : ÉuÉUÅ[ÉÄÉMêßå‰â€ì°â…â…ìôåäçoóL
			bitmask = (byte)(value >> 4);
			AtEndOfHeating = (bitmask & 0x01) == 0x01 ? true : false;

			//bit3 : Ç»Ç®ÇµÇƒÛÛÛÛ
			//0000000 0 : Ç»Ç®ÇµÇƒÛÛÛÛóL
			bitmask = (byte)(value >> 3);
			WhenTheAutoShutdownFunction = (bitmask & 0x01) == 0x01 ? true : false;
			
			//bit2 : ÉoÉbÉeÉäÅ[ìdóÕìôíÜâ€ì°äJén
			//0000000 0 : ÉoÉbÉeÉäÅ[ìdóÕìôíÜâ€ì°äJénóL
			bitmask = (byte)(value >> 2);
			WhenBatteryChargeFunctionStart = (bitmask & 0x01) == 0x01 ? true : false;

			//bit1 : ÉoÉbÉeÉäÅ[ìdóÕìôíÜâ€ì°èIóπ
			//0000000 0 : ÉoÉbÉeÉäÅ[ìdóÕìôíÜâ€ì°èIóπóL
			bitmask = (byte)(value >> 1);
			WhenBatteryChargeFunctionEnd = (bitmask & 0x01) == 0x01 ? true : false;
		}

		/// <summary>
		/// Rebuilds BuzzerFlags from the bool fields, starting from the current byte so that bits
		/// not assigned here keep their value. Each flag goes to the bit that ParseBuzzerFlags reads it
		/// from. SetBit and UnsetBit return the new byte, so only
		/// calls whose result is assigned back to flags have any effect.
		/// </summary>
		public void UpdateBuzzerFlags()
		{
			// Works on a local copy, since byte is a value type; BuzzerFlags itself changes only
			// at the final assignment.
			var flags = this.BuzzerFlags;
			flags.UnsetBit(0);
			// Example: with BuzzerFlags 0x00 and only AtPowerOn and AtEndOfHeating true, the
			// result is 0x50, which ParseBuzzerFlags reads back into the same two flags.
			if (AtPowerOn){
				flags = flags.SetBit(6);
			}else{
				flags = flags.UnsetBit(6);
			}
			if (AtPowerOff){
				flags = flags.SetBit(5);
			}else{
				flags = flags.UnsetBit(5);
			}
			if (AtEndOfHeating){
				flags = flags.SetBit(4);
			}else{
				flags = flags.UnsetBit(4);
			}
			if (WhenTheAutoShutdownFunction){
				flags = flags.SetBit(3);
			}else{
				flags = flags.UnsetBit(3);
			}
			if (WhenBatteryChargeFunctionStart){
				flags = flags.SetBit(2);
			}else{
				flags = flags.UnsetBit(2);
			}
			if (WhenBatteryChargeFunctionEnd){
				flags = flags.SetBit(1);
			}else{
				flags = flags.UnsetBit(1);
			}
			flags.UnsetBit(7);
			BuzzerFlags = flags;
		}

		/// <summary>
		/// Reads the first seven characters as digits in bit order 7 down to 1: index 0 sets
		/// Reserved, index 1 sets AtPowerOn, and so on up to index 6 for
		/// WhenBatteryChargeFunctionEnd. Only the digit 1 gives true, so "0110000" turns on
		/// AtPowerOn and AtPowerOff. BuzzerFlags is not touched, so UpdateBuzzerFlags has to run
		/// before the byte reflects the new flags.
		/// </summary>
		public void UpdateBuzzerSetting(string settingString)
		{
			// Failures stop partway through. A string shorter than seven characters makes
			// Substring throw ArgumentOutOfRangeException, and a non-digit makes int.Parse throw
			// FormatException. Flags set before the failing position keep their new values.
			var Reserved_Value = settingString.Substring(0, 1);
			Reserved = int.Parse(Reserved_Value) == 1 ? true : false;

			var AtPowerOn_Value = settingString.Substring(1, 1);
			AtPowerOn = int.Parse(AtPowerOn_Value) == 1 ? true : false;

			var AtPowerOff_Value = settingString.Substring(2, 1);
			AtPowerOff = int.Parse(AtPowerOff_Value) == 1 ? true : false;

			var AtEndOfHeating_Value = settingString.Substring(3, 1);
			AtEndOfHeating = int.Parse(AtEndOfHeating_Value) == 1 ? true : false;

			var WhenTheAutoShutdownFunction_Value = settingString.Substring(4, 1);
			WhenTheAutoShutdownFunction = int.Parse(WhenTheAutoShutdownFunction_Value) == 1 ? true : false;

			var WhenBatteryChargeFunctionStart_Value = settingString.Substring(5, 1);
			WhenBatteryChargeFunctionStart = int.Parse(WhenBatteryChargeFunctionStart_Value) == 1 ? true : false;

			var WhenBatteryChargeFunctionEnd_Value = settingString.Substring(6, 1);
			WhenBatteryChargeFunctionEnd = int.Parse(WhenBatteryChargeFunctionEnd_Value) == 1 ? true : false;
		}

		/// <summary>
		/// Works like ParseCommonData, but the buffer must be exactly four bytes; null or any other
		/// length leaves both fields unchanged. The power-off time is read as signed and cast to
		/// UInt16, which in the default unchecked context keeps the same 16 bits, so FF FF gives
		/// 65535.
		/// </summary>
		public void ParseCommonServericeDataAtOne(byte[]  data)
		{
			if(data == null || data.Length != 4){
				return;
			}
			AmbientTemperature = BitConverter.ToInt16 (new Byte[] { data [0], data [1] }, 0);
			PowerOffTime = (UInt16)BitConverter.ToInt16 (new Byte[] { data [2], data [3] }, 0);
		}
	}
}
