/*
 * Serves as the base for device screens. It tracks one selected Bluetooth device, forwards that
 * device's characteristic-change events to overridable hooks, and keeps a connection flag. It also
 * builds three header lines, using live device data while connected and the stored record
 * otherwise. SetRsItemModel assigns a device, subscribes to its connection-state event, can
 * refresh the connection state, and then re-registers notifications for RS devices.
 * BackButtonClickHandle detaches the handlers and clears the device. The nickname command passes a
 * lazily built popup whose save callback updates the name and refreshes the second header line.
 */
using System;
using WelmeBex.Bluetooth;
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using WelmeBex.Views;
using WelmeBex.Utils;
using WelmeBex.Models;
using WelmeBex.Database;
using WelmeBex.ViewModels.LanguagesModel;

namespace WelmeBex.ViewModels
{
    public abstract class TemplateViewModel : ScreenViewModel
    {
        private bool _isShowBluetoothIcon;
        private TopItemsModel _deviceSelected;
        /// <summary>
        /// Cache behind SaveSetting; reset to null on every DeviceSelected assignment.
        /// </summary>
        private RibbonStrippers _saveSetting = null;

        private InputPopupTextViewModel _nickNameLanguageVM;
        private InputPopupViewModel _nicknamePopVM;
        public override void HandleEvents()
        {
            // Sends the popup view model as the parameter. Reading NicknamePopVM also prefills its
            // text with the current nickname.
            EditNickNameClicked = new Command(() => {
                if (IsEventValid())
                {
                    MessagingCenter.Send<NavigationMessage>(new NavigationMessage(){Parameter = NicknamePopVM}, eNavigationMessage.EditDeviceNickname.ToString());
                }
            });
            base.HandleEvents();
        }

        public bool IsBluetoothConnectionVisible
        {
            get { return _isShowBluetoothIcon; }
            set
            {
                if(_isShowBluetoothIcon != value)
                {
                    _isShowBluetoothIcon = value;
                    PushPropertyChanged("IsBluetoothConnectionVisible");
                }
            }
        }

        public TopItemsModel DeviceSelected
        {
            get { return _deviceSelected; }
            set
            {
                _deviceSelected = value;
                // Drops the previous device's stored record so SaveSetting reloads it for the new
                // device.
                _saveSetting = null;
                // The icon follows device presence here. UpdateConnectionState later hides it
                // while the device is connecting.
                IsBluetoothConnectionVisible = _deviceSelected != null;
                if (_deviceSelected != null)
                {
                    // Removing each handler before adding it keeps exactly one subscription when
                    // the same device is assigned again. Removing a handler that is not attached
                    // does nothing.
                    _deviceSelected.DidCharacteristicChanged -= CharacteristicChanged;
                    _deviceSelected.DidCharacteristicChanged += CharacteristicChanged;
                    _deviceSelected.DidCharacteristicChangedFS -= CharacteristicChangedFS;
                    _deviceSelected.DidCharacteristicChangedFS += CharacteristicChangedFS;
                    _deviceSelected.DidCharacteristicChangedCT -= CharacteristicChangedCT;
                    _deviceSelected.DidCharacteristicChangedCT += CharacteristicChangedCT;
                }

                // All header lines depend on the device, so they are re-announced after it
                // changes.
                PushPropertyChanged("DeviceSelected");
                PushPropertyChanged("HeaderTextSection1");
                PushPropertyChanged("HeaderTextSection2");
            }
        }

        private void CharacteristicChanged(TopItemsModel item, int eventID, int eventVl,RibbonStripperLogs newLog)
        {
            // Only events from the currently selected device reach the hook; events from any other
            // item are dropped.
            if(DeviceSelected != null && DeviceSelected.Equals(item))
            {
                CharacteristicChangedHandle(item, eventID, eventVl, newLog);
            }
        }

        private void CharacteristicChangedFS(TopItemsModel item, int eventID, int eventVlOne, int eventVlTwo, FusionSplicerLog newLog)
        {
            if (DeviceSelected != null && DeviceSelected.Equals(item))
            {
                CharacteristicChangedHandleFS(item, eventID, eventVlOne, eventVlTwo, newLog);
            }
        }

        private void CharacteristicChangedCT(TopItemsModel item, int eventID, int rotationPosition, int heightPosition, int countNowPostion, int eventVl, CleaverLog newLog)
        {
            if (DeviceSelected != null && DeviceSelected.Equals(item))
            {
                CharacteristicChangedHandleCT(item, eventID, rotationPosition, heightPosition, countNowPostion, eventVl, newLog);
            }
        }

