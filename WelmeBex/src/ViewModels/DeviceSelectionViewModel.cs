/*
 * Drives a device list screen for Bluetooth LE tools and the firmware update of the tools the user
 * selects. When the screen-appearing message arrives, it loads stored devices from the database,
 * starts a scan and reads the firmware update description. DetectedBLEDevice and
 * ConnectionStateChange then add or re-rank items as advertisements and connections come in, and
 * SortItemList keeps Devices ordered by each item's Index. Scanning runs in cycles, with
 * AutoStopScan and AutoStartScan calling ScanBle while the screen is active. A firmware update
 * walks the selected items one after another: UpdateClickHandle starts the first, callbacks from
 * the shared RsFirmwareUpdate instance report progress, failure or completion, and DidFinishUpdate
 * moves on to the next item.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WelmeBex.Utils;
using Xamarin.Forms;
using System.Linq;
using WelmeBex.Csv;
using WelmeBex.Models;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using WelmeBex.Bluetooth;
using System.Threading.Tasks;

namespace WelmeBex.ViewModels
{
	public class DeviceSelectionViewModel : TemplateViewModel, IBleListener, TopItemsModel.IBleConnectListener, IFirmwareUpdate
	{
		#region =============== PROPERTIES ===============

		/// <summary>
		/// SortItemList replaces this collection and UnSubscribe sets it to null, so members that
		/// read it after UnSubscribe find null.
		/// </summary>
		private ObservableCollection<TopItemsModel> _devices = new ObservableCollection<TopItemsModel>();
		private DeviceSelectionTextViewModel _language = new DeviceSelectionTextViewModel();
		/// <summary>
		/// Firmware update description read by LoadUpdateInformation and handed to each item model,
		/// both those already listed and those added later.
		/// </summary>
		private UpdateInformation _updateInformation;
		private Constants.DeviceType _deviceType;
		private TopViewTabModel _tabModel;
		private string _headerTextSection1;
		private Models.Update _lastUpdateInfo;
		/// <summary>
		/// Set by BackButtonClickHandle so the disappearing handler keeps the operation status
		/// shown on items when the user leaves with the back button.
		/// </summary>
		private bool backClicked = false;



		private bool _isUpdating = false;
		private int _updateDeviceIndex = 0;
		private int _updatePercent = 0;
		private string _updateMessage;
		/// <summary>
		/// Resolved once when the view model is built; scans, connection queries and listener
		/// removals go through this instance.
		/// </summary>
		private IBluetoothLE Bluetooth = DependencyService.Get<IBluetoothLE>();
		#endregion

		#region =============== METHODS ===============

		/// <summary>
		/// Detaches from the navigation messages and removes each item's Bluetooth listener before
		/// dropping the list; afterwards Devices is null, which UpdateDeviceState,
		/// ClearOperationStatus and _allowUpdateClick check for.
		/// </summary>
		public void UnSubscribe()
		{
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.DeviceSelectionAppearing.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.DeviceSelectionDisappearing.ToString());
			if (Devices != null)
			{
				for (int i = 0; i < Devices.Count; i++)
				{
					Bluetooth.RemoveListener(Devices[i].Address, Devices[i]);
				}
				Devices = null;

			}
		}

		/// <summary>
		/// Registers the screen's lifecycle handlers and adds this view model as a firmware update
		/// listener under its ScreenKey, the same key BackButtonClickHandle removes.
		/// </summary>
		public DeviceSelectionViewModel() : base()
		{
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.DeviceSelectionAppearing.ToString(), (msg) =>
			{
				_isActiveScan = true;
				NewScanGeneration();
				// Not awaited: the method returns at its 500 ms delay, so the scan starts and
				// LoadUpdateInformation runs first, and the stored items created afterwards
				// receive the freshly read update information.
				LoadDeviceFromDB();
				ScanBle(true);
				LoadUpdateInformation();
			});
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.DeviceSelectionDisappearing.ToString(), (msg) =>
			{
				if (!backClicked)
					ClearOperationStatus();
				// The stop is requested while _isActiveScan is still true; ScanBle ignores every
				// call once the flag is cleared on the next line.
				ScanBle(false);
				_isActiveScan = false;
			});
			RsFirmwareUpdate.ShareIntance.AddListener(ScreenKey.ToString(), this);
		}
		#endregion

		#region =============== VIEW PROPERTIES ===============
		public override string BackButtonTitle
		{
			get
			{
				return Localize.Resource.AppResources.UPDATE_FIRMWARE;
			}
		}

		public override int GCGenerator
		{
			get
			{
				return 5;
			}
		}

		public override BaseViewModel LanguageVM
		{
			get
			{
				return _language;
			}
		}

		public override Constants.DeviceType DeviceType
		{
			get
			{
				return _deviceType;
			}
			set
			{
				if (_deviceType != value)
				{
					_deviceType = value;
					PushPropertyChanged("DeviceType");
				}
			}
		}
		public TopViewTabModel TabModel
		{
			get
			{
				return _tabModel;
			}
			set
			{
				if (_tabModel != value)
				{
					_tabModel = value;
					PushPropertyChanged("TabModel");
					// Changing the tab also changes DeviceType and the header text.
					UpdateHeader();
				}
			}
		}
		public override string HeaderTextSection1
		{
			get
			{
				return _headerTextSection1;
			}
			set
			{
				if (_headerTextSection1 != value)
				{
					_headerTextSection1 = value;
					PushPropertyChanged("HeaderTextSection1");
				}
			}
		}

		/// <summary>
		/// Returns with nothing changed when no tab is set; otherwise copies the tab's type into
		/// DeviceType and picks the matching title, leaving the header text unchanged for any type
		/// other than RS, FS or CT.
		/// </summary>
		public void UpdateHeader()
		{
			if (TabModel == null)
			{
				return;
			}

			DeviceType = TabModel.Type;
			switch (TabModel.Type)
			{
				case Constants.DeviceType.RS:
					HeaderTextSection1 = _language.TitleRS;
					break;
				case Constants.DeviceType.FS:
					HeaderTextSection1 = _language.TitleFS;
					break;
				case Constants.DeviceType.CT:
					HeaderTextSection1 = _language.TitleCT;
					break;
			}
		}

		public override void UpdateUILanguage()
		{
			base.UpdateUILanguage();
			UpdateHeader();
		}

		/// <summary>
		/// Holds the update record whose file_name UpdateClickHandle reads; until it is set, the
		/// update button does nothing.
		/// </summary>
		public void SetLastUpdateInfo(Models.Update lastUpdate)
		{
			_lastUpdateInfo = lastUpdate;
		}
		#endregion

		#region =============== OVERIDE METHODS ===============
		/// <summary>
		/// Marking the back click first keeps the disappearing handler from clearing item status;
		/// the firmware update listener registered in the constructor is removed here.
		/// </summary>
		public override void BackButtonClickHandle()
		{
			this.backClicked = true;
			base.BackButtonClickHandle();
			RsFirmwareUpdate.ShareIntance.RemoveListener(ScreenKey.ToString());
		}

		public override void UnSubscribeToMessages()
		{
			base.UnSubscribeToMessages();
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.DeviceSelectionAppearing.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.DeviceSelectionDisappearing.ToString());
		}
		#endregion

		#region =============== SCAN ===============

		private bool _isActiveScan = true;
		/// <summary>
		/// Does nothing while the screen is inactive. Starting first drops stale advertised items,
		/// then schedules an automatic stop after Constants.SCAN_TIME.
		/// </summary>
		private async void ScanBle(bool isEnable)
		{
			if (_isActiveScan == false)
			{
				return;
			}
			if (isEnable)
			{
				UpdateDeviceState();
				Bluetooth.StartLeScan(this, DeviceType);
				AutoStopScan(Constants.SCAN_TIME);
			}
			else
			{
				Bluetooth.StopLeScan(this, DeviceType);
			}
		}

		/// <summary>
		/// Walks the list backwards so RemoveAt does not shift items still to be checked. An item
		/// waiting to connect (CanConnect and not connecting) whose AddTime is more than
		/// Constants.ADVERTISE_TIMEOUT seconds old is dropped, with its listener, if it has no
		/// database record, and otherwise falls back to ExistOnDB.
		/// </summary>
		private void UpdateDeviceState()
		{
			if (Devices == null)
			{
				return;
			}
			lock (Devices)
			{
				for (int i = Devices.Count() - 1; i >= 0; i--)
				{
					if (this.Devices[i].Index == Constants.ItemOrder.CanConnect)
					{
						if (this.Devices[i].IsConnecting == false)
						{
							if (Math.Abs((DateTime.Now - this.Devices[i].AddTime).TotalSeconds) > Constants.ADVERTISE_TIMEOUT)
							{

								if (this.Devices[i].IsExistOnDB() == false)
								{
									Bluetooth.RemoveListener(Devices[i].Address, Devices[i]);
									Devices.RemoveAt(i);
								}
								else
								{
									this.Devices[i].Index = Constants.ItemOrder.ExistOnDB;
								}
							}
						}
					}

				}
			}
		}

		/// <summary>
		/// Together with AutoStartScan forms the scan cycle: once the delay check passes, scanning
		/// stops and a restart is scheduled after Constants.SCAN_REPEAT; a false result from
		/// IsScanDelayCurrent ends the cycle.
		/// </summary>
		public async void AutoStopScan(int ms)
		{

			if (!await IsScanDelayCurrent(ms))
			{
				return;
			}
			this.ScanBle(false);
			AutoStartScan(Constants.SCAN_REPEAT);
		}

		public async void AutoStartScan(int ms)
		{
			if (!await IsScanDelayCurrent(ms))
			{
				return;
			}
			this.ScanBle(true);
		}



		/// <summary>
		/// Merges stored records for the current device type into the list: RS records become
		/// RsItemModel and every other type CtItemModel. A record whose address is already listed
		/// only refreshes that item's database data; a new one is added as ExistOnDB, takes any
		/// cached device info, and is reconnected on the main thread if its link is already up.
		/// Nothing is sorted when there are no records.
		/// </summary>
		private async Task LoadDeviceFromDB()
		{
			await Task.Delay(500);
			List<RibbonStrippers> dbRS = ValviRa.Database.GetRibbonStrippers(this._deviceType);
			if (dbRS != null && dbRS.Count > 0)
			{
				foreach (RibbonStrippers item in dbRS)
				{
					TopItemsModel dv = null;
					if (_deviceType == Constants.DeviceType.RS)
					{
						dv = new RsItemModel(item);
					}
					else
					{
						dv = new CtItemModel(item);
					}

					bool isExisted = false;
					foreach (TopItemsModel d in Devices)
					{
						if (d.Address == dv.Address)
						{
							isExisted = true;
							d.SetRibbonDB(item);
							break;
						}
					}
					if (!isExisted)
					{
						dv.Index = Constants.ItemOrder.ExistOnDB;
						dv.ConnectListener = this;
						if (_deviceType == Constants.DeviceType.RS)
						{
							((RsItemModel)dv).UpdateInformation = _updateInformation;
						}
						else
						{
							((CtItemModel)dv).UpdateInformation = _updateInformation;
						}
						RibbonModel model = this.Bluetooth.GetDeviceInfo(dv.Address);
						if (model != null)
						{
							dv.SetRibbonModel(model);
						}
						if (this.Bluetooth.IsConnected(dv.Address))
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								dv.Connect(false);
							});
						}
						dv.AddTime = DateTime.Now;
						dv.ShowOperationStatusOnSelected = false;
						Devices.Add(dv);
					}
				}
				SortItemList();
			}
		}

		/// <summary>
		/// Hides both operation status flags on each item; the disappearing handler skips this
		/// after a back click.
		/// </summary>
		private void ClearOperationStatus()
		{
			if (Devices != null)
			{
				for (int i = 0; i < Devices.Count; i++)
				{
					Devices[i].ShowOperationStatusOnSelected = false;
					Devices[i].ShowOperationStatus = false;
				}
			}
		}

		/// <summary>
		/// RS reads the RS firmware folder and every other type the CT folder, then hands the
		/// result to each listed item, casting it to the model class for that type. When the file
		/// is missing, _updateInformation and the items keep what they had.
		/// </summary>
		private void LoadUpdateInformation()
		{
			switch (_deviceType)
			{
				case Constants.DeviceType.RS:
					{
						if (DependencyService.Get<IFileIO>().IsFileExisted("Firmware/RS", "UpdateInformation.xml"))
						{
							_updateInformation = (UpdateInformation)Utils.XmlParser.ReadXML(typeof(UpdateInformation), "Firmware/RS", "UpdateInformation.xml");
							for (int i = 0; i < Devices.Count; i++)
							{
								((RsItemModel)Devices[i]).UpdateInformation = _updateInformation;
							}
						}
					}
					break;
				default:
					{
						if (DependencyService.Get<IFileIO>().IsFileExisted("Firmware/CT", "UpdateInformation.xml"))
						{
							_updateInformation = (UpdateInformation)Utils.XmlParser.ReadXML(typeof(UpdateInformation), "Firmware/CT", "UpdateInformation.xml");
							for (int i = 0; i < Devices.Count; i++)
							{
								((CtItemModel)Devices[i]).UpdateInformation = _updateInformation;
							}
						}
					}
					break;
			}
		}

		#endregion

		#region =============== EVENTS ===============

		public override void HandleEvents()
		{
			base.HandleEvents();
			UpdateClick = new Command(() =>
				{
					UpdateClickHandle();
				});

			// Only a connected item can be selected or deselected; taps on other items are
			// ignored.
			ItemSelected = new Command((object obj) =>
				{
					TopItemsModel item = (TopItemsModel)obj;
					if (item.Index == Constants.ItemOrder.Connected)
					{
						item.Selected = !item.Selected;
					}
				});

			CancleClick = new Command(() =>
				{
					CancleClickHandle();
				});
		}

		#endregion

		#region ========== BLE handle ==============

		public override eNavigationMessage ScreenKey
		{
			get
			{
				return eNavigationMessage.DeviceSelection;
			}
		}

		/// <summary>
		/// Matches the advertisement to a listed item by address, creating a new item when none
		/// matches, or else refreshing the item's AddTime and device data. A device the system
		/// already reports as paired is connected if the item is bonded and passed to UnpairTask
		/// otherwise; such a new item is not added here but by ConnectionStateChange. An unpaired,
		/// unbonded device is added if new, then ranked CanConnect.
		/// </summary>
		public void DetectedBLEDevice(RibbonModel device)
		{
			TopItemsModel targetModel = null;
			foreach (TopItemsModel d in Devices)
			{
				if (d.Address == device.Address)
				{
					targetModel = d;
					break;
				}
			}
			if (targetModel == null)
			{
				if (_deviceType == Constants.DeviceType.RS)
				{
					targetModel = new RsItemModel(device);
				}
				else
				{
					targetModel = new CtItemModel(device);
				}
				targetModel.ConnectListener = this;
			}
			else
			{
				targetModel.AddTime = DateTime.Now;
				targetModel.SetRibbonModel(device);
			}
			if (Bluetooth.IsAlreadyPaired(device))
			{
				DependencyService.Get<Utils.INativeApp>().WriteLog("App_BLE", "Scan detected " + targetModel.Address + " is bonded=" + targetModel.IsBonded);
				if (targetModel.IsBonded)
				{
					targetModel.Connect(false);
				}
				else
				{
					targetModel.UnpairTask(device, false);
				}
			}
			else
			{
				if (targetModel.IsBonded == false)
				{
					// A new item is added to the list only from this unpaired branch, while its
					// Index still reads None.
					if (targetModel.Index == Constants.ItemOrder.None)
					{
						if (_deviceType == Constants.DeviceType.RS)
						{
							((RsItemModel)targetModel).UpdateInformation = _updateInformation;
						}
						else
						{
							((CtItemModel)targetModel).UpdateInformation = _updateInformation;
						}
						targetModel.AddTime = DateTime.Now;
						Devices.Add(targetModel);
						SortItemList();
					}
					if (targetModel.Index != Constants.ItemOrder.CanConnect)
					{
						targetModel.Index = Constants.ItemOrder.CanConnect;
						SortItemList();
					}
				}
			}
		}

		public void ShowRequireLocation()
		{

		}

		public void HideRequireLocation()
		{

		}
		#endregion

		#region BINDING PROPERTIES
		public ObservableCollection<TopItemsModel> Devices
		{
			get
			{
				return _devices;
			}
			set
			{
				_devices = value;
				PushPropertyChanged("Devices");
			}
		}

		public bool IsUpdating
		{
			get
			{
				return _isUpdating;
			}
			set
			{
				_isUpdating = value;
				PushPropertyChanged("IsUpdating");
			}
		}
		public ICommand UpdateClick { get; set; }
		public ICommand ItemSelected { get; set; }
		#endregion

		#region ===================== Handle TopItemModel tasks ===================

		/// <summary>
		/// Scanning is stopped before an item connects.
		/// </summary>
		public void BeforeConnection()
		{
			this.ScanBle(false);
		}

		/// <summary>
		/// Every connection change re-sorts the list, since an item's Index decides its position.
		/// </summary>
		public void ConnectionStateChange(bool isConnected, TopItemsModel model, bool isUnpair = false)
		{
			if (isConnected || isUnpair)
			{
				// An item reaching Connected or unpaired while still marked None is not
				// in the list yet, so it is added here.
				if (model.Index == Constants.ItemOrder.None)
				{
					if (model is RsItemModel)
					{
						((RsItemModel)model).UpdateInformation = _updateInformation;
					}
					else if (model is CtItemModel)
					{
						((CtItemModel)model).UpdateInformation = _updateInformation;
					}
					model.AddTime = DateTime.Now;
					Devices.Add(model);
				}
			}
			SortItemList();
		}
		#endregion
		/// <summary>
		/// Builds a new collection in Index order and assigns it, which raises a change for
		/// Devices; OrderBy is stable, so items with equal Index keep their current relative order.
		/// </summary>
		private void SortItemList()
		{
			ObservableCollection<TopItemsModel> tmp = new ObservableCollection<TopItemsModel>();
			var sortedList = Devices.OrderBy(x => x.Index);
			foreach (var s in sortedList)
			{
				tmp.Add(s);
			}
			Devices = tmp;
		}

		#region ====================================== UPDATE FIRMWARE ================================

		/// <summary>
		/// Requires a SetLastUpdateInfo record and at least one selected item. The firmware file
		/// comes from the RS folder for RS and the CT folder otherwise; if parsing fails, the popup
		/// shows the failure message and nothing starts. Otherwise IsUpdating is toggled: turning
		/// it on snapshots the selected items in list order and starts the first, with
		/// DidFinishUpdate moving through the rest; turning it off cancels.
		/// </summary>
		private async Task UpdateClickHandle()
		{
			if (_lastUpdateInfo == null || !_allowUpdateClick)
			{
				return;
			}

			byte[] data = DependencyService.Get<IFileIO>().ReadFile((DeviceType == Constants.DeviceType.RS) ? "Firmware/RS" : "Firmware/CT", _lastUpdateInfo.file_name);
			FirmwareUpdateData firmware = null;
			ParseFirmwareError error = null;
			FirmwareUpdateData.TryParseFirmwareData(data, out error, out firmware);
			if (error.Code != ParseFirmwareError.NONE || firmware == null)
			{
				MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowFirmwareUpdatePopup.ToString());
				UpdateMessage = _language.UpdateFaile;
				return;
			}

			IsUpdating = !IsUpdating;
			if (IsUpdating)
			{
				if (Devices != null)
				{
					Clear();
					MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowFirmwareUpdatePopup.ToString());
					foreach (TopItemsModel d in Devices)
					{
						if (d.Selected == true)
						{
							_listSelected.Add(d);
						}
					}
					if (_listSelected.Count > 0)
					{
						TopItemsModel target = _listSelected[0];
						if (firmware != null)
						{
							UpdateDeviceIndex = 0;
							RsFirmwareUpdate.ShareIntance.SetDeviceTarget(target);
							RsFirmwareUpdate.ShareIntance.SetFirmware(firmware);
							RsFirmwareUpdate.ShareIntance.SetDeviceType(this.DeviceType);
							RsFirmwareUpdate.ShareIntance.UpdateFirmware();
						}
					}
				}
			}
			else
			{
				CancleClickHandle(true);
			}
		}



		/// <summary>
		/// True as soon as any listed item is selected; false when the list is null, empty or has
		/// nothing selected.
		/// </summary>
		private bool _allowUpdateClick
		{
			get
			{
				bool _allow = false;
				if (this.Devices != null)
				{
					foreach (TopItemsModel d in Devices)
					{
						if (d.Selected == true)
						{
							_allow = true;
							break;
						}
					}
				}
				return _allow;
			}
		}

		public ICommand CancleClick { get; set; }
		/// <summary>
		/// Cancels in the shared updater and records a failed result for the item at the current
		/// index, which UpdateResult ignores once the index has passed the last item or the list
		/// has been cleared.
		/// </summary>
		private void CancleClickHandle(bool closePopup = true)
		{
			RsFirmwareUpdate.ShareIntance.CancelUpdateHost();
			IsUpdating = false;
			if (closePopup)
				ClosePopup();
			UpdateResult(false, _updateDeviceIndex);
		}

		/// <summary>
		/// Raises "Counting" rather than its own name, so the view's n/total label updates.
		/// </summary>
		public int UpdateDeviceIndex
		{
			get
			{
				return _updateDeviceIndex;
			}
			set
			{
				_updateDeviceIndex = value;
				PushPropertyChanged("Counting");
			}
		}

		/// <summary>
		/// Raises UpdatePercentDisplay, the text the view shows.
		/// </summary>
		private int UpdatePercent
		{
			get
			{
				return _updatePercent;
			}
			set
			{
				_updatePercent = value;
				PushPropertyChanged("UpdatePercentDisplay");
			}
		}

		public string UpdateMessage
		{
			get
			{
				return _updateMessage;
			}
			set
			{
				_updateMessage = value;
				PushPropertyChanged("UpdateMessage");
			}
		}

		public string Counting
		{
			get
			{
				// Shows a one-based position, for example index 1 of 3 selected is shown as "2/3". The
				// index passes the last tool once it is done (see DidFinishUpdate), which still shows "3/3".
				return string.Format("{0}/{1}", Math.Min(_updateDeviceIndex + 1, _listSelected.Count), _listSelected.Count);
			}
		}

		public string UpdatePercentDisplay
		{
			get
			{
				return string.Format("{0} %", _updatePercent);
			}
		}
		/// <summary>
		/// Selected items captured when an update starts; UpdateDeviceIndex points into it and
		/// Clear empties it.
		/// </summary>
		private List<TopItemsModel> _listSelected = new List<TopItemsModel>();

		/// <summary>
		/// Resets the percentage for the new item and marks it so its status shows while selected.
		/// </summary>
		public void OnStartTranfer(TopItemsModel target)
		{
			UpdatePercent = 0;
			UpdateMessage = _language.UpdateMessage;
			target.ShowOperationStatusOnSelected = true;
		}

		public void OnUpdateProgress(TopItemsModel target, int totalPart, int partIndex, int totalCount, int didSendCount)
		{
			// Integer division truncates: 250 of 1000 sent gives 25, and 999 of 1000 gives 99.
			UpdatePercent = didSendCount * 100 / totalCount;
		}

		public void OnUpdateFail(TopItemsModel target, int partIndx)
		{
			UpdateMessage = _language.UpdateFaile;
			UpdateResult(false, _updateDeviceIndex);
		}

		/// <summary>
		/// Records success for the current item, then advances the index; the next selected item
		/// becomes the target, or after the last one the popup closes and the update state is
		/// reset.
		/// </summary>
		public void DidFinishUpdate(TopItemsModel target)
		{
			UpdatePercent = 100;
			UpdateResult(true, _updateDeviceIndex);
			UpdateDeviceIndex++;
			if (UpdateDeviceIndex < _listSelected.Count)
			{
				RsFirmwareUpdate.ShareIntance.SetDeviceTarget(_listSelected[_updateDeviceIndex]);
				RsFirmwareUpdate.ShareIntance.UpdateFirmware();
			}
			else
			{
				ClosePopup();
				IsUpdating = false;
				CancleClickHandle();
			}
		}

		/// <summary>
		/// Writes the result to the item at the current index, showing its status only while it is
		/// Connected or Discovered. Calls with an index at or past the list's count, such as after
		/// the last item or after Clear, change nothing.
		/// </summary>
		private void UpdateResult(bool success, int deviceIndex)
		{
			if (deviceIndex < _listSelected.Count)
			{
				_listSelected[_updateDeviceIndex].OperationSuccess = success;
				if (_listSelected[_updateDeviceIndex].ConnectionState == BLEState.Connected || _listSelected[_updateDeviceIndex].ConnectionState == BLEState.Discovered)
				{
					_listSelected[_updateDeviceIndex].ShowOperationStatus = true;
				}
				else
				{
					_listSelected[_updateDeviceIndex].ShowOperationStatus = false;
				}
			}
		}

		/// <summary>
		/// Waits 500 ms on the main thread before closing the popup, then Clear resets the index,
		/// percentage and selection snapshot.
		/// </summary>
		private void ClosePopup()
		{
			Device.BeginInvokeOnMainThread(async () =>
				{
					await Task.Delay(500);
					MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.CloseFirmwareUpdatePopup.ToString());
					Clear();
				});
		}

		private void Clear()
		{
			UpdatePercent = 0;
			UpdateDeviceIndex = 0;
			_listSelected.Clear();
		}
		#endregion

	}
}
