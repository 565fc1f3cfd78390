/*
 * Makes the label of the selected height position bold. Each of the three parameters returns Bold
 * only when the bound HeightPositionState equals its own position, and None otherwise.
 */
using System;
using System.Globalization;
using WelmeBex.Utils;
using Xamarin.Forms;

namespace WelmeBex.Converter
{
	class FontAttributeDisplayConverter : IValueConverter
	{
		public string _type;

		public const string HeightPositionHight = "HeightPositionHight";
		public const string HeightPositionMiddle = "HeightPositionMiddle";
		public const string HeightPositionLow = "HeightPositionLow";


		public FontAttributeDisplayConverter()
		{
		}

		public FontAttributeDisplayConverter(string type)
		{
			_type = type;
		}

		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
		    if (parameter == null)
			{
				parameter = _type;
			}

		    var attribute = FontAttributes.None;
            // A non-string or unmatched parameter still gives FontAttributes.None, not the raw
            // value.
            if (parameter != null && parameter is string)
            {
				if (parameter.Equals(HeightPositionHight))
				{
					// The value is unboxed straight to the enum, so a null value or one of another
					// type throws.
					var item = (Constants.HeightPositionState)value;
					if (item == Constants.HeightPositionState.High)
					{
						return FontAttributes.Bold;
					}
				}
				else if (parameter.Equals(HeightPositionMiddle))
				{
					var item = (Constants.HeightPositionState)value;
					if (item == Constants.HeightPositionState.Middle)
					{
						return FontAttributes.Bold;
					}
				}
				else if (parameter.Equals(HeightPositionLow))
				{
					var item = (Constants.HeightPositionState)value;
					if (item == Constants.HeightPositionState.Low)
					{
						return FontAttributes.Bold;
					}
				}
			}
			return attribute;
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// One-way only.
			throw new NotImplementedException();
		}
	}
}