        /// <summary>
        /// The hooks are empty by default. A subclass overrides the one that matches its device's
        /// event shape: plain, FS or CT.
        /// </summary>
        protected virtual void CharacteristicChangedHandle(TopItemsModel item, int eventID, int eventVl, RibbonStripperLogs newLog)
        {

        }
        protected virtual void CharacteristicChangedHandleFS(TopItemsModel item, int eventID, int eventVlOne, int eventVlTwo, FusionSplicerLog newLog)
        {

        }
        protected virtual void CharacteristicChangedHandleCT(TopItemsModel item, int eventID, int rotationPosition, int heightPosition, int countNowPostion, int eventVl, CleaverLog newLog)
        {

        }
        public override void UpdateUILanguage()
        {
            base.UpdateUILanguage();
            PushPropertyChanged("HeaderTextSection1");
            PushPropertyChanged("HeaderTextSection2");
        }

        /// <summary>
        /// The item must be non-null, since its event is dereferenced right after assignment.
        /// Assigning first lets the state refresh and RegisterUserEvent see the new device.
        /// </summary>
        public async Task SetRsItemModel(TopItemsModel item, bool alsoUpdateConnectionState = true)
        {
            DeviceSelected = item;
            DeviceSelected.DidconenctionStateChanged -= UpdateConnectionStateHandle;
            DeviceSelected.DidconenctionStateChanged += UpdateConnectionStateHandle;
            if(alsoUpdateConnectionState)
            {
                UpdateConnectionState();
            }
            RegisterUserEvent();
        }

		public override void BackButtonClickHandle()
		{
            // Detaches the connection and plain characteristic handlers before the reference is
            // lost. Setting null then hides the icon and clears the cache.
            if (DeviceSelected != null)
            {
                DeviceSelected.DidconenctionStateChanged -= UpdateConnectionStateHandle;
                DeviceSelected.DidCharacteristicChanged -= CharacteristicChanged;
            }

            DeviceSelected = null;
            base.BackButtonClickHandle();
        }

        private void UpdateConnectionStateHandle()
        {
            UpdateConnectionState();
        }
        protected virtual void UpdateConnectionState(object sender = null)
        {
            // Without a device nothing changes, including IsBleConnected and the headers.
            if (DeviceSelected == null) return;

            if (DeviceSelected.IsConnecting)
            {
                IsBluetoothConnectionVisible = false;
            }else
            {
                IsBluetoothConnectionVisible = true;
            }

			// Only the Discovered state counts as connected. The model name, software revision and
			// live nickname all depend on this flag.
			IsBleConnected = DeviceSelected.ConnectionState == BLEState.Discovered;
            PushPropertyChanged("IsBleConnected");

            PushPropertyChanged("HeaderTextSection1");
            PushPropertyChanged("HeaderTextSection2");
            PushPropertyChanged("HeaderTextSection3");
        }

        /// <summary>
        /// Requires DeviceSelected to be non-null. Only an RsItemModel registers again here; CT
        /// and FS items register their events themselves when they reach Discovered.
        /// </summary>
        protected  void RegisterUserEvent()
        {
            // Registration also needs the ribbon model, which the device supplies through
            // GetRibbonModel.
            if(DeviceSelected.ConnectionState == BLEState.Discovered && _ribbonModel != null)
            {
                (DeviceSelected as RsItemModel)?.RegisterNotifyingEvent(DeviceSelected.ConnectionState, _ribbonModel);
            }
        }

        /// <summary>
        /// Not cached: each read asks the current device again and yields null when no device is
        /// selected.
        /// </summary>
        protected RibbonModel _ribbonModel
        {
            get
            {
                if (DeviceSelected != null) return DeviceSelected.GetRibbonModel();

                return null;
            }
        }

        protected RibbonStrippers SaveSetting
        {
            get
            {
                // Cached on first non-null read and cleared whenever DeviceSelected is assigned, so
                // it always holds the current device's stored record.
                if (_saveSetting == null && DeviceSelected != null)
                {
                    _saveSetting = DeviceSelected.DeviceDB;
                }
                return _saveSetting;
            }
        }
     
        public virtual string HeaderTextSection1
        {
            get
            {
                string output = string.Empty;
                // The model name shows only while connected, even when a stored record exists.
                if (IsBleConnected && _ribbonModel != null)
                {
                    output = (_ribbonModel.ModelName != null) ? _ribbonModel.ModelName : string.Empty;
                }
                return output;
            }
            set
            {
                // Assignments are discarded; the text is always computed.
                return;
            }
        }

