/*
 * Decodes fields from Bluetooth LE scan data. Fixed byte slices become UTF-8 text, and hyphen- or
 * underscore-separated strings are split into a type and a serial. A 16-byte service UUID becomes
 * its dashed hex form, which GetDeviceType then matches against fixed service-class UUIDs.
 * GenCharacteristicHashKey hashes an address and a characteristic UUID through the platform's
 * INativeApp service. Every member is static and keeps no state.
 */
using System;
using System.Linq;
using System.Text;
using WelmeBex.Utils;
using Xamarin.Forms;

namespace WelmeBex.Bluetooth
{
	public static class BleUtil
	{
		//Parse serial_no,nick_name from byte[]
		public static string[] ParseSerialNoAndNickName(byte[] bytes)
		{
			// Bytes 0–7 are the serial number and bytes 8–15 the nickname, and any bytes past 15
			// are ignored. Shorter input gives null rather than an empty pair.
			if (bytes == null || bytes.Length < 16)
			{
				return null;
			}

            byte[] serialNoBytes = new byte[8];
			byte[] nickNameBytes = new byte[8];
			Buffer.BlockCopy(bytes, 0, serialNoBytes, 0, 8);
			Buffer.BlockCopy(bytes, 8, nickNameBytes, 0, 8);


            // Each eight-byte slice is decoded whole, so padding bytes also become characters and
            // nothing is trimmed.
            string serialNo = (serialNoBytes != null) ? Encoding.UTF8.GetString(serialNoBytes, 0, serialNoBytes.Length) : String.Empty;
			string nickName = (nickNameBytes != null) ? Encoding.UTF8.GetString(nickNameBytes, 0, nickNameBytes.Length) : String.Empty;
			return new[] { serialNo, nickName };
		}

        //Parse device UUID from byte[]
        public static string ParseDeviceUUID(byte[] bytes)
        {
            // The text is read from bytes 2–17, so at least 18 bytes are needed and the first two
            // are skipped. The slice is decoded as UTF-8 text, not hex-encoded as ParseServiceUUID
            // does.
            if (bytes == null || bytes.Length < 18)
            {
                return null;
            }

			byte[] uuidBytes = new byte[16];
            Buffer.BlockCopy(bytes, 2, uuidBytes, 0, 16);

            if (uuidBytes == null) return String.Empty;
            return Encoding.UTF8.GetString(uuidBytes, 0, uuidBytes.Length);
        }

		//Parse machine type No and serial_no from "Manufacturer Specific"
		public static string[] ParseMachineTypeAndSerialNo(string info)
		{
			if (String.IsNullOrEmpty(info) || info.Length < 5 || !info.Contains("-"))
			{
				return new string[]{};
			}

			// The split falls on the last hyphen, so earlier hyphens stay in the type: "AB-12-345
			// 6" gives type "AB-12" and, with spaces removed, serial "3456". If the only hyphen is
			// the first character, index 1 is used instead.
			int lastIndex = info.LastIndexOf('-') > 0 ? info.LastIndexOf('-') : 1;
			string machineType = info.Substring(0, lastIndex);
			string serialNo = info.Substring(machineType.Length + 1, info.Length - machineType.Length - 1).Replace(" ", "");
			return new[] { machineType, serialNo };
		}

        public static string[] ParseMachineTypeAndSerialNoFS(string info)
        {
            if (String.IsNullOrEmpty(info) || info.Length < 5 || !info.Contains("_"))
            {
                return new string[] { };
            }

            // As with hyphens above, the last underscore decides the split and a leading-only
            // underscore falls back to index 1, but spaces in the serial are kept here.
            int lastIndex = info.LastIndexOf('_') > 0 ? info.LastIndexOf('_') : 1;
            string machineType = info.Substring(0, lastIndex);
            // Takes the serial from just after the last underscore, so the type and serial
            // neither overlap nor leave a gap.
            string serialNo = info.Substring(machineType.Length + 1, info.Length - machineType.Length - 1);
            return new[] { machineType, serialNo };
        }

        //Parse service UUID from data
		public static string ParseServiceUUID(byte[] data)
		{
			if (data != null && data.Length == 16)
			{
				// The bytes are reversed before hex encoding, so 00 01 … 0f becomes
				// "0f0e0d0c-0b0a-0908-0706-050403020100". Any length other than exactly 16 gives
				// an empty string.
				var btStr = ByteArrayToString(data.Reverse().ToArray());

                return string.Format("{0}-{1}-{2}-{3}-{4}",
                                     btStr.Substring(0,8),
                                     btStr.Substring(8, 4),
                                     btStr.Substring(12, 4),
                                     btStr.Substring(16, 4),
                                     btStr.Substring(20, 12));
			}
			return String.Empty;
		}

		public static string ByteArrayToString(byte[] ba)
		{
			// Writes two lowercase hex digits per byte with no separator, so { 0x0A, 0xFF } gives
			// "0aff"; ba must not be null.
			StringBuilder hex = new StringBuilder(ba.Length * 2);
			foreach (byte b in ba)
				hex.AppendFormat("{0:x2}", b);
			return hex.ToString();
		}

		//Create Hash Key
		public static string GenCharacteristicHashKey(string dvAddress, string characterUUID)
		{
			string text = string.Format("{0}_{1}", dvAddress, characterUUID);
			return DependencyService.Get<INativeApp>().SHA256String(text);
		}

		public static Constants.DeviceType GetDeviceType(String serviceClassUUID)
		{
			var type = Constants.DeviceType.None;
			// Lowercasing first lets uppercase UUIDs match, but surrounding spaces still prevent a
			// match. Null, blank or unknown input stays None, and two different UUIDs both map to
			// FS.
			string sclID = (serviceClassUUID ?? String.Empty).ToLower();
			if (!String.IsNullOrEmpty(serviceClassUUID) && !String.IsNullOrWhiteSpace(serviceClassUUID))
			{
				if (sclID.Equals("00003c0a-82a0-4294-b234-acebc6cef5b7"))
				{
					type = Constants.DeviceType.RS;
				}
				else if(sclID.Equals("0000d6e1-924b-45cd-a71b-341d960a24ae") || sclID.Equals("0000469c-36ec-4019-8a6a-88630322baa6"))
				{
					type = Constants.DeviceType.FS;
				}
				else if (sclID.Equals("000031b3-3f5c-4990-a64d-e2dff34464ac"))
				{
					type = Constants.DeviceType.CT;
				}
			}
			return type;
		}
	}
}
