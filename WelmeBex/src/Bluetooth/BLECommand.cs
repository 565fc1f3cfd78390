/*
 * Builds the text and binary messages for the device and collects the identifiers they are made
 * of. A text command has four parts, joined by CreateCommand: a one-character header for the kind
 * of request (= info, # write setting, % read setting, & action), an ID from the class that owns
 * that header, an optional parameter after "|", and CR LF. CreateDataCTCounter packs 16-bit values
 * into raw bytes instead. The same ID text can mean different things under different headers, so
 * pair each ID with the HEADER of its own class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelmeBex.Bluetooth
{ 
	public class BLECommand
	{
		/// <summary>
		/// ACK and NAK are the ASCII control characters 0x06 and 0x15, while ACK_STRING and
		/// NAK_STRING below are the spelled-out text, a different value to compare against.
		/// </summary>
		public const char ACK = '\x0006';
		public const char NAK = '\x0015';

		public const string BIT_DISABLE_STRING = "0";
		public const string BIT_ENABLE_STRING = "1";
		public const char BIT_DISABLE = '0';
		public const char BIT_ENABLE = '1';

		public const string ACK_STRING = "ACK";
		public const string NAK_STRING = "NAK";
		
		/// <summary>
		/// CR LF terminator that CreateCommand appends to every command; ParamSeparator is inserted
		/// only when a parameter is given.
		/// </summary>
		public const string CommandSubfix = "\r\n";
		public const string ParamSeparator = "|";

		public const string ELECTRICAL_IN_PROGRESS = "1";
		public const string ELECTRICAL_OK = "0";

		/// <summary>
		/// Joins header, ID, optional parameter and terminator into one string. Example:
		/// CreateCommand("#", "OF", "5") gives "#OF|5\r\n", while CreateCommand("%", "OF") gives
		/// "%OF\r\n". A null header or ID formats as an empty string.
		/// </summary>
		public static string CreateCommand(string commandHeader, string commandID, string param = null)
		{
			string command = string.Empty;
			// An empty parameter is treated like null, so a "|" is never emitted with nothing
			// after it.
			if (string.IsNullOrEmpty(param))
			{
				command = string.Format("{0}{1}{2}", commandHeader, commandID, CommandSubfix);
			}
			else
			{
				command = string.Format("{0}{1}{2}{3}{4}", commandHeader, commandID, ParamSeparator, param, CommandSubfix);
			}
			return command;
		}

		/// <summary>
		/// Packs a 16-bit command code and optional 16-bit parameters into 2 + 2n bytes, each value
		/// as two bytes in BitConverter's host order. On a little-endian host, commandEnum 3 with
		/// parameters { 0x0102 } gives 03 00 02 01. A null array and an empty array both yield just
		/// the two command bytes.
		/// </summary>
		public static byte[] CreateDataCTCounter(ushort commandEnum, ushort[] parameters = null)
		{
			byte[] command = null;
    		if(parameters == null){
				command = BitConverter.GetBytes (commandEnum);
    		}else{
    			List<byte> c = new System.Collections.Generic.List<byte>();
				c.Add (BitConverter.GetBytes(commandEnum)[0]);
				c.Add (BitConverter.GetBytes(commandEnum)[1]);

    			foreach(var p in parameters){
    				c.Add (BitConverter.GetBytes(p)[0]);
    				c.Add (BitConverter.GetBytes(p)[1]);
    			}
    			command = c.ToArray();
    		}
			return command;
		}
	}

	public abstract class GetInfoCommandID
	{
		public const string HEADER = "=";
		public const string HEATER_STATUS = "HS";
		/// <summary>
		/// HT and AT here mean heater and ambient temperature, but under "#" and "%" HT is the
		/// regular complete time and under "&amp;" AT is accept termination, so only the header
		/// tells them apart.
		/// </summary>
		public const string HEATER_TEMPERATURE = "HT";
		public const string AMBIENT_TEMPERATURE = "AT";
		public const string BALDE_GAP = "BW";

		public const string SHIPPMENT_DATE = "SD";
		public const string LID_STATUS = "LS";	


		// HeaterStatus
		// 0:Idle 1:heating
		public const int HEATER_STATUS_IDLE = 0;
		public const int HEATER_STATUS_HEATING = 1;

		public const int HEATER_TEMPARATURE_MIN = -40;
		public const int HEATER_TEMPARATURE_MAX = 250;
		public const int HEATER_TEMPARATURE_LEVEL = 100;
		
		// Thickness
		// 0:normal 1:thick
		public const int THICKNESS_NORMAL = 0;
		public const int THICKNESS_THICK = 1;

		//LidStatus
		// 0:OPEN 1:CLOSE
		public const int LID_STATUS_OPEN = 0;
		public const int LID_STATUS_CLOSE = 1;	
				
		//⇒ロック状態おｋ
		public const string LOCK_STATUS = "ISLOCKED";
		//⇒制限日時おｋ
		public const string PASS_LIMIT = "PASSLIMIT";
		//⇒ロック解除時間(®m)
		public const string UNLOCK_MIN = "UNLOCKMIN";
		
		public const string LOCK = "LOCK";
		public const string ISLOCKED = "ISLOCKED";
		public const string LOCK_DATA = "LOCKDATA";

	}

	public abstract class WriteSettingCommandID
	{
		public const string HEADER = "#";
		public const string POWER_OFF_TIME = "OF";
		public const string BUZZER_FLAG = "BF";
		public const string BUZZER_VOLUME = "BV";
		public const string HEAT_LEVEL = "HL";
		/// <summary>
		/// HH here is the preheat temperature level; under the "&amp;" header the same HH halts
		/// heating.
		/// </summary>
		public const string PREHEAT_TEMPERATURE_LEVEL = "HH";
		public const string ECO_MODE = "EC";
		public const string REGULAR_COMPLETE_TIME = "HT";
		public const string BLADE_WARNING = "WB";
		public const string BATTERY_WARNING_THRESHOLD = "WV";
		public const string HEAT_TIME_EXTENSION = "HE";
		public const string SERIAL_NO = "SR";
		public const string CHANGE_MODEL = "CM";
		public const string CHANGE_MODEL_CT = "MD";
		

		public const int POWER_OFF_TIME_DISABLE_AUTO = 0;
		public const int POWER_OFF_TIME_MIN = 1;
		public const int POWER_OFF_TIME_MAX = 10;
		
		public const int BUZZER_VOLUME_OFF = 0;
		public const int BUZZER_VOLUME_MAX = 10;

		/// <summary>
		/// Heat level has two four-value ranges, 0 to 3 and, for display, 1 to 4, offset by one.
		/// </summary>
		public const int HEAT_LEVEL_MIN = 0;
		public const int HEAT_LEVEL_MAX = 3;
		public const int HEAT_LEVEL_MIN_DISPLAY = 1;
		public const int HEAT_LEVEL_MAX_DISPLAY = 4;

		public const int PRE_HEAT_LEVEL_MIN = 0;
		public const int PRE_HEAT_LEVEL_MAX = 10;

		public const int PREHEATE = 0;
		public const int ECO = 1;

		public const int COMPLETE_TIME_RESET = 1;
		public const int COMPLETE_TIME_MAX = 60;

		public const int BLADE_WARNING_MIN = 0;
		public const int BLADE_WARNING_MAX = 300000;

		public const int BATTERY_WARNING_THRESHOLD_MIN = 0;
		public const int BATTERY_WARNING_THRESHOLD_MAX = 99;

		public const int HEAT_TIME_EXTENSION_MIN = 0;
		public const int HEAT_TIME_EXTENSION_MAX = 60;

	}

	/// <summary>
	/// Most IDs here share their text with WriteSettingCommandID, with MODE matching ECO_MODE as
	/// "EC". The strip counts and lock entries exist only in this class.
	/// </summary>
	public abstract class ReadSettingCommandID
	{
		public const string HEADER = "%";
		public const string POWER_OFF_TIME = "OF";
		public const string BUZZER_FLAG = "BF";
		public const string BUZZER_VOLUME = "BV";
		public const string HEAT_LEVEL = "HL";
		public const string PREHEAT_TEMPERATURE_LEVEL = "HH";
		public const string MODE = "EC";
		public const string REGULAR_COMPLETE_TIME = "HT";
		public const string STRIP_COUNT = "SC";
		public const string TOTAL_STRIP_COUNT = "ST";
		public const string BLADE_WARNING = "WB";
		public const string BATTERY_WARNING_THRESHOLD = "WV";
		public const string HEAT_TIME_EXTENSION = "HE";
		public const string LOCK_STATUS = "ISLOCKED";
		public const string PASS_LIMIT = "PASSLIMIT";
		public const string UNLOCK_MIN = "UNLOCKMIN";
		public const string LOCK = "LOCK";
		public const string LOCK_DATA = "LOCKDATA";


	}

	public abstract class ExecuteActionCommandID
	{
		public const string HEADER = "&";
		public const string START_HEATING = "SH";
		public const string HALT_HEATING = "HH";
		public const string POWER_OFF = "PO";
		public const string START_BUZZER = "SB";
		public const string HALT_BUZZER = "HB";
		public const string ACCEPT_TERMINATION = "AT";
		public const string CLEAR_STRIP_COUNT = "CL";
		public const string RESOTE_TO_INITIAL_SHIPPING_STATUS = "INIT";
		public const string CLEAR_ARC = "CLARCCNT";
		public const string PASS = "PASS";
		public const string NEWPASS = "NEWPASS";
		public const string PASSLIMIT = "PASSLIMIT";
		public const string UNLOCKMIN = "UNLOCKMIN";
		public const string LOCKDATA = "LOCKDATA";
		public const string LOCK = "LOCK";

		/*CT*/
		public const string BLADE_ROTATION_RIGHT  = "MS";
		public const string BLADE_ROTATION_LEFT = "MR";
		public const string LED_INSPECTION  = "CHI";
		public const string MOTOR_INSPECTION  =  "COI";
		public const string BLADE_POSITION_ADJUSTMENT = "AS";
		public const string UPDATE_BLADE_HEIGHT ="BH";


	}
}
