/*
 * Maps bound states to colours for Xamarin.Forms bindings. The binding's parameter string, or else
 * the type given to the constructor, selects one branch. Most branches choose between two fixed
 * colours from a bool, while the connection and height-position branches read enum values.
 * Parameters must match the constants exactly, because string Equals is an ordinal, case-sensitive
 * comparison.
 */
using System;
using System.Globalization;
using WelmeBex.Models;
using WelmeBex.Utils;
using Xamarin.Forms;

namespace WelmeBex.Converter
{
	class ColorDisplayConverter : IValueConverter
	{
		public string _type;

		public const string BluetoothConnection = "BluetoothConnection";
		public const string UpdateFirmwareState = "UpdateFirmwareState";
		public const string Version = "Version";
		public const string Enable = "Enable";
		public const string DisplayLogMode = "DisplayLogMode";
		public const string SwitchOn = "SwitchOn";
		public const string BladeUseOverThreshold = "BladeUseOverThreshold";
		public const string IsPreheatMode = "IsPreheatMode";
		public const string Distributor = "Distributor";
		public const string BatteryWarning = "BatteryWarning";
		public const string IsError = "IsError";
		public const string FirmwareSelected = "FirmwareSelected";
		public const string HeightPositionHight = "HeightPositionHight";
		public const string HeightPositionMiddle = "HeightPositionMiddle";
		public const string HeightPositionLow = "HeightPositionLow";
		public const string IsBTConnected = "IsBTConnected";
		public const string BladePostionLimited = "BladePostionLimited";

		public ColorDisplayConverter()
		{
		}

		public ColorDisplayConverter(string type)
		{
			_type = type;
		}

		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
		    if (parameter == null)
			{
				parameter = _type;
			}

		    // A string parameter that matches no branch gives Transparent; a non-string parameter
		    // returns the value as it came.
		    if (parameter != null && parameter is string)
		    {
		        Color output = Color.Transparent;
		        // Three colours here: one for Connected, one for CanConnect, and a third for every
		        // other item order.
		        if (parameter.Equals(BluetoothConnection))
		        {
		            var item = (Constants.ItemOrder) value;
		            if (item == Constants.ItemOrder.Connected)
		            {
		                output = Color.FromHex("#03AAD6");
		            }
		            else if (item == Constants.ItemOrder.CanConnect)
		            {
		                output = Color.FromHex("#064380");
                        
                    }
		            else
		            {
		                output = Color.FromHex("#D6D6D6");
		            }
		        }
		        else if (parameter.Equals(Version))
		        {
		            // Bool branches unbox the value directly, so a null value or one of another
		            // type throws instead of falling back to a colour.
		            output = ((bool) value) ? Color.FromHex("#444444") : Color.FromHex("#FF0000");
		        }
		        else if (parameter.Equals(UpdateFirmwareState))
		        {
		            output = ((bool) value) ? Color.FromHex("#FF0000") : Color.FromHex("#03AAD6");
		        }
		        else if (parameter.Equals(Enable))
		        {
		            output = ((bool) value) ? Color.FromHex("#03AAD6") : Color.FromHex("#D6D6D6");
		        }
		        else if (parameter.Equals(DisplayLogMode))
		        {
		            output = ((bool) value) ? Color.FromHex("#064380") : Color.FromHex("#888888");
		        }
		        else if (parameter.Equals(SwitchOn))
		        {
		            output = ((bool) value) ? Color.FromHex("#444444") : Color.FromHex("#888888");
		        }
		        else if (parameter.Equals(BladeUseOverThreshold))
		        {
		            // Over the threshold gives red; otherwise plain black.
		            output = ((bool) value) ? Color.FromHex("#FF0000") : Color.Black;
		        }
		        else if (parameter.Equals(IsPreheatMode))
		        {
		            output = ((bool) value) ? Color.FromHex("#888888") : Color.FromHex("#D6D6D6");
		        }
		        else if (parameter.Equals(Distributor))
		        {
		            output = ((bool) value) ? Color.FromHex("#03AAD6") : Color.White;
		        }
		        else if (parameter.Equals(BatteryWarning))
		        {
		            // A battery warning gives red, and no warning gives a green.
		            output = ((bool) value) ? Color.FromHex("#FF0000") : Color.FromHex("#2ECC71");
		        }
		        else if (parameter.Equals(FirmwareSelected))
				{
					output = ((bool)value) ? Color.FromHex("#F2F2F2") : Color.White;
				}
				else if (parameter.Equals(IsError))
				{
					output = ((bool)value) ? Color.FromHex("#FF0000") : Color.FromHex("#000000");
				}
				else if (parameter.Equals(HeightPositionHight))
				{
					// Each of the three height-position branches highlights only when the state
					// equals its own position, so for any one state at most one of the three
					// parameters gets the highlight colour. These branches return at once instead
					// of falling through to output.
					var item = (Constants.HeightPositionState)value;
					if (item == Constants.HeightPositionState.High)
					{
						return Color.FromHex("#FAEFE7");
					}
					return Color.FromHex("#F3F3F3");
				}
				else if (parameter.Equals(HeightPositionMiddle))
				{
					var item = (Constants.HeightPositionState)value;
					if (item == Constants.HeightPositionState.Middle)
					{
						return Color.FromHex("#FAEFE7");
					}
					return Color.FromHex("#F3F3F3");
				}
				else if (parameter.Equals(HeightPositionLow))
				{
					var item = (Constants.HeightPositionState)value;
					if (item == Constants.HeightPositionState.Low)
					{
						return Color.FromHex("#FAEFE7");
					}
					return Color.FromHex("#F3F3F3");
				}
				else if (parameter.Equals(IsBTConnected))
				{
					// The last two branches also return directly. BladePostionLimited gives red
					// only for ColorBlade.Limited and black for any other blade value.
					return ((bool) value) ? Color.FromHex("#00AAD3") : Color.FromHex("#D0D0D0");
				}
				else if (parameter.Equals(BladePostionLimited))
				{
					return ((ColorBlade) value) == ColorBlade.Limited ? Color.Red : Color.Black;
				}
				return output;
		    }
		    return value;
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// Converting back is not supported and always throws.
			throw new NotImplementedException();
		}
	}
}
