/*
 * Turns bound values into display text, and for a few parameters into colours. It produces
 * localized labels, model names split over two lines, formatted dates, masked passwords and
 * numbers with units. The parameter string, or else the constructor's type, picks the branch. The
 * optional second constructor argument is the entry that the IsError branch looks up. A string
 * parameter that matches no branch gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using WelmeBex.Localize;
using WelmeBex.Localize.Resource;
using WelmeBex.Utils;
using Xamarin.Forms;

namespace WelmeBex.Converter
{
	class StringDisplayConverter : IValueConverter
	{
		public string _type;
		/// <summary>
		/// Read only by IsError, as the entry to find in the bound list; when it is null that
		/// branch answers black.
		/// </summary>
		public string _value;

		public const string UpdateFirmwareState = "UpdateFirmwareState";
		public const string HeatTitle = "HeatTitle";
		public const string ModelName = "ModelName";
		public const string AuthorizedMaintainanceDate = "AuthorizedMaintainanceDate";
		public const string Date = "Date";
		public const string DateEffect = "DateEffect";
        public const string Password = "Password";
		public const string LockStatus = "LockStatus";
        public const string UpperCase = "UpperCase";
		public const string ColorValueBLEConnect = "ColorValueBLEConnect";
		public const string Decibel = "Decibel";
		public const string Degree = "Degree";
		public const string Micromet = "Micromet";
		public const string IsError = "IsError";
		public const string SingleLineError = "SingleLineError";
		public const string NoLocation = "NoLocation";

		public StringDisplayConverter()
		{
		}

		public StringDisplayConverter(string type)
		{
			_type = type;
		}

		public StringDisplayConverter(string type, string value)
		{
			_type = type;
			_value = value;
		}

		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			if (parameter == null)
			{
				parameter = _type;
			}

			if (parameter != null && parameter is string)
			{
				string output = "";
				if (parameter.Equals(UpdateFirmwareState))
				{
					output = (bool)value ? AppResources.SELECT_DEVICE_STOP : AppResources.SELECT_DEVICE_UPDATE;
				}
				else if (parameter.Equals(HeatTitle))
				{
					// Only an empty string becomes "No Title"; the value itself must not be null.
					var title = value.ToString();
					output = string.IsNullOrEmpty(title) ? "No Title" : title;
				}
				else if (parameter.Equals(ModelName))
				{
					// Dollar and hash signs are stripped before the split below; a null value
					// gives an empty string.
					output = value != null ? value.ToString().Replace("$", "").Replace("#", "") : string.Empty;
					if (!string.IsNullOrEmpty(output) && output.Length >= 2)
					{
						// Puts the first two characters on one line and the rest on the next, e.g.
						// "AB123" becomes "AB\n123". A single character is shown as is.
						output = string.Format("{0}\n{1}", output.Substring(0, 2), output.Substring(2, output.Length - 2));
					}
				}
				else if (parameter.Equals(AuthorizedMaintainanceDate))
				{
					// string.Concat turns the value into text, which is parsed as a long and
					// passed with the current app language to the Utils formatter; non-numeric
					// text throws.
					long maintenanceDate = long.Parse(string.Concat(value));
					string language = DependencyService.Get<ILocalize>().GetCurrentLanguage();
					output = Utils.Utils.ConvertDateTimeDisplayFromMilisecondsByLanguage(maintenanceDate, language);
				}
				else if (parameter.Equals(Date))
				{
					output = Utils.Utils.ConvertDateDisplayFromMiliseconds(long.Parse(string.Concat(value)));
				}
				else if (parameter.Equals(UpperCase))
				{
					output = value.ToString().ToUpper();
				}
				else if (parameter.Equals(DateEffect))
				{
					output = value != null ? Utils.Utils.ConvertDateEffectDisplay(value.ToString()) : "";
				}
                else if (parameter.Equals(Password))
                {
                    // One asterisk per character, so "abc" shows as "***"; an empty string gives
                    // an empty result.
                    string oldValue = value.ToString();

                    if (!string.IsNullOrEmpty(oldValue))
                    {
                        for (int i = 0; i < oldValue.Length; i++)
                        {
                            output += "*";
                        }
                    }
                }
                else if (parameter.Equals(LockStatus))
				{
					// Only 0 shows the unlock label; any other number shows the lock label.
					return (int)value == 0 ? AppResources.FS_INDIVIDUAL_PURPOSE_MENU_UNLOCK : AppResources.FS_INDIVIDUAL_PURPOSE_MENU_LOCK;
				}
				else if (parameter.Equals(ColorValueBLEConnect))
				{
					// Returns a Color rather than text: black when true and gray when false.
					return (bool)value ? Color.Black : Color.Gray;
				}
				else if (parameter.Equals(Decibel))
				{
					// Unit branches append to the value's text, so a null value gives the unit
					// alone, such as " dB".
					return output = value + " dB";
				}
				else if (parameter.Equals(Degree))
				{
					return output = value + "°";
				}
				else if (parameter.Equals(Micromet))
				{
					return output = value + " μm";
				}
				else if (parameter.Equals(IsError))
				{
					if (_value == null)
					{
						return Color.Black;
					}
					// The value must be a List<string>; the result is red when it contains the
					// entry given at construction.
					return ((List<string>) value).Contains(_value) ? Color.Red : Color.Black;
				}
				else if(parameter.Equals(SingleLineError))
				{
					if(value == null)
					{
						return Color.Black;
					}
					else
					{
						return ((bool)value) ? Color.Red : Color.Black;
					}
				}
				else if (parameter.Equals(NoLocation))
				{
					double number;
					if (double.TryParse(value.ToString(), out number))
					{
						// Only a value that parses to exactly 361 is replaced by "-". Other
						// numbers and unparseable text pass through unchanged, and a null value
						// throws on ToString.
						return (number == 361) ? "-" : value;
					}
					return value;
				}
				return output;
			}
			return value;
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			if (parameter == null)
			{
				parameter = _type;
			}

			if (parameter != null && parameter is string && parameter.Equals(Date))
			{
				// Only Date converts back, through Utils.ConvertDateToMiliseconds; other
				// parameters return the value as is.
				return Utils.Utils.ConvertDateToMiliseconds(value.ToString());
			}
			return value;
		}
	}
}
