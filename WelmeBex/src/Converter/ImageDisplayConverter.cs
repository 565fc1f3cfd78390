/*
 * Chooses icons for bound values. The binding's parameter string, or else the type given to the
 * constructor, picks a branch. Each branch reads the value as a bool, int or enum. Depending on
 * the branch, it returns either a FileImageSource from ImageSource.FromFile or a bare image file
 * name. Only the LanguageSelection branch reads the optional sender. A string that matches no
 * branch, and a non-string parameter, return the value unchanged.
 */
using System;
using System.Globalization;
using WelmeBex.Bluetooth;
using WelmeBex.Utils;
using Xamarin.Forms;

namespace WelmeBex.Converter
{
    class ImageDisplayConverter : IValueConverter
    {
        public string _type;
        /// <summary>
        /// In the LanguageSelection branch this must hold a boxed Constants.Language, or the
        /// unboxing there throws.
        /// </summary>
        public object _sender;

        public const string CheckboxState = "CheckboxState";
        public const string DeviceType = "DeviceType";
        public const string BluetoothConnection = "BluetoothConnection";
        public const string UpdateFirmwareState = "UpdateFirmwareState";
        public const string EcoMode = "EcoMode";
        public const string Battery = "Battery";
		public const string BladeStatus = "BladeStatus";
		public const string IsEcoMode = "IsEcoMode";
		public const string SwitchOn = "SwitchOn";
		public const string LanguageSelection = "LanguageSelection";
		public const string IsBTConnected = "IsBTConnected";
		public const string BuzzerEnable = "BuzzerEnable";
		public const string IsPreHeatMode = "IsPreHeatMode";
		public const string EnableRefreshRS = "EnableRefreshRS";
		public const string IndexState = "IndexState";
		public const string OperationSuccess = "OperationSuccess";
		public const string IsLockMode = "IsLockMode";
		public const string PairedCount = "PairedCount";
		public const string LockStatus = "LockStatus";
		public const string IsLockModeReverse = "IsLockModeReverse";
		public const string ArcCount = "ArcCount";
		public const string TotalCount = "TotalCount";
		public const string IsRS03 = "IsRS03";
		public const string IsRS0380 = "IsRS0380";

		public ImageDisplayConverter()
        {
            
        }

        /// <summary>
        /// Pass sender when the converter serves LanguageSelection; other branches ignore it.
        /// </summary>
        public ImageDisplayConverter(string type, object sender = null)
        {
            _type = type;
            _sender = sender;
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                parameter = _type;
            }

