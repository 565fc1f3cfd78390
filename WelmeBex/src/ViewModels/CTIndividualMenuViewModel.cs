/*
 * Runs the menu for one selected CT blade unit over BLE. While the page is visible it scans for
 * that unit, and once connected it loads battery, blade position and height, motor state,
 * per-position counters and fiber count, then keeps them current from device notifications. Page
 * appearing and disappearing messages start and stop a scan cycle that alternates scanning and
 * pausing through AutoStopScan and AutoStartScan. After each position change or appearance, a wear
 * check decides whether to ask for blade replacement, a height change or a rotation to the next
 * unused position. An accepted rotation keeps stepping the blade through PostionChangedEvent until
 * the chosen position is reached. Device reads and writes are wrapped in tasks that fail fast when
 * disconnected or after the back button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using WelmeBex.Bluetooth;
using WelmeBex.Database;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
	/// <summary>
	/// Implements IBleListener so that CT scan results reach DetectedBLEDevice.
	/// </summary>
	public class CTIndividualMenuViewModel : TemplateViewModel, IBleListener
	{
		private const int BATTERY_LEVEL_VALUE = 25;
		private const int PREHEAT_LEVEL_VALUE = 2;

		/// <summary>
		/// Value written to the device's default add counter by the clear command, and copied into
		/// FiberCount only when that write succeeds.
		/// </summary>
		private const int FIBER_COUNT_DEFAULT = 1;
		/// <summary>
		/// False until the first background load in UpdateConnectionState finishes. While false,
		/// that method treats the unit as connected, so the loading view shows, and it waits 500 ms
		/// before loading.
		/// </summary>
		private bool _didInit = false;
		/// <summary>
		/// Resolved from DependencyService on the first ScanBle call. DetectedBLEDevice calls it
		/// without a null check, so a scan must have started first.
		/// </summary>
		IBluetoothLE Bluetooth;

		/// <summary>
		/// Set at the end of InitData when connected. Until then, MotorState assignments raise no
		/// confirmation, so the initial snapshot read does not open a dialog.
		/// </summary>
		bool _isFistOpen = false;
		/// <summary>
		/// True while an accepted rotate confirmation is stepping the blade toward _positionCanUse.
		/// PostionChangedEvent keeps rotating while it is set, and ShowComfirmNotify sends nothing.
		/// </summary>
		bool _isNext = false;
		/// <summary>
		/// Once true, every BLE wrapper returns a failed result without contacting the device, and
		/// no confirmation or tutorial is shown. Nothing in this class sets it back to false.
		/// </summary>
		private bool _backButtonClicked = false;
		private bool _isBleConnected = false;
		/// <summary>
		/// Invoked with the new value each time IsShowContentView is assigned.
		/// </summary>
		public Action<bool> DidLoadContent;
		/// <summary>
		/// Gate for ScanBle. Clearing it when the page disappears makes pending AutoStopScan and
		/// AutoStartScan timers unable to start or stop a scan.
		/// </summary>
		private bool _isActiveScan = true;

		public CTIndividualMenuViewModel() : base() {
			
			// On each appearance the connection state is refreshed (which reloads data), wear is
			// rechecked and a new scan cycle begins. _isActiveScan must be true before
			// ScanBle(true), or the call returns at once.
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CTIndividualMenuAppearing.ToString(), (msg) =>
			{
				UpdateConnectionState(_didInit);
				CheckErosionOfBlade();
				_isActiveScan = true;
				NewScanGeneration();
				ScanBle(true);
			});
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CTIndividualMenuDisAppearing.ToString(), (msg) =>
			{
				// The stop is issued before the flag is cleared, because ScanBle does nothing at
				// all once _isActiveScan is false.
				ScanBle(false);
				_isActiveScan = false;
			});
		}

		public override Constants.DeviceType DeviceType
		{
			get
			{
				return Constants.DeviceType.CT;
			}
		}

		/// <summary>
		/// Starting a scan schedules AutoStopScan after SCAN_TIME, which stops and schedules
		/// AutoStartScan after SCAN_REPEAT. Scanning therefore cycles on and off until the flag is
		/// cleared.
		/// </summary>
		private async void ScanBle(bool isEnable) {
			if(!_isActiveScan){
				return;
			}
			if(Bluetooth == null){
				Bluetooth = DependencyService.Get<IBluetoothLE>();
			}
			if (isEnable)
			{
				Bluetooth.StartLeScan(this, Constants.DeviceType.CT);
				AutoStopScan(Constants.SCAN_TIME);
			}
			else
			{
				Bluetooth.StopLeScan(this, Constants.DeviceType.CT);
			}
		}

		/// <summary>
		/// IsScanDelayCurrent comes from the base class. When it returns false this timer is
		/// dropped, so neither the stop nor the following restart happens.
		/// </summary>
		public async void AutoStopScan(int ms){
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

		/// <summary>
		/// These three helpers broadcast a TranslateStatus on TranslateNotify.
		/// HeightPositionOfBlade sends Up for Low, None for Middle and Down for High.
		/// </summary>
		private void lineUpHandle()
		{
			var msgLineUp = new NavigationMessage { Parameter = Constants.TranslateStatus.Up };
			MessagingCenter.Send(msgLineUp, eNavigationMessage.TranslateNotify.ToString());
		}
		private void lineNoneHanle()
		{
			var msgLineNone = new NavigationMessage { Parameter = Constants.TranslateStatus.None };
			MessagingCenter.Send(msgLineNone, eNavigationMessage.TranslateNotify.ToString());
		}
		private void lineDownHandle()
		{
			var msgLineDown = new NavigationMessage { Parameter = Constants.TranslateStatus.Down };
			MessagingCenter.Send(msgLineDown, eNavigationMessage.TranslateNotify.ToString());
		}

		/// <summary>
		/// Builds the confirmation message for a notify type and sends it on CTConfirmNotify. It
		/// does not send while a rotate sequence is running or after the back button was pressed.
		/// </summary>
		public async void ShowComfirmNotify(NotifyType notifyType)
		{
			NavigationMessage msg = null;
			switch (notifyType)
			{
				case NotifyType.Rotate:
					// Positions are shown 1-based: moving from index 3 toward _positionCanUse 7
					// reads "4 → 8" in the message.
					int bladeIdStart = RotationPositionOfBlade + 1;
					int bladeIdEnd = _positionCanUse + 1;
					msg = new NavigationMessage
					{
						Parameter = notifyType,
						Message = AppResources.CT_CONFIRM_ROTATE_BLADE + "\n" + AppResources.CT_CONFIRM_BLADE_POSITION + " : " + bladeIdStart + " → " + bladeIdEnd + "\n" + AppResources.CT_CONFIRM_BLADE_HEIGHT + " : " + HeightPosition.ToString(),
						CallBack = obj =>
						{
							// Accepting sets _isNext before the first step, so each following
							// PostionChangedEvent sends another rotation until _positionCanUse is
							// reached.
							_isNext = true;
							ExecuteRotate(Constants.RotateStatus.Right);
						}
					};
					break;

				case NotifyType.MotorStateError:
					// Cleared first so the error dialog is still sent during a rotate sequence.
					// Its retry rotates once without resuming the sequence.
					_isNext = false;
					msg = new NavigationMessage
					{
						Parameter = notifyType,
						Message = AppResources.CT_CONFIRM_ROTATE_FAIL,
						CallBack = obj =>
						{
							ExecuteRotate(Constants.RotateStatus.Right);
						}
					};
					break;

				default:
					// Other types, such as ReplaceBlade, ChangeHeight and MotorStateNotAcceptable,
					// are sent with no message text and no callback.
					msg = new NavigationMessage { Parameter = notifyType };
					break;
			}
			if (!_isNext && !_backButtonClicked)
			{
				MessagingCenter.Send(msg, eNavigationMessage.CTConfirmNotify.ToString());
			}
		}

		/// <summary>
		/// Removes both page visibility subscriptions made in the constructor.
		/// </summary>
		public void UnSubscribe()
		{
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CTIndividualMenuAppearing.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CTIndividualMenuDisAppearing.ToString());
		}

		/// <summary>
		/// BLE Listener
		/// </summary>		
		public void DetectedBLEDevice(RibbonModel device)
		{
			// Only results for the selected device are handled. If it is paired and bonded it
			// connects; if paired but not bonded, the item, cast to CtItemModel, runs its unpair
			// task.
			if (DeviceSelected != null && device.Address == DeviceSelected.Address){
				if (Bluetooth.IsAlreadyPaired(device))
				{
					DependencyService.Get<INativeApp>().WriteLog("DevLog_BLE", "Scan detected " + device.Address + " is bonded=" + device.IsBonded);
					if(device.IsBonded) 
					DeviceSelected.Connect();
					else{
						((CtItemModel)DeviceSelected).UnpairTask(device);
					}
				}
			}
		
		}

		/// <summary>
		/// Required by IBleListener; this view shows nothing for location.
		/// </summary>
		public void ShowRequireLocation()
		{ }

		public void HideRequireLocation()
		{ }

		/// <summary>
		/// Acts only on Right while connected; other statuses, or no connection, do nothing.
		/// </summary>
		public void ConfirmRotate(Constants.RotateStatus res)
		{
			if (res != Constants.RotateStatus.Right || !IsBleConnected)
			{
				return;
			}
			ExecuteRotate(res);
		}

		public override string BackButtonTitle
		{
			get { return AppResources.INDIVIDUAL_MENU; }
		}

		public override void UnSubscribeToMessages()
		{
			base.UnSubscribeToMessages();
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CTIndividualMenuAppearing.ToString());
		}

		/// <summary>
		/// The flag is set before the queue is cleared, so wrappers called afterwards fail without
		/// queuing new commands.
		/// </summary>
		public override void BackButtonClickHandle()
		{            
			_backButtonClicked = true;
			RsCommandApi.ShareInstance.ClearCommandQueue();
			base.BackButtonClickHandle();
		}      

		protected override bool IsShowHeaderTextSection3
		{
			get { return true; }
		}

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
		/// <summary>
		/// Dropping the cached text model makes _BatteryWarningTextVM rebuild it with current
		/// language strings on next access.
		/// </summary>
		private void UpdateLocalize()
		{
			_batteryWarningTextVM = null;            
		}
		/// <summary>
		/// The content stays hidden while loading. Before the first load it is always hidden; after
		/// that it is hidden only while connected, as in the RS menu.
		/// </summary>
		protected override void UpdateConnectionState(object sender = null)
		{
			base.UpdateConnectionState(sender);
			var isConnected = false;
			if (_didInit)
			{
				isConnected = IsBleConnected;
			}
			else
			{
				isConnected = true;
			}
			IsShowContentView = !isConnected;
			// Loading runs on a background task. On the first pass it waits 500 ms, clears the
			// command queue if disconnected, then lets InitData read the device (only when
			// connected), and finally marks init done and shows the content. Each call starts its
			// own task.
			System.Threading.Tasks.Task.Run(async () =>
			{
				if (!_didInit)
				{
					await System.Threading.Tasks.Task.Delay(500);
				}
				if (!IsBleConnected)
				{
					RsCommandApi.ShareInstance.ClearCommandQueue();
				}
				await InitData();
				_didInit = true;
				IsShowContentView = true;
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
				if (_isBleConnected != value)
				{
					_isBleConnected = value;
                    
					// Refresh is offered only when connected and the content is showing;
					// IsShowContentView's setter applies the same rule.
					IsEnableRefresh = IsBleConnected && IsShowContentView;
                    
					PushPropertyChanged("IsBleConnected");
					PushPropertyChanged("IsEnableRefresh");
				}
			}
		}      

		/// <summary>
		/// Device notifications arrive here after the base handler. Each handled event first copies
		/// rotation, height and count into the bound properties.
		/// </summary>
		protected override void CharacteristicChangedHandleCT(TopItemsModel item, int eventID, int rotationPosition, int heightPosition, int countNowPostion, int eventVl, CleaverLog newLog){
			base.CharacteristicChangedHandleCT(item, eventID, rotationPosition, heightPosition, countNowPostion, eventVl, newLog);
			switch (eventID)
			{            
				case (int)CuttedEventIdCT.CuttedEvent:
					UpdateNotifyEvent(rotationPosition, heightPosition, countNowPostion);
					// The counter for the cut position is re-read on a background task so this
					// handler does not wait on the BLE reply.
					Task.Run(async () =>
					{
						await UpdateCounter(rotationPosition);
					});
					break;
				case (int)CuttedEventIdCT.BatteryLevelChangedEvent:
					UpdateNotifyEvent(rotationPosition, heightPosition, countNowPostion);                    
					// eventVl carries the battery level; BatteryValue then refreshes
					// IsBatteryDisplay and the warning binding.
					BatteryValue = eventVl;
					break;
				case (int)CuttedEventIdCT.PostionChangedEvent:                    
					UpdateNotifyEvent(rotationPosition, heightPosition, countNowPostion);                    
					// During a rotate sequence, each position that is not yet the target sends one
					// more rotation and skips the wear check. For example, from 3 toward 7 this
					// repeats at 4, 5 and 6; at 7 the sequence ends and wear is checked again.
					if (_isNext && rotationPosition != _positionCanUse)
					{
						ExecuteRotate(Constants.RotateStatus.Right);
						return;
					}
					_isNext = false;                    
					// -1 marks that no rotation target is pending.
					_positionCanUse = -1;
					CheckErosionOfBlade();
					break;
				default:
					break;
			}
		}

		private void UpdateNotifyEvent(int rotationPosition, int heightPosition, int countAtPosition)
		{
			RotationPositionOfBlade = rotationPosition;
			HeightPositionOfBlade = heightPosition;
			BladeWare = countAtPosition;
		}

		/// <summary>
		/// Reads are awaited one after another: battery, full service snapshot, all counters, then
		/// fiber count. _isFistOpen is set only after the snapshot has assigned MotorState, so that
		/// assignment opens no dialog.
		/// </summary>
		private async Task InitData()
		{
			//Check connect status before int
			if (IsBleConnected)
			{
				await GetBatteryValue();
				await GetCTServiceDataAtOne();
				await UpdateAllCounter();
                await GetFiberCount();                
				_isFistOpen = true;
			}			
		}

		/// <summary>
		/// Rotation index the current rotate sequence aims for, chosen in CheckErosionOfBlade; -1
		/// when none.
		/// </summary>
		private int _positionCanUse = -1;
		/// <summary>
		/// Acts only when ListCounter holds exactly 16 positions and the current position at the
		/// current height is Limited. It then counts positions worn at all three heights and
		/// positions worn at the current height, and picks ReplaceBlade, ChangeHeight or Rotate.
		/// </summary>
		private void CheckErosionOfBlade() {
			if (ListCounter == null || ListCounter.Count != 16)
			{
				return;
			}
			var listNew = ListCounter.ToList();
			var colorDead = 0;
			var colorUsed = 0;
			var rotationUnUsed = new List<int>();
			var notify = NotifyType.None;
			var color = ColorBlade.UnUsed;
			// RotationPositionOfBlade indexes the list directly, so it must be 0 to 15 here. An
			// unknown height leaves color UnUsed and the method returns with no notice.
			switch (HeightPositionOfBlade)
			{
				case (int)Constants.HeightPositionState.Low:
					{
						color = listNew[RotationPositionOfBlade].ColorLow;
						break;
					}
				case (int)Constants.HeightPositionState.Middle:
					{
						color = listNew[RotationPositionOfBlade].ColorMiddle;
						break;
					}
				case (int)Constants.HeightPositionState.High:
					{
						color = listNew[RotationPositionOfBlade].ColorHigh;
						break;
					}
				default:
					{
						break;
					}
			}
			if (color != ColorBlade.Limited)
			{
				return;
			}            
			// Reset before scanning all positions; the height is known here because an unknown one
			// returned above.
			color = ColorBlade.UnUsed;
			for (var i = 0; i < listNew.Count; i++)
			{
				if (listNew[i].ColorHigh == ColorBlade.Limited && listNew[i].ColorLow == ColorBlade.Limited && listNew[i].ColorMiddle == ColorBlade.Limited)
				{
					colorDead++;
				}
				switch (HeightPositionOfBlade)
				{
					case (int)Constants.HeightPositionState.Low:
						color = listNew[i].ColorLow;
						break;
					case (int)Constants.HeightPositionState.Middle:
						color = listNew[i].ColorMiddle;
						break;
					case (int)Constants.HeightPositionState.High:
						color = listNew[i].ColorHigh;
						break;
					default:
						break;
				}
				if (color == ColorBlade.Limited)
				{
					colorUsed++;
				}
				else
				{
					rotationUnUsed.Add(i);
				}
			}
			// ReplaceBlade wins when all 16 positions are worn at every height; otherwise
			// ChangeHeight when all 16 are worn at this height. colorUsed never exceeds 16, so
			// Rotate covers every remaining case.
			if (colorDead == 16)
			{
				notify = NotifyType.ReplaceBlade;
			}
			else if (colorUsed == 16)
			{
				notify = NotifyType.ChangeHeight;
			}
			else if (colorUsed < 16)
			{
				notify = NotifyType.Rotate;
				// rotationUnUsed is in ascending order, so this finds the first unused index after
				// the current one and wraps to the lowest. At position 14 with unused [2, 9] the
				// target is 2; at position 5 it is 9.
				var nextIndex = rotationUnUsed.FindIndex((int p) =>
				{
					return p > RotationPositionOfBlade;
				});
				_positionCanUse = nextIndex >= 0 ? rotationUnUsed[nextIndex] : -1;
				if (_positionCanUse == -1)
				{
					_positionCanUse = rotationUnUsed.Min();
				}
			}
			if (notify != NotifyType.None)
			{
				ShowComfirmNotify(notify);
			}
		}      

		private CTIndividualMenuTextViewModel _language = new CTIndividualMenuTextViewModel();
		public override BaseViewModel LanguageVM
		{
			get
			{
				return _language;
			}
		}

		/// <summary>
		/// Battery, log and count-list taps first pass IsEventValid. Refresh, rotate and clear run
		/// directly, although rotate still requires a connection in ConfirmRotate.
		/// </summary>
		public override void HandleEvents()
		{
			base.HandleEvents();
			BatteryAreaClick = new Command(() =>
			{
				if (IsEventValid())
				{
					var msgShowBatteryWarningPopup = new NavigationMessage { Parameter = BatteryWarningPoupVM };
					MessagingCenter.Send(msgShowBatteryWarningPopup, eNavigationMessage.ShowBatteryWarningPopup.ToString());
				}
			});
			RefreshCommandClick = new Command(() =>
			{
				RefreshCommandClickHandle();
			});
			LogClick = new Command(() =>
			{
				if (IsEventValid())
				{                
					LogClickHandle();
				}           
			});
			RotateClick = new Command(() =>
			{
				RotateClickHandle();
			});
			CountListClick = new Command(() =>
			{
				if (IsEventValid())
				{
					CountListClickHandle();
				}
			});
			ClearClick = new Command(() =>
			{
				ClearClickHandle();
			});
		}

		public override eNavigationMessage ScreenKey
		{
			get
			{
				return eNavigationMessage.CTIndividualMenu;
			}
		}

		private bool _isShowContentView = true;
		public bool IsShowContentView
		{
			get
			{
				return _isShowContentView;
			}
			set
			{
				_isShowContentView = value;                
				IsEnableRefresh = IsBleConnected && IsShowContentView;                
				// On iOS the IsShowContentView notice is posted after 300 ms from a background
				// task, while IsShowLoadingView and DidLoadContent are raised at once.
				if (Device.RuntimePlatform.Equals("iOS"))
				{
					Task.Run(async () => {
						await System.Threading.Tasks.Task.Delay(300);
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

		/// <summary>
		/// Always the inverse of IsShowContentView; its change notice is raised from that
		/// property's setter.
		/// </summary>
		public bool IsShowLoadingView
		{
			get
			{
				return !IsShowContentView;
			}
		}

		private int _batteryValue;
		/// <summary>
		/// IsBatteryDisplay is true only at level 0. NotifyBatteryWarning is re-evaluated against
		/// BatteryWarningThreshold: a level of 20 with a threshold of 25 warns.
		/// </summary>
		private int BatteryValue
		{
			get
			{
				return _batteryValue;
			}
			set
			{
				_batteryValue = value;
				IsBatteryDisplay = _batteryValue == 0;
				PushPropertyChanged("NotifyBatteryWarning");
			}
		}
		private bool _isBatteryDisplay = false;
		public bool IsBatteryDisplay
		{
			get
			{
				return _isBatteryDisplay;
			}
			set
			{
				_isBatteryDisplay = value;
				PushPropertyChanged("IsBatteryDisplay");
			}
		}
		private int _heightPositionOfBlade;
		/// <summary>
		/// Any value other than High or Middle is treated as Low, which also sends TranslateStatus
		/// Up.
		/// </summary>
		public int HeightPositionOfBlade
		{ //0 low, 1 Middle, 2 High
			get
			{
				return _heightPositionOfBlade;
			}
			set
			{
				_heightPositionOfBlade = value;
				if (_heightPositionOfBlade == (int)Constants.HeightPositionState.High)
				{
					HeightPositionOfBladeLevel = Constants.HeightPositionState.High.ToString();
					HeightPosition = Constants.HeightPositionState.High;
					lineDownHandle();
				}
				else if (_heightPositionOfBlade == (int)Constants.HeightPositionState.Middle)
				{
					HeightPositionOfBladeLevel = Constants.HeightPositionState.Middle.ToString();
					HeightPosition = Constants.HeightPositionState.Middle;
					lineNoneHanle();
				}
				else
				{
					HeightPositionOfBladeLevel = Constants.HeightPositionState.Low.ToString();
					HeightPosition = Constants.HeightPositionState.Low;
					lineUpHandle();
				}                
				PushPropertyChanged("HeightPositionOfBlade");
			}
		}

		private Constants.HeightPositionState _heightPosition;
		public Constants.HeightPositionState HeightPosition
		{
			get
			{
				return _heightPosition;
			}
			set
			{
				_heightPosition = value;
				PushPropertyChanged("HeightPosition");
			}
		}

		private int _rotationPositionOfBlade; // Start = 0 -> 16
		/// <summary>
		/// Used as an index into ListCounter in CheckErosionOfBlade and shown 1-based in the rotate
		/// confirmation.
		/// </summary>
		public int RotationPositionOfBlade
		{
			get
			{
				return _rotationPositionOfBlade;
			}
			set
			{
				_rotationPositionOfBlade = value;
				PushPropertyChanged("RotationPositionOfBlade");
			}
		}
		private string _heightPositionOfBladeLevel = Constants.HeightPositionState.Middle.ToString();
		public string HeightPositionOfBladeLevel
		{
			get
			{
				return _heightPositionOfBladeLevel;
			}
			set
			{
				_heightPositionOfBladeLevel = value;
				PushPropertyChanged("HeightPositionOfBladeLevel");
			}
		}

		private MotorState _motorState = MotorState.Acceptable;
		/// <summary>
		/// After the first data load, assigning NotAcceptable or Error raises a confirmation on
		/// every assignment, even when the value is unchanged. Other states only update the
		/// binding.
		/// </summary>
		public MotorState MotorState
		{
			get
			{
				return _motorState;
			}
			set
			{
				if (_isFistOpen)
				{
					switch (value)
					{
						case MotorState.NotAcceptable:
							ShowComfirmNotify(NotifyType.MotorStateNotAcceptable);
							break;
						case MotorState.Error:
							ShowComfirmNotify(NotifyType.MotorStateError);
							break;
						default:
							break;
					}
				}                
				_motorState = value;
				PushPropertyChanged("MotorState");
			}
		}

		private int _cleaveCountLimit;
		public int CleaveCountLimit
		{
			get
			{
				return _cleaveCountLimit;
			}
			set
			{
				_cleaveCountLimit = value;
				PushPropertyChanged("CleaveCountLimit");
			}
		}

		private bool _isPositionChange;
		public bool IsPositionChange
		{
			get
			{
				return _isPositionChange;
			}
			set
			{
				_isPositionChange = value;
				PushPropertyChanged("IsPositionChange");
			}
		}

		private bool _isHeightChange;
		public bool IsHeightChange
		{
			get
			{
				return _isHeightChange;
			}
			set
			{
				_isHeightChange = value;
				PushPropertyChanged("IsHeightChange");
			}
		}

		private bool _isReplacement;
		public bool IsReplacement
		{
			get
			{
				return _isReplacement;
			}
			set
			{
				_isReplacement = value;
				PushPropertyChanged("IsReplacement");
			}
		}

		private bool _isIncorrectBladePosition;
		public bool IsIncorrectBladePosition
		{
			get
			{
				return _isIncorrectBladePosition;
			}
			set
			{
				_isIncorrectBladePosition = value;
				PushPropertyChanged("IsIncorrectBladePosition");
			}
		}

		private ObservableCollection<TutorialInformation> _tutorialInformations = new ObservableCollection<TutorialInformation>();
		public ObservableCollection<TutorialInformation> TutorialInformations
		{
			get
			{
				return _tutorialInformations;
			}
			set
			{
				_tutorialInformations = value;
				PushPropertyChanged("TutorialInformations");
			}
		}
     

		/// <summary>
		/// Wraps the callback-based read in a task that completes with the device response, or at
		/// once with a failed result when disconnected or leaving. Values are copied from
		/// _ribbonModel under its lock only on success.
		/// </summary>
		private Task<BLEResult> GetBatteryValue()
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				RsCommandApi.ShareInstance.ReadBatteryLevel(_ribbonModel, (res) =>
				{
					if (_ribbonModel != null)
					{
						lock (_ribbonModel)
						{
							if (res.Status == BLEResponseStatus.Success)
							{
								BatteryValue = _ribbonModel.BatteryLevel;
								UpdateRsInfo();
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

		private int _batteryWarningThreshold;
		public int BatteryWarningThreshold
		{
			get
			{
				return _batteryWarningThreshold;
			}
			set
			{
				_batteryWarningThreshold = value;
				PushPropertyChanged("NotifyBatteryWarning");
			}
		}
		public bool NotifyBatteryWarning
		{
			get
			{
				return BatteryValue < BatteryWarningThreshold;
			}
		}

		/// <summary>
		/// Copies the whole snapshot from _ribbonModel whatever the response status. Assigning
		/// HeightPositionOfBlade broadcasts a translate status, and assigning MotorState can raise
		/// a confirmation once _isFistOpen is set.
		/// </summary>
		private Task<BLEResult> GetCTServiceDataAtOne()
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				RsCommandApi.ShareInstance.ReadCTServiceDataAtOne(_ribbonModel, (res) =>
				{
					if (_ribbonModel != null)
					{
						lock (_ribbonModel)
						{
							RotationPositionOfBlade = _ribbonModel.RotationPositionOfBlade;
							HeightPositionOfBlade = _ribbonModel.HeightPositionOfBlade;
							BladeWare = _ribbonModel.CountsAtNowPostion;
							BatteryValue = _ribbonModel.BatteryLevel;
							CleaveCountLimit = _ribbonModel.CleaveCountLimit;
							BatteryWarningThreshold = _ribbonModel.BatteryWarningLimit;
							MotorState = (MotorState)_ribbonModel.MotorState;
							IsPositionChange = _ribbonModel.IsPositionChange;
							IsHeightChange = _ribbonModel.IsHeightChange;
							IsReplacement = _ribbonModel.IsReplacement;
							IsIncorrectBladePosition = _ribbonModel.IsIncorrectBladePosition;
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

		/// <summary>
		/// The first successful read builds ListCounter from the result. Later reads update the
		/// existing items in place only when both lists have the same length, then signal the
		/// scroll wheel.
		/// </summary>
		private Task<BLEResult> UpdateAllCounter()
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				RsCommandApi.ShareInstance.ReadAllCounter(_ribbonModel, (res) =>
				{
					if (res.Status == BLEResponseStatus.Success)
					{
						List<Counter> li = res.Result as List<Counter>;
						if (ListCounter == null)
						{
							ListCounter = new ObservableCollection<Counter>(li);
						}
						else
						{
							for (int i = 0; i < ListCounter.Count; i++)
							{
								//Cap nhat AllCounter
								if (ListCounter.Count == li.Count)
								{
									ListCounter[i].Update(li[i]);
								}

							}
							NotifyScrollWheelChange = Constants.NotifyScrollWheelChange.Change;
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
		/// <summary>
		/// Only indices 0 to 15 are applied, and ListCounter must already exist, as created by
		/// UpdateAllCounter during the first load.
		/// </summary>
		private Task<BLEResult> UpdateCounter(int rotatePos)
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				RsCommandApi.ShareInstance.ReadRotaionAxisCounter(_ribbonModel, rotatePos, (res) =>
				{
					if ((res.Status == BLEResponseStatus.Success) && (rotatePos >= 0 && rotatePos < 16))
					{
						Counter c = res.Result as Counter;
						ListCounter[rotatePos].Update(c);
						NotifyScrollWheelChange = Constants.NotifyScrollWheelChange.Change;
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
		/// <summary>
		/// res.Result is unboxed as ushort, so the read must return exactly that type or the cast
		/// throws.
		/// </summary>
		private Task<BLEResult> GetFiberCount()
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				RsCommandApi.ShareInstance.ReadDefaultAddCounter(_ribbonModel, (res) =>
				{
					if (res.Status == BLEResponseStatus.Success)
					{
						FiberCount = (ushort)res.Result;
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

		/// <summary>
		/// Sends the blade height update and, on success, waits 400 ms before completing.
		/// RefreshCommandClickHandle reloads data only after this task finishes.
		/// </summary>
		private Task<BLEResult> UpdateInformation()
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				RsCommandApi.ShareInstance.UpdateBladeHeight(_ribbonModel, async (res) =>
				{
					if (res.Status == BLEResponseStatus.Success)
					{
						await System.Threading.Tasks.Task.Delay(400);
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

		private Task<BLEResult> MarkAsDead(int rotatePos, int heightPos)
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				RsCommandApi.ShareInstance.MarkAsDead(_ribbonModel, rotatePos, heightPos, (res) =>
				{
					tcs.SetResult(res);
				});
			}
			else
			{
				tcs.SetResult(new BLEResult { Status = BLEResponseStatus.Faile });
			}
			return tcs.Task;
		}
		private Task<BLEResult> ClearFiberCount()
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && !_backButtonClicked)
			{
				// The device counter is overwritten with FIBER_COUNT_DEFAULT. The local value changes
				// only on success.
				RsCommandApi.ShareInstance.OverwriteDefaultAddCounter(_ribbonModel, FIBER_COUNT_DEFAULT, (res) =>
				{
					if (res.Status == BLEResponseStatus.Success)
					{
						FiberCount = FIBER_COUNT_DEFAULT;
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

		private void ExecuteRotateRight()
		{
			if (IsBleConnected)
			{
				RsCommandApi.ShareInstance.BladeRotationRight(_ribbonModel, (res) =>
				{

				});
			}
		}
		private void ExecuteRotateLeft()
		{
			if (IsBleConnected)
			{
				RsCommandApi.ShareInstance.BladeRotationLeft(_ribbonModel, (res) =>
				{

				});
			}
		}

		/// <summary>
		/// Only Right while connected sends a command. The task completes with the command's
		/// response, and the motor state read is issued right after sending.
		/// </summary>
		public Task<BLEResult> ExecuteRotate(Constants.RotateStatus rotate)
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			var cancelToken = new System.Threading.CancellationTokenSource();
			if (rotate == Constants.RotateStatus.Right && IsBleConnected)
			{
				RsCommandApi.ShareInstance.BladeRotationLeft(_ribbonModel, async (res) =>
				{
					tcs.SetResult(res);
					cancelToken.Cancel();
				});
				// A motor state other than Acceptable or Moving cancels the token right away. Setting
				// MotorState can also raise the MotorStateError confirmation.
				CheckMotorState(cancelToken);
			}
			return tcs.Task;
		}

		private async System.Threading.Tasks.Task CheckTimeout(System.Threading.CancellationToken token)
		{
			await System.Threading.Tasks.Task.Run(async () =>
			{
				try
				{
					await System.Threading.Tasks.Task.Delay(3000);
					token.ThrowIfCancellationRequested();
					ShowComfirmNotify(NotifyType.MotorStateError);
				}
				catch (Exception)
				{
				}
			}, token);
		}
		/// <summary>
		/// Reads the service snapshot only to refresh MotorState, under the model lock.
		/// </summary>
		private void CheckMotorState(System.Threading.CancellationTokenSource cancelToken)
		{
			RsCommandApi.ShareInstance.ReadCTServiceDataAtOne(_ribbonModel, (res) =>
			{
				if (_ribbonModel != null)
				{
					lock (_ribbonModel)
					{
						MotorState = (MotorState)_ribbonModel.MotorState;
					}
					if (MotorState != MotorState.Acceptable && MotorState != MotorState.Moving)
					{
						cancelToken.Cancel();
					}
				}
			});
		}

		#region UI handling
		public ICommand BatteryAreaClick { get; set; }

		private EditLevelPopupTextViewModel _batteryWarningTextVM;
		/// <summary>
		/// Built on first access from the current language texts; UpdateLocalize clears it so it is
		/// rebuilt.
		/// </summary>
		private EditLevelPopupTextViewModel _BatteryWarningTextVM
		{
			get
			{
				if (_batteryWarningTextVM == null)
				{
					_batteryWarningTextVM = new EditLevelPopupTextViewModel(_language.Battery, _language.Cancel, _language.OK);
				}
				return _batteryWarningTextVM;
			}
		}

		private SliderPopupViewModel _batteryWarningPoupVM;
		/// <summary>
		/// Created once with the threshold range, a "%" unit and UpdateBatteryWarningThreshold as
		/// its result callback. Every access reloads the slider from BatteryWarningThreshold and
		/// refreshes the texts, so a reopened popup shows current values.
		/// </summary>
		public SliderPopupViewModel BatteryWarningPoupVM
		{
			get
			{
				if (_batteryWarningPoupVM == null)
				{
					_batteryWarningPoupVM = new SliderPopupViewModel(
						_BatteryWarningTextVM,
						ScreenKey,
						WriteSettingCommandID.BATTERY_WARNING_THRESHOLD_MAX,
						WriteSettingCommandID.BATTERY_WARNING_THRESHOLD_MIN,
						UpdateBatteryWarningThreshold, "%");
				}
				_batteryWarningPoupVM.SliderValue = BatteryWarningThreshold;
				_batteryWarningPoupVM.UpdateLocalize(_BatteryWarningTextVM);
				return _batteryWarningPoupVM;
			}
		}

		/// <summary>
		/// The local threshold changes only after the device confirms the write; cancelling or
		/// being disconnected leaves it unchanged.
		/// </summary>
		private void UpdateBatteryWarningThreshold(bool isOk, int newValue)
		{
			if (isOk && IsBleConnected)
			{
				RsCommandApi.ShareInstance.WriteBatteryWarningThreshold(_ribbonModel, newValue, (res) =>
				{
					if (res.Status == BLEResponseStatus.Success)
					{
						BatteryWarningThreshold = newValue;
						UpdateRsInfo();
					}
				});
			}
		}

		public ICommand RefreshCommandClick { get; set; }
		/// <summary>
		/// Sends the height update first, then reloads through the same path used on page
		/// appearance.
		/// </summary>
		private void RefreshCommandClickHandle()
		{
			Task.Run(async () =>
			{
				await UpdateInformation();
				UpdateConnectionState(_didInit);
			});
		}

		private bool _isEnableRefresh = false;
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

		public ICommand LogClick { get; set; }
		private void LogClickHandle()
		{
			var msgLogData = new NavigationMessage { Parameter = DeviceSelected };
			MessagingCenter.Send(msgLogData, eNavigationMessage.LogDataCT.ToString());
		}

		public ICommand CountListClick { get; set; }
		private void CountListClickHandle()
		{
			// The count list page receives the current blade height as its parameter.
			var msgCountList = new NavigationMessage { Parameter = HeightPosition };
			MessagingCenter.Send(msgCountList, eNavigationMessage.CountListCT.ToString());
		}

		public ICommand RotateClick { get; set; }
		private void RotateClickHandle()
		{
			ConfirmRotate(Constants.RotateStatus.Right);
		}

		public ICommand ClearClick { get; set; }
		private void ClearClickHandle()
		{
			// The returned task is not awaited; FiberCount changes later, in the write callback,
			// on success.
			ClearFiberCount();
		}

		private int _bladeWare;
		public int BladeWare
		{
			get
			{
				return _bladeWare;
			}
			set
			{
				_bladeWare = value;
				PushPropertyChanged("BladeWare");
			}
		}

		private bool _iconButtonUp = true;
		public bool IconButtonUp
		{
			get
			{
				return _iconButtonUp;
			}
			set
			{
				_iconButtonUp = value;
				PushPropertyChanged("IconButtonUp");
			}
		}

		private bool _iconButtonDown = true;
		public bool IconButtonDown
		{
			get
			{
				return _iconButtonDown;
			}
			set
			{
				_iconButtonDown = value;
				PushPropertyChanged("IconButtonDown");
			}
		}

		private Constants.RotateStatus _rotateNofity = Constants.RotateStatus.None;
		public Constants.RotateStatus RotateNofity
		{
			get
			{
				return _rotateNofity;
			}
			set
			{
				_rotateNofity = value;
				PushPropertyChanged("RotateNofity");
			}
		}

		private Constants.TranslateStatus _translateNofity = Constants.TranslateStatus.None;
		public Constants.TranslateStatus TranslateNofity
		{
			get
			{
				return _translateNofity;
			}
			set
			{
				_translateNofity = value;
				PushPropertyChanged("TranslateNofity");
			}
		}

		private ObservableCollection<Counter> _listCounter;
		public ObservableCollection<Counter> ListCounter
		{
			get
			{
				return _listCounter;
			}
			set
			{
				_listCounter = value;
				PushPropertyChanged("ListCounter");
			}
		}

		private Constants.NotifyScrollWheelChange _notifyScrollWheelChange;
		public Constants.NotifyScrollWheelChange NotifyScrollWheelChange
		{
			get
			{
				return _notifyScrollWheelChange;
			}
			set
			{
				_notifyScrollWheelChange = value;
				PushPropertyChanged("NotifyScrollWheelChange");
			}
		}

		private int _fiberCount;
		public int FiberCount
		{
			get
			{
				return _fiberCount;
			}
			set
			{
				_fiberCount = value;
				PushPropertyChanged("FiberCount");
			}
		}

		/// <summary>
		/// Reading this property has a side effect. The first read, while the preference is unset
		/// and the user is not leaving, stores the TUTORIAL_CT marker and returns true; every later
		/// read returns false.
		/// </summary>
		public bool IsTutorial
		{
			get{
				if (DependencyService.Get<ISharePreference>().GetValue("TUTORIAL_CT", null) == null && !_backButtonClicked)
				{
					DependencyService.Get<ISharePreference>().UpdateValue("TUTORIAL_CT", "TUTORIAL_CT");
				    return true;
				}
				return false;
			}
		}

		#endregion
	}
}
