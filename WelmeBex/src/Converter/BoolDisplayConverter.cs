/*
 * Turns connection states, a busy flag and blade limits into booleans for bindings. Connecting is
 * negated, and TextLimited and ImgLimited are opposite tests for ColorBlade.Limited. The binding
 * parameter, or else the constructor's type, picks the rule.
 */
using System;
using System.Globalization;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using Xamarin.Forms;

namespace WelmeBex.Converter
{
    class BoolDisplayConverter : IValueConverter
    {
        public string _type;

        public const string BluetoothConnection = "BluetoothConnection";
        public const string Connecting = "Connecting";
		public const string TextLimited = "TextLimited";
		public const string ImgLimited = "ImgLimited";

		public BoolDisplayConverter()
		{
		}

		public BoolDisplayConverter(string type)
		{
			_type = type;
		}

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                parameter = _type;
            }

			// An unmatched string parameter yields false, while a non-string parameter returns the
			// value unchanged. Values are cast directly, so a value of another type throws.
			if (parameter != null && parameter is string)
			{
				bool output = false;
				if (parameter.Equals(BluetoothConnection))
				{
					var item = (Constants.ItemOrder) value;
					// True for CanConnect or Connected, and false for every other item order.
					return item == Constants.ItemOrder.CanConnect || item == Constants.ItemOrder.Connected;
				}
                else if (parameter.Equals(Connecting))
                {
                    output = !((bool)value);
                }
				else if (parameter.Equals(TextLimited))
				{
					output = !(((ColorBlade)value) == ColorBlade.Limited);
				}
				else if (parameter.Equals(ImgLimited))
				{
					output = (((ColorBlade)value) == ColorBlade.Limited);
				}
				return output;
			}
			return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // One-way only; converting back always throws.
            throw new NotImplementedException();
        }
    }
}
