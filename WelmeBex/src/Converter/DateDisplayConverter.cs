/*
 * Converts bound values into dates and times: a parseable date string into text, a Unix timestamp
 * into local date-time text, and a time string into a TimeSpan. ConvertDate turns a string into a
 * DateTime for two-way binding. ConvertBack reverses only that case, writing the compact
 * twelve-digit form that Convert also accepts.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace WelmeBex.Converter
{
    class DateDisplayConverter : IValueConverter
    {
        public const string TimeStamp = "TimeStamp";
        public const string Date = "Date";
        public const string ConvertDate = "ConvertDate";
        public const string Time = "Time";

        private string _type;

        public DateDisplayConverter(string type)
        {
            _type = type;
        }

        public DateDisplayConverter()
        {
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                parameter = _type;
            }

            if (parameter != null && parameter is string)
            {
                if (parameter.Equals(Date))
                {
                    // Parsing uses the current culture, and the "/" in the format prints that
                    // culture's date separator.
                    var data = DateTime.Parse(value.ToString());
                    return string.Format("{0}", data.ToString("MM/dd/yyyy"));
                }
                else if (parameter.Equals(TimeStamp))
                {
                    DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                    // The value is read as whole seconds since the Unix epoch, in UTC.
                    double unixTimeStampInSeconds = double.Parse(value.ToString());
                    // 86400, for example, becomes exactly one day after the epoch in UTC, then
                    // shifted to the device's time zone; hh in the format is the 12-hour clock.
                    dtDateTime = dtDateTime.AddSeconds(unixTimeStampInSeconds).ToLocalTime();
                    return string.Format("{0}", dtDateTime.ToString("MM/dd/yyyy hh:mm"));
                }
                else if (parameter.Equals(Time))
                {
                    // Returns a TimeSpan, not text: "08:30" gives 8 hours 30 minutes.
                    return TimeSpan.Parse(value.ToString());
                }
                else if (parameter.Equals(ConvertDate))
                {
                    if (value != null)
                    {
                        DateTime date;
                        // The culture-aware parse runs first, then the fixed yyyyMMddHHmm form. If
                        // both fail, the original value falls through unchanged.
                        if(DateTime.TryParse(value.ToString(), out date)
                            || DateTime.TryParseExact(value.ToString(), "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                        {
                            return date;
                        }
                    }
                    else
                    {
                        // A null value becomes the current time, returned by the fall-through
                        // below.
                        value = DateTime.Now;
                    }
                }
            }
            return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                parameter = _type;
            }
            if (parameter != null && parameter is string && parameter.Equals(ConvertDate))
            {
                // Writes the same yyyyMMddHHmm form that the exact parse reads, so a round trip
                // keeps minutes and drops seconds.
                return string.Format("{0:yyyyMMddHHmm}",(DateTime)value);
            }
            return value;
        }
    }
}
