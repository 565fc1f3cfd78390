/*
 * Provides shared helpers: converting epoch milliseconds and date strings for display, finding day
 * and month bounds, checking e-mail and digit input, handling bits and bytes, turning splicer
 * error codes into localized text, and locating views for tutorials. Several helpers compare a
 * language name with Constants.Language members as text. Error display takes two steps:
 * GetErrorIndivFS(short) yields resource keys, and GetErrorIndivFS(List<string>) merges and
 * translates them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;
using WelmeBex.Bluetooth;
using WelmeBex.Database;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using Xamarin.Forms;

namespace WelmeBex.Utils
{
    public static class Utils
    {
        /// <summary>
        /// Accepts either a quoted local part or one that starts and ends with a letter or digit
        /// and has no two dots in a row. After @ comes either a bracketed four-number address or
        /// dotted labels, the last of which is 2 to 24 letters, digits or hyphens.
        /// </summary>
        private const string MailRegexPattern = @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";
		public const string OnlyNumberAndLetterRegex = "^[a-zA-Z0-9 ]+$";
		public const string OnlyNumberRegex = "^[0-9]+$";

		public static string ConvertDateTimeDisplayFromMilisecondsByLanguage(double miliseconds, string language)
		{
			// No time-zone conversion is made: 86400000 shows as one day after the epoch in each
			// format, and a null language throws.
			var dateTimeVariable = new DateTime(1970, 1, 1).AddMilliseconds(miliseconds);
			if (language.Equals(Constants.Language.EnglishUS.ToString()))
				return string.Format(new CultureInfo("en"), "{0:MMM dd, yyyy}", dateTimeVariable);

			if (language.Equals(Constants.Language.English.ToString()))
				return string.Format(new CultureInfo("en"), "{0:dd-MMM-yyyy}", dateTimeVariable);

			// This branch uses the current culture, and in a custom format a / stands for that
			// culture's date separator, so another character may appear.
			return string.Format("{0:yyyy/MM/dd}", dateTimeVariable);
		}

		public static string ConvertDateTimeDisplayFromMiliseconds(double miliseconds)
		{
			var dateTimeVariable = new DateTime(1970, 1, 1).AddMilliseconds(miliseconds);
			return string.Format("{0:MMM dd, yyyy}", dateTimeVariable);
		}

		public static string ConvertDateDisplayFromMiliseconds(double miliseconds)
		{
			var dateTimeVariable = new DateTime(1970, 1, 1).AddMilliseconds(miliseconds);
			return string.Format("{0:yyyy/MM/dd}", dateTimeVariable);
		}

		public static string ConvertDateEffectDisplay(string date)
		{
			if (!String.IsNullOrEmpty(date))
			{
				// Expects exactly twelve digits running from year to minute; the time is dropped
				// from the output, and any other layout throws FormatException.
				DateTime dateTimeVariable = DateTime.ParseExact(date, "yyyyMMddHHmm", CultureInfo.InvariantCulture);
				return string.Format("{0:yyyy/MM/dd}", dateTimeVariable);
			}

			return "";
		}

		public static double ConvertDateToMiliseconds(int year, int month, int day)
		{
			// Year 0 returns 0 directly, because the DateTime constructor rejects year 0.
			if (year == 0)
				return 0;
			return (new DateTime(year, month, day) - new DateTime(1970, 1, 1)).TotalMilliseconds;
		}

		public static long ConvertDateToMiliseconds(string dateStr)
		{
			// The invariant culture makes / a literal slash; any other layout throws
			// FormatException, and the cast cuts off fractional milliseconds.
			return (long)(DateTime.ParseExact(dateStr, "yyyy/MM/dd", CultureInfo.InvariantCulture) - new DateTime(1970, 1, 1)).TotalMilliseconds;
		}

		public static bool IsEmailValidation(string emailAddress, bool isMultiEmail = false)
		{
			if (isMultiEmail)
			{
				// With several addresses, every part between semicolons must match, so a trailing
				// semicolon leaves an empty part that fails the whole check.
				var emails = emailAddress.Split(';');
				if (emails.Length == 1)
					return Regex.IsMatch(emailAddress, MailRegexPattern, RegexOptions.IgnoreCase);
				else
				{
					foreach (var item in emails)
					{
						if (!Regex.IsMatch(item, MailRegexPattern, RegexOptions.IgnoreCase))
							return false;
					}
					return true;
				}
			}
			return Regex.IsMatch(emailAddress, MailRegexPattern, RegexOptions.IgnoreCase);
		}

        public static bool IsNumberValidation(string number)
        {
            // Matches only ASCII digits, at least one; an empty string fails and a null throws.
            return Regex.IsMatch(number, OnlyNumberRegex);
        }

		public static bool IsIOS
		{
			get { return Device.RuntimePlatform.Equals("iOS"); }
		}

		public static void RotateElement(VisualElement element)
		{
			Task.Run(async () =>
			{
				// Each pass spins three full turns over three seconds, then snaps back to 0 so the
				// next pass starts from the same angle; the loop stops once the element is hidden.
				while (element.IsVisible)
				{
					await element.RotateTo(360 * 3, 1000 * 3);
					await element.RotateTo(0, 0);
				}
			});
		}

		public static void SendEmail(string to, string subject, string body)
		{
			DependencyService.Get<INativeApp>().SendToMail(to, subject, body);
		}

		public static string GetMonthName(DateTime date, bool shortForm)
		{
			var result = string.Empty;
			var cultureStr = "en-US";
			bool isEnglish = true;

			var shareRef = DependencyService.Get<ISharePreference>();
			var lang = shareRef.GetValue(Constants.PREFERENCE_CONFIG_LANGUAGE, null);

			// Only a stored Japan language switches to ja-JP; with no setting or any other
			// language, en-US is kept.
			if (!string.IsNullOrEmpty(lang))
			{
				if (lang.Equals(Constants.Language.Japan.ToString()))
				{
					cultureStr = "ja-JP";
					isEnglish = false;
				}
			}

			var cultureInfo = new CultureInfo(cultureStr);

			if (shortForm)
			{
				if (isEnglish)
				{
					// The English short form is the abbreviated month, a dot and the unpadded day,
					// such as Jan.5; the Japanese form below gives 1月5日.
					result = String.Format("{0}.{1}", date.ToString("MMM", cultureInfo), date.Day);
				}
				else
				{
					result = date.ToString("M月d日", cultureInfo);
				}
			}
			else
			{
				result = date.ToString("MMMM", cultureInfo);
			}

			return result;
		}

		public static string ConvertDateTimeDisplayByLanguage(DateTime date, string language)
		{
			if (language.Equals(Constants.Language.Chinese.ToString()))
				return string.Format(new CultureInfo("zh"), "{0:MMMM dd, yyyy HH:mm:ss}", date);

			if (language.Equals(Constants.Language.Japan.ToString()))
				return string.Format(new CultureInfo("ja"), "{0:MMMM dd, yyyy HH:mm:ss}", date);
			
			return string.Format(new CultureInfo("en"), "{0:MMMM dd, yyyy HH:mm:ss}", date);
		}

		public static DateTime AbsoluteStart(this DateTime dateTime)
		{
			return dateTime.Date;
		}

		public static DateTime AbsoluteEnd(this DateTime dateTime)
		{
			var result = dateTime.AbsoluteStart();
			result = result.AddDays(1);
			// Returns one tick before the next midnight, 23:59:59.9999999 on the same day, which
			// serves as an inclusive upper bound.
			return result.AddTicks(-1);
		}

		/// <summary>
		/// Get last day of month.
		/// </summary>
		/// <param name="date">Date.</param>
		/// <returns>The end of the last day of month.</returns>
		public static DateTime GetLastDayOfMonth(this DateTime date)
		{
			// Builds year/month/last-day text parsed with the current culture, then AbsoluteEnd
			// moves it to the day's final tick; a leap-year February gets day 29 from DaysInMonth.
			var item = Convert.ToDateTime(string.Format("{0}/{1}/{2} 23:59:59", date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month)));
			return item.AbsoluteEnd();
		}

		public static DateTime ParseDateTimeToLocal(string date)
		{
			// AssumeLocal treats text without a zone as local time, so the result's Kind is Local.
			return DateTime.Parse(date, Constants.AppCultureInfo, DateTimeStyles.AssumeLocal);
		}

		public static DateTime GetEndDateOfMonth(this DateTime date)
		{
			// The text is month/day/year to suit the en-US parser: month 4 gives 4/30/<year>
			// 23:59:59, which AbsoluteEnd then moves to the final tick.
			var item = ParseDateTimeToLocal(string.Format("{0}/{1}/{2} 23:59:59", date.Month, DateTime.DaysInMonth(date.Year, date.Month), date.Year));
			return item.AbsoluteEnd();
		}

		public static DateTime GetStartDateOfMonth(this DateTime date)
		{
			var item = ParseDateTimeToLocal(string.Format("{0}/01/{1} 00:00:00", date.Month, date.Year));
			return item.AbsoluteStart();
		}

		/// <summary>
		/// Returns the byte with bit <paramref name="bit"/> (0 is the lowest) set; the byte itself is not changed.
		/// </summary>
		public static byte SetBit(this byte value, int bit)
		{
			// For example, value 1 with bit 3 gives 1 | 8 = 9. Bits 8 to 31 land outside the byte,
			// which the cast drops, so the value comes back unchanged.
			return (byte)(value | (1 << bit));
		}

		/// <summary>
		/// Returns the byte with bit <paramref name="bit"/> (0 is the lowest) cleared; the byte itself is not changed.
		/// </summary>
		public static byte UnsetBit(this byte value, int bit)
		{
			// For example, value 9 with bit 0 gives 9 & ~1 = 8; bits 8 to 31 leave the value
			// unchanged.
			return (byte)(value & ~(1 << bit));
		}

        public static byte[] GetBytes(string str)
        {
            // Copies the raw UTF-16 code units, two bytes per char in the machine's byte order,
            // with no encoding; "A" becomes 0x41, 0x00 on little-endian hardware.
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

		public static byte[] GetBytesByHex(string hex)
		{
			// Reads two hex digits per byte from even positions, then reverses the array, so
			// "0A1B" yields 0x1B, 0x0A. An odd length throws on the last Substring, and a non-hex
			// digit throws FormatException.
			return Enumerable.Range(0, hex.Length)
							 .Where(x => x % 2 == 0)
							 .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
							 .ToArray().Reverse().ToArray();
		}

		public static List<string> GetErrorIndivFS(short error)
		{
			List<string> listError = new List<string>();
			// Each set flag adds its key in the order checked below. The left and right
			// cleave-shape bits share one key, as do the two offset bits, so setting both sides
			// adds that key twice. The two cleave-angle keys stay separate for the other overload
			// to merge.
			ErrorSplicerMem errorType = (ErrorSplicerMem)error;
			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_LOSS))
				listError.Add("FERRBIT_LOSS");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_CLEAVEANGLE_L))
				listError.Add("FERRBIT_CLEAVEANGLE_L");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_CLEAVEANGLE_R))
				listError.Add("FERRBIT_CLEAVEANGLE_R");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_CLEAVESHAPE_R))
				listError.Add("FERRBIT_CLEAVESHAPE");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_CLEAVESHAPE_L))
				listError.Add("FERRBIT_CLEAVESHAPE");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_FIBERANGEL))
				listError.Add("FERRBIT_FIBERANGEL");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_OFFSET_L))
				listError.Add("FERRBIT_OFFSET");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_BUBBLE))
				listError.Add("FERRBIT_BUBBLE");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_FAT))
				listError.Add("FERRBIT_FAT");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_THIN))
				listError.Add("FERRBIT_THIN");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_TAPER))
				listError.Add("FERRBIT_TAPER");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_GAP))
				listError.Add("FERRBIT_GAP");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_SEPARATED))
				listError.Add("FERRBIT_SEPARATED");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_ARCDUST))
				listError.Add("FERRBIT_ARCDUST");

			if (errorType.HasFlag(ErrorSplicerMem.FERRBIT_OFFSET_R))
				listError.Add("FERRBIT_OFFSET");

			return listError;
		}

		public static string GetErrorIndivFS(List<string> error, CultureInfo culture = null)
		{
			bool isLRCleaveAngle = false;

			if (error == null)
				return "";

			string display = string.Empty;
			// When both cleave-angle sides are present, the right one is dropped from a new list,
			// and the caller's list is left as it was. Either side then shows under the single
			// FERRBIT_CLEAVEANGLE resource.
			if (error.Contains("FERRBIT_CLEAVEANGLE_L") && error.Contains("FERRBIT_CLEAVEANGLE_R"))
			{
				error = error.Where(x => x != "FERRBIT_CLEAVEANGLE_R").ToList();
			}

			foreach (var item in error)
			{
				if (item.Equals("FERRBIT_CLEAVEANGLE_L") || item.Equals("FERRBIT_CLEAVEANGLE_R"))
				{
					isLRCleaveAngle = true;
				}

				// A null culture lets ResourceManager use the current UI culture; no comma follows
				// any item equal to the last one.
				if (culture != null)
				{
					display += AppResources.ResourceManager.GetString(!isLRCleaveAngle ? item : "FERRBIT_CLEAVEANGLE", culture) + (item.Equals(error.Last()) ? "" : ", ");
					isLRCleaveAngle = false;
				}
				else
				{
					display += AppResources.ResourceManager.GetString(!isLRCleaveAngle ? item : "FERRBIT_CLEAVEANGLE") + (item.Equals(error.Last()) ? "" : ", ");
					isLRCleaveAngle = false;
				}
			}

			return display;
		}

		public static Point GetScreenCoordinates(VisualElement view)
		{
			var absX = view.X;
			var absY = view.Y;

			var p = view.ParentView;
			// Adds each ancestor's X and Y to the view's own: a view at (10, 5) inside a parent at
			// (20, 30) under a root at (0, 0) gives (30, 35).
			while (p != null)
			{
				absX += p.X;
				absY += p.Y;
				p = p.ParentView;
			}

			return new Point(absX, absY);
		}

		public static TutorialInformation GetTutorialInfo(VisualElement view)
		{
			var coordinate = GetScreenCoordinates(view);
			return new TutorialInformation()
			{
				X = coordinate.X,
				Y = coordinate.Y,
				Width = view.Width,
				Height = view.Height
			};
		}
    }
}