        public virtual string HeaderTextSection2
        {
            get
            {
                string nickName = string.Empty;
                string serialNumber = string.Empty;
                // Live device values are used while connected, and the stored record otherwise.
                if (IsBleConnected)
                {
                    if (_ribbonModel != null)
                    {
                        nickName = string.IsNullOrEmpty(_ribbonModel.DeviceNickName) ? string.Empty : _ribbonModel.DeviceNickName;
                        serialNumber = string.IsNullOrEmpty(_ribbonModel.SerialNumber) ? string.Empty : _ribbonModel.SerialNumber;
                    }
                }
                else if(SaveSetting != null)
                {
                    nickName = string.IsNullOrEmpty(SaveSetting.NickName) ? string.Empty : SaveSetting.NickName;
                    serialNumber = string.IsNullOrEmpty(SaveSetting.SerialNo) ? string.Empty : SaveSetting.SerialNo;
                }

                string detailInfo = string.Empty;
                // Examples: nickname "Lab" with serial "123" gives "Lab (#123)". No nickname gives
                // "#123", and neither gives an empty string. A nickname with no serial gives "Lab
                // (#)".
                if (!string.IsNullOrEmpty(nickName))
                {
                    detailInfo = string.Format("{0} (#{1})", nickName, serialNumber);
                }
                else if (!string.IsNullOrEmpty(serialNumber))
                {
                    detailInfo = string.Format("#{0}", serialNumber);
                }


                return detailInfo;
            }
        }

        protected void UpdateRsInfo()
        {
            // Only RS items are refreshed; other device types are left untouched.
            if (DeviceSelected is RsItemModel)
            {
                (DeviceSelected as RsItemModel).UpdateData(false);
            }
        }

        public virtual string HeaderTextSection3 
        {
            get
            {
                // Requires a connection and a subclass that opts in through
                // IsShowHeaderTextSection3.
                if(IsBleConnected && IsShowHeaderTextSection3)
                {
                    if(DeviceSelected == null)
                    {
                        return string.Empty;
                    }
                    // Shows the localized version label, a space, and then the model's software
                    // revision.
                    return string.Format("{0} {1}", AppResources.INDIVIDUAL_MENU_DEVICE_VERSION, _ribbonModel.SoftwareRevision);
                }

                return string.Empty;
            }
        }

        protected virtual bool IsShowHeaderTextSection3
        {
            get { return false; }
        }

        public ICommand EditNickNameClicked { get; set; }

        /// <summary>
        /// Set by UpdateConnectionState from the device state; virtual so a screen can supply its
        /// own rule.
        /// </summary>
        public virtual bool IsBleConnected { get; set; }

        /// <summary>
        /// The setter discards values, so the type stays RS unless a subclass overrides the
        /// property.
        /// </summary>
        public virtual Utils.Constants.DeviceType DeviceType
        {
            get { return Utils.Constants.DeviceType.RS; }
            set { }
        }

        public InputPopupTextViewModel NickNameLanguageVM
        {
            get
            {
                if(_nickNameLanguageVM == null)
                {
                    // Built once on first read, so it keeps the texts of the language active at
                    // that moment.
                    _nickNameLanguageVM = new InputPopupTextViewModel(AppResources.EDIT_NICK_NAME_TITLE, AppResources.EDIT_NICK_NAME_MESSAGE, AppResources.CANCEL, AppResources.OK, "");
                }
                return _nickNameLanguageVM;
            }
        }

        public InputPopupViewModel NicknamePopVM 
        { 
            get
            {
                if(_nicknamePopVM == null)
                {
                    // The callback reads DeviceSelected when the user saves, so it acts on
                    // whichever device is selected then, not the one selected when the popup was
                    // built.
                    _nicknamePopVM = InputPopupViewModel.CreateEditNicknameVM(ScreenKey, (bool isSave, string result) =>
                        {
                            if(isSave && DeviceSelected != null)
                            {
                                ExecuteUpdateNickname(result, DeviceSelected, (bool res) => {
                                    if (res)
                                    {
                                        // The header is refreshed only when the update reports
                                        // success.
                                        PushPropertyChanged("HeaderTextSection2");
                                    }
                                });
                            }
                        });
                }
                // Runs on every read, so the popup opens with the current device's nickname, or
                // empty when no device is selected.
                _nicknamePopVM.InputText = DeviceSelected != null ? DeviceSelected.NickName : string.Empty;
                return _nicknamePopVM;
            }
        }

        public override void UnSubscribeToMessages()
        {
            base.UnSubscribeToMessages();
        }
    }
    
}
