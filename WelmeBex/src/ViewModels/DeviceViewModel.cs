/*
 * Wraps one RibbonStrippers device and its Firmware for a list item and raises a change
 * notification when its Selected flag changes; DeviceType is always 1.
 */
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels
{
	public class DeviceViewModel : BaseViewModel
	{

		public RibbonStrippers Device{get;set;}
		public ushort DeviceType { get { return 1; } }

		bool _selected;
		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				if (_selected != value)
				{
					_selected = value;
					PushPropertyChanged("Selected");
				}
			}
		}

		public Firmware Firmware{get;set;}

	}
}
