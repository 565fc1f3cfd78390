/*
 * Runs the lock screen for an FS device over Bluetooth LE: it reads the device's lock state, shows
 * it, and sends enable, disable, unlock, password-change and lock-time commands through
 * RsCommandApi. Navigation messages drive everything. Appearing refreshes the connection state and
 * starts a scan loop that alternates scanning and pausing, and disappearing stops it.
 * UpdateConnectionState hides the content, loads the status through GetActiveLockStatus on a
 * background task, then shows the content again. Each button command opens a
 * PasswordSettingViewModel dialog whose OnSuccess handler calls an async wrapper. That wrapper
 * turns the RsCommandApi callback into a Task and mirrors the device's answer into the bindable
 * properties.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using WelmeBex.Bluetooth;
using WelmeBex.Localize.Resource;
using WelmeBex.Utils;
using static WelmeBex.Utils.Constants;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    public class FSLockViewModel : TemplateViewModel, IBleListener
    {
		/// <summary>
		/// Stays false until the first InitData finishes. It picks the first-time path in
		/// UpdateConnectionState: a 500 ms delay and no lost-connection check.
		/// </summary>
		private bool _didInit = false;
		private IBluetoothLE Bluetooth;
		private bool _isActiveScan = true;
		/// <summary>
		/// Latch for the lost-connection case. Once set, UpdateConnectionState returns at once, and
		/// nothing in this class clears it.
		/// </summary>
		bool isCloseLockScreen;
		/// <summary>
		/// Set by the back button. After that, every API wrapper below completes with Faile and
		/// sends nothing.
		/// </summary>
		private bool _backButtonClicked;

		#region Properties
		bool _isBleConnected;
		PasswordSettingViewModel passwordSettingDialogViewModel;

        public Action<bool> DidLoadContent;
		public FSLockViewModel()
        {
			// On appearing, the state is refreshed and scanning is re-armed. _isActiveScan must be
			// true before ScanBle, which returns early otherwise.
			MessagingCenter.Subscribe<NavigationMessage>(this,eNavigationMessage.FSLockAppearing.ToString(), (msg)=> {
				UpdateConnectionState(_didInit);
				_isActiveScan = true;
				NewScanGeneration();
				ScanBle(true);
			});
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.FSLockDisAppearing.ToString(), (msg) => {
				// The scan is stopped before _isActiveScan is cleared, because ScanBle does
				// nothing once the flag is false.
				ScanBle(false);
				_isActiveScan = false;
			});
		}
		/// <summary>
		/// Resolves IBluetoothLE on first use. Starting a scan also schedules its stop, which
		/// schedules the next start, so the cycle repeats until the screen disappears.
		/// </summary>
		private async void ScanBle (bool isEnable ) {
			if (!_isActiveScan) return;
			if (Bluetooth == null)
			{
				this.Bluetooth = DependencyService.Get<IBluetoothLE>();
			}
			if (isEnable)
			{
				Bluetooth.StartLeScan(this, DeviceType.FS);
				AutoStopScan(Constants.SCAN_TIME);
			}
			else
			{
				Bluetooth.StopLeScan(this, DeviceType.FS);
			}
		}
		/// <summary>
		/// After SCAN_TIME ms the scan stops and a restart is scheduled SCAN_REPEAT ms later. The
		/// chain ends whenever the awaited IsScanDelayCurrent check yields false.
		/// </summary>
		public async void AutoStopScan(int ms)
		{
			if (!await IsScanDelayCurrent(ms))
			{
				return;
			}
			ScanBle(false);
			AutoStartScan(Constants.SCAN_REPEAT);
		}
		public async void AutoStartScan(int ms)
		{
			if (!await IsScanDelayCurrent(ms))
			{
				return;
			}
			ScanBle(true);
		}
		public void UnSubscribe()
		{
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.FSLockAppearing.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.FSLockDisAppearing.ToString());
		}


		/// <summary>
		/// Acts only on a scan hit that matches the selected device's address and that Bluetooth
		/// reports as already paired. A bonded device is reconnected, and an unbonded one goes
		/// through the unpair task.
		/// </summary>
		public void DetectedBLEDevice(RibbonModel device)
		{
			if (this.DeviceSelected != null && device.Address == this.DeviceSelected.Address && this.Bluetooth.IsAlreadyPaired(device))
			{
				DependencyService.Get<INativeApp>().WriteLog("Dev_BLE", "Scan detected " + device.Address + " is bonded=" + device.IsBonded);
				if (device.IsBonded)
				{
					DeviceSelected.Connect(false);
				}
				else
				{
					((FsItemModel)DeviceSelected).UnpairTask(device, false);
				}
			}
		}
		public override string BackButtonTitle
		{
			get { return AppResources.FS_LOCK_TITLE; }
		}
		public override void UnSubscribeToMessages()
		{
			base.UnSubscribeToMessages();
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.FSLockAppearing.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.FSLockDisAppearing.ToString());
		}
		/// <summary>
		/// The flag is set before the queue is cleared, so any wrapper called afterwards fails
		/// immediately instead of queueing a new command.
		/// </summary>
		public override void BackButtonClickHandle()
		{
			_backButtonClicked = true;
			RsCommandApi.ShareInstance.ClearCommandQueue();
			base.BackButtonClickHandle();
		}
		#endregion

		#region base class
		protected override bool IsShowHeaderTextSection3
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region override
		public override int GCGenerator
		{
			get
			{
				return 5;
			}
		}

		public override void UpdateUILanguage()
		{
			base.UpdateUILanguage();
			UpdateLocalize();
		}

		void UpdateLocalize()
		{
		}

		/// <summary>
		/// Before init, isConnected is forced to true. After init, a disconnect sends
		/// ShowLostConnection and latches isCloseLockScreen. In every other case IsShowContentView
		/// becomes false, so the loading view shows until the background task below has run
		/// InitData and shows the content again.
		/// </summary>
		protected override void UpdateConnectionState(object sender = null)
		{
			if (isCloseLockScreen)
			{
				return;
			}

			base.UpdateConnectionState(sender);

			var isConnected = false;
			if (_didInit)
			{
				isConnected = IsBleConnected;
				if (!IsBleConnected)
				{
					isCloseLockScreen = true;
					MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowLostConnection.ToString());
					return;
				}
			}
			else
			{
				isConnected = true;
			}
			IsShowContentView = !isConnected;
			// The loading work runs off the calling thread. The first run waits 500 ms before
			// reading the status, and the command queue is cleared when the link is down.
			Task.Run(async () =>
			{
				if (!this._didInit)
				{
					await Task.Delay(500);
				}
				if (!IsBleConnected)
                {
					RsCommandApi.ShareInstance.ClearCommandQueue();
				}

				await this.InitData();
				this._didInit = true;
				this.IsShowContentView = true;
			});
		}

		public override bool IsBleConnected
		{
			get
			{
				return _isBleConnected;
			}

			set
			{
				// The equality guard keeps repeated connection reports from re-raising change
				// events. IsEnableRefresh is recomputed so refresh stays enabled only while
				// connected and showing content.
				if (_isBleConnected == value)
				{
					return;
				}
				_isBleConnected = value;
				IsEnableRefresh = IsBleConnected && IsShowContentView;
				PushPropertyChanged("IsBleConnected");
				PushPropertyChanged("IsEnableRefresh");
			}
		}

		/// <summary>
		/// Without a connection this reads nothing, and the properties keep their previous values.
		/// </summary>
		async Task InitData()
		{

			if (IsBleConnected)
			{
				await GetActiveLockStatus();
			}
		}
		#endregion

		FSLockTextViewModel _language = new FSLockTextViewModel();
		public override BaseViewModel LanguageVM
		{
			get
			{
				return _language;
			}
		}

		public override void HandleEvents()
		{
			base.HandleEvents();

			// With no active lock, the dialog opens to create one, defaulting to one month from
			// now at the current time of day. With an active lock, it opens to ask for the
			// password that disables it.
			LockClicked = new Command(() =>
			{
				if (IsActive == false)
				{
					passwordSettingDialogViewModel = new PasswordSettingViewModel(true, true, true);
					DateTime date = DateTime.Now.AddMonths(1);
					TimeSpan time = DateTime.Now.TimeOfDay;
					passwordSettingDialogViewModel.EffectiveDate = date.ToString("yyyy/MM/dd");
					passwordSettingDialogViewModel.EffectiveTime = time;

					passwordSettingDialogViewModel.OnSuccess += obj =>
					{
						CreateNewLockSetting(obj);
					};
					MessagingCenter.Send(new NavigationMessage
					{
						Parameter = passwordSettingDialogViewModel
					}, eNavigationMessage.ShowPasswordLockSetting.ToString());
				}
				else
				{
					passwordSettingDialogViewModel = new PasswordSettingViewModel(true, false,false);
					passwordSettingDialogViewModel.OnSuccess += obj =>
					{
						DisableLockSetting(obj);
					};
					MessagingCenter.Send(new NavigationMessage
					{
						Parameter = passwordSettingDialogViewModel
					}, eNavigationMessage.ShowPasswordLockSetting.ToString());
				}
			});
			PasswordClicked = new Command(() =>
			{
				passwordSettingDialogViewModel = new PasswordSettingViewModel(true, true, true);
				// EffectiveDate holds the device's yyyyMMddHHmm LimitDate here. The dialog gets it in
				// the same form, which its OK check and the device command read even when the date
				// picker leaves it unchanged (a lock that takes effect today).
				DateTime date = DateTime.ParseExact(EffectiveDate, "yyyyMMddHHmm", CultureInfo.InvariantCulture);
				// ParseExact requires EffectiveDate in yyyyMMddHHmm form, as GetActiveLockStatus
				// stores it from LimitDate. Any other form throws here.
				passwordSettingDialogViewModel.EffectiveDate = string.Format("{0:yyyyMMddHHmm}", date);
				passwordSettingDialogViewModel.SetLockTimeSelected(lockTimeIndex);
				// TimeSpan.Parse reads the "HH:mm" text kept in EffectiveTime, for example "08:30"
				// becomes 8 h 30 min.
				passwordSettingDialogViewModel.EffectiveTime = TimeSpan.Parse(EffectiveTime);
				passwordSettingDialogViewModel.OnSuccess += obj =>
				{
					ChangePasswordLock(obj);
				};
				MessagingCenter.Send(new NavigationMessage
				{
					Parameter = passwordSettingDialogViewModel
				}, eNavigationMessage.ShowPasswordLockSetting.ToString());
			});
			LockTimeClicked = new Command(() =>
			{
				passwordSettingDialogViewModel = new PasswordSettingViewModel(true, false, true);
				passwordSettingDialogViewModel.SetLockTimeSelected(lockTimeIndex);
				passwordSettingDialogViewModel.OnSuccess += obj =>
				{
					ChangeLockTime(obj);
					// ChangeLockTime is async void, so it returns at its first await. This line
					// clears the field right after the command is sent, while the handler's own vm
					// reference keeps the dialog reachable.
					passwordSettingDialogViewModel = null;
				};
				MessagingCenter.Send(new NavigationMessage
				{
					Parameter = passwordSettingDialogViewModel
				}, eNavigationMessage.ShowPasswordLockSetting.ToString());
			});
			RefreshCommandClick = new Command(() =>
			{
				RefreshCommandClickHandle();
			});
		}

		public override eNavigationMessage ScreenKey
		{
			get { return eNavigationMessage.FSLockScreen; }
		}

		#region Properties
		public System.Windows.Input.ICommand LockClicked { get; set; }
		public System.Windows.Input.ICommand PasswordClicked { get; set; }
		public System.Windows.Input.ICommand LockTimeClicked { get; set; }
		public System.Windows.Input.ICommand RefreshCommandClick { get; set; }

		bool _isShowContentView = true;

		public bool IsShowContentView
		{

			get { return _isShowContentView; }
			set
			{
				_isShowContentView = value;
				IsEnableRefresh = IsBleConnected && IsShowContentView;
				// On iOS the content-view change is raised 300 ms later from a background task.
				// Other platforms raise it at once. The loading view and DidLoadContent are always
				// notified immediately.
				if (Device.RuntimePlatform.Equals("iOS"))
				{
					Task.Run(async () => {

						await Task.Delay(300);
						PushPropertyChanged("IsShowContentView");
					});

				}
				else
				{
					PushPropertyChanged("IsShowContentView");
				}
				PushPropertyChanged("IsShowLoadingView");
				if (DidLoadContent != null)
				{
					DidLoadContent(_isShowContentView);
				}
			}
		}

		public bool IsShowLoadingView
		{

			// Always the inverse of IsShowContentView, so its change event is raised from that
			// setter.
			get { return !IsShowContentView; }
		}
		private void RefreshCommandClickHandle()
		{
			UpdateConnectionState(_didInit);
		}
		#endregion

		#region method for controller
		public void ShowRequireLocation()
		{

		}
		public void HideRequireLocation()
		{

		}
		#endregion
		private bool _isEnableRefresh;
		public bool IsEnableRefresh
		{
			get
			{
				return _isEnableRefresh;
			}
			set
			{
				_isEnableRefresh = value;
				PushPropertyChanged("IsEnableRefresh");
			}
		}

		#region API
		/// <summary>
		/// Wraps the callback-based status request in a Task. The task always completes: with the
		/// device's response, or at once with Faile when disconnected or after the back button.
		/// </summary>
		private Task<BLEResult> GetActiveLockStatus()
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				string[] strSpl;
				RsCommandApi.ShareInstance.GetEasyLockStatus(_ribbonModel, (res) =>
				{
					if (_ribbonModel != null)
					{
						// The lock is held while several _ribbonModel fields are read, so they are
						// read together with respect to other code locking the same instance.
						lock (_ribbonModel)
						{
							if (res.Status == BLEResponseStatus.Success)
							{
								string hrCmp;
								// These locals shadow the IsLocked and IsActive names, so the
								// IsLocked property is not updated here. If field 2 is not "1",
								// both stay false and the unlock popup is skipped.
								string strtHr = "";
								bool IsLocked = false;
								bool IsActivate = false;
								DateTime date = DateTime.Now;

								// The result is read as '|'-separated fields: index 2 is the
								// activation flag and index 3 is the lock flag, parsed as an int
								// and then as a bool.
								strSpl = res.Result.ToString().Split(new char[] { '|' });
								if (strSpl[2] == "1")
								{
									IsActive = _ribbonModel.IsActive;
									// Durations are in minutes. 0 gives "No Limit", 1 gives "1
									// minute", 30 gives "30 minutes". Integer division turns 60
									// into "1 hour", 90 also into "1 hour", and 600 into "10
									// hours".
									if (_ribbonModel.Duration == 0)
									{
										LockTime = "No Limit";
									}
									else if (_ribbonModel.Duration < 60)
									{
										if (_ribbonModel.Duration == 1)
										{
											LockTime = _ribbonModel.Duration.ToString() +" minute";
										}
										else
										{
											LockTime = _ribbonModel.Duration.ToString() + " minutes";
										}
									}
									else if (_ribbonModel.Duration / 60 == 1)
									{
										LockTime = (_ribbonModel.Duration / 60).ToString() + " hour";
									}
									else
									{
										LockTime = (_ribbonModel.Duration / 60).ToString() + " hours";
									}

									hrCmp = _ribbonModel.EffectiveTime.Replace(":", "");
									// The last four characters (HHmm) of LimitDate are replaced by
									// EffectiveTime without its colon. For example, a LimitDate
									// ending in "0000" with EffectiveTime "08:30" ends in "0830"
									// before parsing.
									strtHr = _ribbonModel.LimitDate.Substring(0, _ribbonModel.LimitDate.Length - 4) + hrCmp;
									date = DateTime.ParseExact(strtHr, "yyyyMMddHHmm", CultureInfo.InvariantCulture);

									IsLocked = Convert.ToBoolean(Convert.ToInt32(strSpl[3]));
									IsActivate = Convert.ToBoolean(Convert.ToInt32(strSpl[2]));
									// A past effective moment turns the date red. A future one
									// keeps it black.
									if (date < DateTime.Now)
									{
										EffectiveDateColor = Color.Red;
									}
									else
									{
										EffectiveDateColor = Color.Black;
									}
									EffectiveDate = _ribbonModel.LimitDate;
									EffectiveTime = _ribbonModel.EffectiveTime;
									lockTimeIndex = GetTimeLockIndex(_ribbonModel.Duration);
								}
								
								// The unlock dialog is offered only when the device reports both
								// locked and activated and the effective moment is still ahead.
								if (IsLocked & IsActivate & date > DateTime.Now)
								{
									UnlockPopup(strtHr, IsLocked, IsActivate);
								}
							}
						}
					}
					tcs.SetResult(res);
				});
			}
			else
			{

				tcs.SetResult(new BLEResult { Status = BLEResponseStatus.Faile });
			}
			return tcs.Task;
		}

		void UnlockPopup(string effect,bool islocked,bool isenable)
		{
			passwordSettingDialogViewModel = new PasswordSettingViewModel(true, false, false);
			passwordSettingDialogViewModel.OnSuccess += obj =>
			{
				UnlockFSDevice(obj);
			};
			// This runs inside the BLE response callback, so the navigation message is posted to
			// the main thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				MessagingCenter.Send(new NavigationMessage
				{
					Parameter = passwordSettingDialogViewModel
				}, eNavigationMessage.ShowPasswordLockSetting.ToString());
			});
		}

		/// <summary>
		/// Maps the dialog's lock-time index 1–7 to minutes 1, 5, 10, 30, 60, 180 and 600. Any
		/// other index, including 0, gives 0, which GetActiveLockStatus shows as "No Limit".
		/// </summary>
		private int GetTimeLockSetting(int index)
		{
			int ret = 0;
			switch (index)
			{
				case 1:
					ret = 1;
					break;
				case 2:
					ret = 5;
					break;
				case 3:
					ret = 10;
					break;
				case 4:
					ret = 30;
					break;
				case 5:
					ret = 60;
					break;
				case 6:
					ret = 180;
					break;
				case 7:
					ret = 600;
					break;
			}
			return ret;
		}
		/// <summary>
		/// Inverse of GetTimeLockSetting. For example, 180 minutes gives index 6, and an unlisted
		/// duration such as 45 gives 0.
		/// </summary>
		private int GetTimeLockIndex(int time)
		{
			int ret = 0;
			switch (time)
			{
				case 1:
					ret = 1;
					break;
				case 5:
					ret = 2;
					break;
				case 10:
					ret = 3;
					break;
				case 30:
					ret = 4;
					break;
				case 60:
					ret = 5;
					break;
				case 180:
					ret = 6;
					break;
				case 600:
					ret = 7;
					break;
			}
			return ret;
		}
		private Task<BLEResult> EnableLockSetting(string currentPassword, string password, string limitDate, string effectTime, int duration)
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				RsCommandApi.ShareInstance.CreateEaseLockPassword(_ribbonModel, currentPassword, password, limitDate, effectTime, duration, res => {
					if (res.Status == BLEResponseStatus.Success)
					{
						// On success IsActive is re-read from _ribbonModel rather than assumed, so
						// it reflects whatever the command left in the model.
						IsActive = _ribbonModel.IsActive;
					}
					tcs.SetResult(res);
				});
			}
			else
			{

				tcs.SetResult(new BLEResult { Status = BLEResponseStatus.Faile });
			}
			return tcs.Task;
		}

		private Task<BLEResult> DisableLockSetting(string password)
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				RsCommandApi.ShareInstance.DisableLockSetting(_ribbonModel, password, res => {
					if (res.Status == BLEResponseStatus.Success)
					{

						IsActive = _ribbonModel.IsActive;
					}
					tcs.SetResult(res);
				});
			}
			else
			{

				tcs.SetResult(new BLEResult { Status = BLEResponseStatus.Faile });
			}
			return tcs.Task;
		}

		private Task<BLEResult> UnlockFSDevice(string password)
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				RsCommandApi.ShareInstance.UnlockFSDevice(_ribbonModel, password, res => {
					if (res.Status == BLEResponseStatus.Success)
					{

						// IsLocked is taken from the model after the device confirms the unlock.
						IsLocked = Convert.ToBoolean(_ribbonModel.IsLocked);
					}
					tcs.SetResult(res);
				});
			}
			else
			{

				tcs.SetResult(new BLEResult { Status = BLEResponseStatus.Faile });
			}
			return tcs.Task;
		}

		private Task<BLEResult> ChangePasswordLock(string password, string newpassword, string limitDate, string effectTime, int duration)
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				RsCommandApi.ShareInstance.ChangePasswordLock(_ribbonModel, password, newpassword, limitDate, effectTime, duration, res => {
					tcs.SetResult(res);
				});
			}
			else
			{

				tcs.SetResult(new BLEResult { Status = BLEResponseStatus.Faile });
			}
			return tcs.Task;
		}

		private Task<BLEResult> ChangeLockTime(string password, int duration)
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				RsCommandApi.ShareInstance.ChangeLockTime(_ribbonModel, password, duration, res => {
					tcs.SetResult(res);
				});
			}
			else
			{

				tcs.SetResult(new BLEResult { Status = BLEResponseStatus.Faile });
			}
			return tcs.Task;
		}

		/// <summary>
		/// The dialog closes before the command is sent, so a failure here shows no warning. The
		/// time is sent as "HHmm", for example 08:30 becomes "0830".
		/// </summary>
		private async void CreateNewLockSetting(PasswordSettingViewModel vm)
		{
			MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ClosePasswordLockSetting.ToString());


			var ret = await EnableLockSetting(vm.CurrentPassword, vm.NewPassword, vm.EffectiveDate, vm.EffectiveTime.ToString(@"hh\:mm").Replace(":", ""), GetTimeLockSetting(vm.LockTimeIndex));
			if (ret.Status == BLEResponseStatus.Success)
			{
				Password = vm.NewPassword;
				EffectiveDate = vm.EffectiveDate;
				lockTimeIndex = vm.LockTimeIndex;
				LockTime = vm.GetSelectedLockTime();
				EffectiveTime = vm.EffectiveTime.ToString(@"hh\:mm");
				EffectiveDateColor = Color.Black;
				// Nulling vm only clears the local reference. The dialog object itself is
				// untouched.
				vm = null;
				IsLocked = true;
			}
		}

		/// <summary>
		/// Success clears the shown lock details and closes the dialog. On failure the dialog stays
		/// open with the incorrect-password warning.
		/// </summary>
		private async void DisableLockSetting(PasswordSettingViewModel vm)
		{

			var ret = await DisableLockSetting(vm.CurrentPassword);
			if (ret.Status == BLEResponseStatus.Success)
			{
				Password = "";
				EffectiveDate = "";
				lockTimeIndex = 0;
				LockTime = "";
				vm = null;
				IsLocked = false;
				MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ClosePasswordLockSetting.ToString());
			}
			else
			{
				vm.WarningMessage = AppResources.FS_LOCK_WARNING_MESSAGE_INCORRECT_PASSWORD;
				vm.IsShowWarning = true;
			}
		}

		private async void UnlockFSDevice(PasswordSettingViewModel vm)
		{
			var ret = await UnlockFSDevice(vm.CurrentPassword);
			if (ret.Status == BLEResponseStatus.Success)
			{
				IsLocked = false;
				MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ClosePasswordLockSetting.ToString());
			}
			else
			{
				vm.WarningMessage = AppResources.FS_LOCK_WARNING_MESSAGE_INCORRECT_PASSWORD;
				vm.IsShowWarning = true;
			}
		}

		/// <summary>
		/// Same date and time conversion as creating a lock. The dialog stays open with a warning
		/// when the device rejects the current password.
		/// </summary>
		private async void ChangePasswordLock(PasswordSettingViewModel vm)
		{
			var ret = await ChangePasswordLock(vm.CurrentPassword,vm.NewPassword, vm.EffectiveDate, vm.EffectiveTime.ToString(@"hh\:mm").Replace(":", ""), GetTimeLockSetting(vm.LockTimeIndex));
			if (ret.Status == BLEResponseStatus.Success)
			{
				Password = vm.NewPassword;
				EffectiveDate = vm.EffectiveDate;
				lockTimeIndex = vm.LockTimeIndex;
				LockTime = vm.GetSelectedLockTime();
				EffectiveDateColor = Color.Black;
				EffectiveTime = vm.EffectiveTime.ToString(@"hh\:mm");
				vm = null;
				MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ClosePasswordLockSetting.ToString());
			}
			else
			{
				vm.WarningMessage = AppResources.FS_LOCK_WARNING_MESSAGE_INCORRECT_PASSWORD;
				vm.IsShowWarning = true;
			}
		}

		/// <summary>
		/// Only the duration changes, sent as minutes from GetTimeLockSetting, for example index 4
		/// becomes 30.
		/// </summary>
		private async void ChangeLockTime(PasswordSettingViewModel vm)
		{
			var ret = await ChangeLockTime(vm.CurrentPassword, GetTimeLockSetting(vm.LockTimeIndex));
			if (ret.Status == BLEResponseStatus.Success)
			{
				lockTimeIndex = vm.LockTimeIndex;
				LockTime = vm.GetSelectedLockTime();
				vm = null;
				MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ClosePasswordLockSetting.ToString());
			}
			else
			{
				vm.WarningMessage = AppResources.FS_LOCK_WARNING_MESSAGE_INCORRECT_PASSWORD;
				vm.IsShowWarning = true;
			}
		}
		#endregion

		private bool isActive = false;
		private string _Password = "";

		public string Password
		{
			get
			{
				return _Password;
			}
			set
			{
				_Password = value;
				PushPropertyChanged("Password");
			}
		}
		private bool isLocked = false;
		public bool IsLocked
		{
			get
			{
				return isLocked;
			}
			set
			{
				isLocked = value;
				PushPropertyChanged("IsLocked");
			}
		}

		public bool IsActive
		{
			get
			{
				return isActive;
			}
			set
			{
				isActive = value;
				PushPropertyChanged("IsActive");
			}
		}


		private string effectiveDate;

		public string EffectiveDate
		{
			get
			{
				return effectiveDate;
			}
			set
			{
				effectiveDate = value;
				PushPropertyChanged("EffectiveDate");
			}
		}

		private string effectiveTime;

		public string EffectiveTime
		{
			get
			{
				return effectiveTime;
			}
			set
			{
				effectiveTime = value;
				PushPropertyChanged("EffectiveTime");
			}
		}
		private Color effectiveDateColor;
		public Color EffectiveDateColor
		{
			get
			{
				return effectiveDateColor;
			}
			set
			{
				effectiveDateColor = value;
				PushPropertyChanged("EffectiveDateColor");
			}
		}

		private bool isShowWarning;
		public bool IsShowWarning
		{
			get
			{
				return isShowWarning;
			}
			set
			{
				if (this.isShowWarning == value)
				{
					return;
				}
				this.isShowWarning = value;
				PushPropertyChanged("IsShowWarning");
			}
		}
		private string warningMessage;
		public string WarningMessage
		{
			get
			{
				return warningMessage;
			}
			set
			{
				if (this.warningMessage == value)
				{
					return;
				}
				this.warningMessage = value;
				PushPropertyChanged("WarningMessage");
			}
		}

		/// <summary>
		/// Index 0–7 into the lock-time choices. It is passed to SetLockTimeSelected so the dialog
		/// opens on the current setting.
		/// </summary>
		public int lockTimeIndex = 0;

		private string lockTime;
		public string LockTime
		{
			get
			{
				return lockTime;
			}
			set
			{
				lockTime = value;
				PushPropertyChanged("LockTime");
			}
		}
	}
}