            if (parameter != null && parameter is string)
            {
                FileImageSource output = null;
                if (parameter.Equals(BluetoothConnection))
                {
                    // A null value skips this branch's return and falls through to the end, which
                    // hands the null back.
                    if (value != null)
                    {
						var item = (BLEState)value;
						// Both Connected and Discovered show the connected icon; every other state
						// shows unconnected.
						if (item == BLEState.Connected || item == BLEState.Discovered)
                        {
                            output = ImageSource.FromFile("ic_ble_connected.png") as FileImageSource;
                        }
                        else
                        {
                            output = ImageSource.FromFile("ic_ble_unconnected.png") as FileImageSource;
                        }
                        return output;
                    }
                }
                else if (parameter.Equals(DeviceType))
                {
                    // Returns a file name string rather than an image source. None and any
                    // unlisted type get the default target icon.
                    var item = (Constants.DeviceType)value;
                    string output1 = string.Empty;
                    switch (item)
                    {
                        case Constants.DeviceType.RS:
                            output1 = "icon_rs.png";
                            break;
                        case Constants.DeviceType.FS:
                            output1 = "icon_fs.png";
                            break;
                        case Constants.DeviceType.CT:
                            output1 = "icon_ct.png";
                            break;
                        default:
                            output1 = "ic_target1.png";
                            break;
                    }
                    return output1;
                }
                else if(parameter.Equals(CheckboxState))
                {
                    return ((bool)value == false) ? "check_off.png" : "check_on.png";
                }
				else if (parameter.Equals(UpdateFirmwareState))
				{
					// Only Done and InProgress have icons; any other progress returns an empty
					// file name.
					var item = (Constants.UpdateFirmwareProgress)value;
					if (item == Constants.UpdateFirmwareProgress.Done)
					{
						return "icon_done.png";
					}
					else if (item == Constants.UpdateFirmwareProgress.InProgress)
					{
						return "icon_loading.png";
					}
					else
					{
						return "";
					}

				}
				else if (parameter.Equals(Battery))
				{
					// The value is divided by 25 in decimal and rounded to a level: 37 gives 1.48,
					// level 1; 38 gives 1.52, level 2; 100 gives level 4. An integer never lands
					// on a .5 tie. Level 4, like any level outside 0–3, including one from a value
					// below -12, keeps the full icon.
					var level = (int)System.Math.Round((decimal)((int)value) / 25);
					string output1 = "icon_battery_4.png";
					switch (level)
					{
						case 0:
							output1 = "icon_battery_0.png";
							break;
						case 1:
							output1 = "icon_battery_1.png";
							break;
						case 2:
							output1 = "icon_battery_2.png";
							break;
						case 3:
							output1 = "icon_battery_3.png";
							break;
					}
					return output1;
				}

				else if (parameter.Equals(EcoMode))
				{
					// File-name counterpart of IsEcoMode below, which returns image sources for
					// the same bool.
					return ((bool)value == false) ? "eco_mode_off.png" : "eco_mode_on.png";
				}

				else if (parameter.Equals(BladeStatus))
				{
					// Only 0 shows the open blade; any other number, negative included, shows the
					// closed one.
					if((int) value == 0)
					{
						output = ImageSource.FromFile("icon_blade_open.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("icon_blade_close.png") as FileImageSource;
					}
					return output;
				}

				else if (parameter.Equals(IsEcoMode))
				{
					if ((bool)value)
					{
						output = ImageSource.FromFile("eco_mode_on.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("eco_mode_off.png") as FileImageSource;
					}
					return output;
				}

				else if (parameter.Equals(IsPreHeatMode))
				{
					// The mapping runs opposite to IsLockMode: true shows the off switch and false
					// the on switch.
					if ((bool)value)
					{
						output = ImageSource.FromFile("icon_switch_off_left.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("icon_switch_on_left.png") as FileImageSource;
					}
					return output;
				}

				else if (parameter.Equals(IsLockMode))
				{
					if ((bool)value)
					{
						output = ImageSource.FromFile("icon_switch_on_left.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("icon_switch_off_left.png") as FileImageSource;
					}
					return output;
				}

				else if (parameter.Equals(SwitchOn))
				{
					if ((bool)value)
					{
						output = ImageSource.FromFile("icon_switch_on.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("icon_switch_off.png") as FileImageSource;
					}
					return output;
				}
				else if (parameter.Equals(LanguageSelection))
				{
					// value is the current language and _sender the language this converter was
					// built for. The tick shows only when they match; otherwise the result is an
					// image source with an empty file name.
					var item = (Constants.Language)_sender;
					if ((Constants.Language)value == item)
					{
						output = ImageSource.FromFile("ic_tick.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("") as FileImageSource;
					}
					return output;
				}
				else if (parameter.Equals(IsBTConnected))
				{
					if ((bool) value)
					{
						output = ImageSource.FromFile("menu_bg_btn.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("disable_connect_btn_bg.png") as FileImageSource;
					}
					return output;
				}
				else if (parameter.Equals(BuzzerEnable))
				{
					if ((bool) value)
					{
						output = ImageSource.FromFile("icon_volume.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("mute.png") as FileImageSource;
					}
					return output;
				}
				else if (parameter.Equals(EnableRefreshRS))
				{
					if ((bool) value)
					{
						output = ImageSource.FromFile("ic_refresh_on.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("ic_refresh_off.png") as FileImageSource;
					}
					return output;
				}
				else if (parameter.Equals(IndexState))
				{
					// Returns a file name: checked only for Connected, and unchecked for any other
					// order.
					return (((Constants.ItemOrder) value) == Constants.ItemOrder.Connected) ? "check_on.png" : "check_off.png";
				}
				else if (parameter.Equals(OperationSuccess))
				{
					// Returns a file name: the done icon on true and the error icon on false.
					return (bool)value ? "icon_done.png" : "icon_errorx.png";
				}
				else if (parameter.Equals(PairedCount))
				{
					// Any positive count gives the red circle; zero or a negative count gives the
					// grey one.
					if ((int) value > 0)
					{
						output = ImageSource.FromFile("bg_circle_red.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("bg_circle_grey.png") as FileImageSource;
					}
					return output;
				}
                else if (parameter.Equals(LockStatus))
                {
                    // Any positive value shows the locked icon; zero or less shows unlocked.
                    if ((int)value > 0)
                    {
                        output = ImageSource.FromFile("icon_lock.png") as FileImageSource;
                    }
                    else
                    {
                        output = ImageSource.FromFile("icon_unlock.png") as FileImageSource;
                    }
                    return output;
                }
				else if (parameter.Equals(ArcCount))
				{
					if ((bool)value)
					{
						output = ImageSource.FromFile("icon_arc_count_green.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("icon_arc_count_grey.png") as FileImageSource;
					}
					return output;
				}
				else if (parameter.Equals(TotalCount))
				{
					if ((bool)value)
					{
						output = ImageSource.FromFile("ic_total_count.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("ic_total_count_gray.png") as FileImageSource;
					}
					return output;
				}
				else if (parameter.Equals(IsRS03))
				{
					if ((bool) value)
					{
						output = ImageSource.FromFile("icon_radio_checked.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("icon_radio_unchecked.png") as FileImageSource;
					}
					return output;
				}
				else if (parameter.Equals(IsRS0380))
				{
					// Mirrors IsRS03: true shows the unchecked radio and false the checked one, so
					// for the same flag the two branches always give opposite images.
					if ((bool) value)
					{
						output = ImageSource.FromFile("icon_radio_unchecked.png") as FileImageSource;
					}
					else
					{
						output = ImageSource.FromFile("icon_radio_checked.png") as FileImageSource;
					}
					return output;
				}
			}
            // Unmatched parameters and a null BluetoothConnection value arrive here.
            return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Converting back is not supported.
            throw new NotImplementedException();
        }
    }
}
