/*
 * Holds app-wide values that never change at run time: preference keys, database and file names,
 * remote addresses, service UUIDs and shared enums. Utils reads PREFERENCE_CONFIG_LANGUAGE and
 * compares the stored text with Language member names, and it parses dates with AppCultureInfo.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace WelmeBex.Utils
{
    public class Constants
    {
        public const int SCAN_TIME = 3000;
        public const int SCAN_REPEAT = 1000;
        public const int ADVERTISE_TIMEOUT = 5;
        /// <summary>
        /// These are the keys and file name of the shared preference store; changing a key leaves
        /// values saved under the old key unread.
        /// </summary>
        public const string PREFERENCE_CONFIG_FILE_NAME = "system_config";
        public const string PREFERENCE_CONFIG_LANGUAGE = "language";
        public const string PREFERENCE_CONFIG_FIRMWARE = "firmware";
        public const string DB_NAME = "SELNODOR_app3.db3";
        public const string PREFERENCE_CONFIG_DATE_LANGUAGE = "date_language";
        public const string PREFERENCE_EMAIL_ADDRESS = "email_address";
        public const string PREFERENCE_EMAIL_SUBJECT = "email_subject";
        public const string PREFERENCE_LOCALE = "phone_locale";
        public const string PREFERENCE_PHONE_NUMBER_LOCAL = "phone_number_local";
        public const string PREFERENCE_DISTRIBUTOR_NAME = "distributor_name";
        public const string PREFERENCE_PHONE_NUMBER_LONG_DISTANCE = "phone_number_long_distance";
        public const string PREFERENCE_EMAIL_ADDRESS_SENDER = "email_sender";
        public const string PREFERENCE_GRAPH_DISPLAY_MODE = "graph_display_mode";
        public const string EXPORT_FOLDER = "ExportData";
        /// <summary>
        /// Message of the confirmation shown before the blade used counts of a CT are reset.
        /// </summary>
        public const string CONFIRM_ADD_MEMBER = "Would you like to reset the blade used counts?";

        public const string PlayStore = "PlayStore";
        public const string HomePage = "HomePage";
        public const string AppStore = "AppStore";
        /// <summary>
        /// The service UUIDs are held as lower-case hyphenated text, so any code that compares them
        /// as strings must match that case.
        /// </summary>
        public const string RSServiceUUID = "00003c0a-82a0-4294-b234-acebc6cef5b7";
        public const string FSServiceUUID = "0000d6e1-924b-45cd-a71b-341d960a24ae";
        public const string CTServiceUUID = "000031b3-3f5c-4990-a64d-e2dff34464ac";
        public const string FS41ServiceUUID = "0000469c-36ec-4019-8a6a-88630322baa6";

        /// <summary>
        /// RS is the first member, so default(DeviceType) and any unset field of this type read as
        /// RS, not None.
        /// </summary>
        public enum DeviceType
        {
            RS,
            CT,
            FS,
            None
        }

        /// <summary>
        /// Utils compares stored preference text with these names through ToString, so renaming a
        /// member stops matching values saved under the old name.
        /// </summary>
        public enum Language
        {
            English,
            Japan,
            Chinese,
            EnglishUS
        }

        /// <summary>
        /// None is the first member, so it is the default value.
        /// </summary>
        public enum UpdateFirmwareProgress
        {
            None,
            InProgress,
            Done
        }

        /// <summary>
        /// Each of these enums lists None first, so its default value is None.
        /// </summary>
        public enum TranslateStatus { None, Up, Down }
        public enum RotateStatus { None, Right, Left }
        public enum TutorialStatus { None, Next }
        public enum ItemOrder { None, Connected, CanConnect, ExistOnDB }
        public enum License { None, Geo }
        public enum NotifyScrollWheelChange { None, Change }

        public enum HeightPositionState
        {
            Low,
            Middle,
            High
        }

        /// <summary>
        /// Returns a new en-US CultureInfo on every read; Utils.ParseDateTimeToLocal uses it, so
        /// the text it parses is read month first, as M/d/yyyy.
        /// </summary>
        public static CultureInfo AppCultureInfo { get { return new CultureInfo("en-US"); } }

        /// <summary>
        /// Each _TMP name is the regular name with _tmp inserted before the extension, so both
        /// files can sit in one folder.
        /// </summary>
        public const string DISTRIBUTOR_FOLDER = "Distributor";
        public const string DISTRIBUTOR_FILE = "DistributorTable_UTF8.xml";
        public const string DISTRIBUTOR_FILE_TMP = "DistributorTable_UTF8_tmp.xml";
        public const string DISTRIBUTOR_VERSION_FILE = "DistributorVersion.xml";
        public const string DISTRIBUTOR_VERSION_FILE_TMP = "DistributorVersion_tmp.xml";
        /// <summary>
        /// These are relative folder paths written with forward slashes.
        /// </summary>
        public const string FIRMWARE_FOLDER = "Firmware/RS";
        public const string FIRMWARE_FOLDER_CT = "Firmware/CT";
        public const string FIRMWARE_FILE = "UpdateInformation.xml";
        public const string FIRMWARE_FILE_TMP = "UpdateInformation_tmp.xml";
        public const string VERSION_FILE_TMP = "VersionInformation_tmp.xml";

        /// <summary>
        /// The file names at the ends of these addresses equal DISTRIBUTOR_FILE,
        /// DISTRIBUTOR_VERSION_FILE and FIRMWARE_FILE.
        /// </summary>
        public const string DISTRIBUTOR_URL = "https://www.vendor.example/dev/splicers/common/Distributors/Telecom/DistributorTable_UTF8.xml";
        public const string DISTRIBUTOR_VERSION_URL = "https://www.vendor.example/dev/splicers/common/Distributors/Telecom/DistributorVersion.xml";
        public const string FIRMWARE_URL = "https://www.vendor.example/dev/splicers/Tools/RS/Update/UpdateInformation.xml";
        /// <summary>
        /// Ends with a slash, so a file name can be appended directly to build a binary's address.
        /// </summary>
        public const string BINARY_URL = "https://www.vendor.example/dev/splicers/Tools/RS/Update/Bin/";
        public const string ELNOZO_WEBSITE = "https://www.vendor.example";
        public const string VERSION_URL = "https://www.vendor.example/dev/splicers/MobileApp/SplicePlus/Version/StoreVersionInformation.xml";
        public const string TUTORIAL_CT = "TUTORIAL_CT";

        /// <summary>
        /// Follows the same layout as FIRMWARE_URL and BINARY_URL, under a CT path instead of RS;
        /// BINARY_URL_CT also ends with a slash.
        /// </summary>
        public const string FIRMWARE_URL_CT = "https://www.vendor.example/dev/splicers/Tools/CT/Update/UpdateInformation.xml";
        public const string BINARY_URL_CT = "https://www.vendor.example/dev/splicers/Tools/CT/Update/Bin/";
    }
}
