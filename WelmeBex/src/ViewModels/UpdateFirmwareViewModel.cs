/*
 * Shows the newest firmware information for the device chosen on a tab and keeps a local copy of
 * that information and its binary in a per-device folder. Setting TabModel sets DeviceType through
 * UpdateHeader, and DeviceType in turn picks the folder and the two download addresses, so the tab
 * must be set before LoadFirmwareInformation runs. LoadFirmwareInformation reads the cached
 * information file once and downloads the newest one under a temporary name. It fetches the binary
 * under a temporary name when the version differs or the local binary is missing, and renames both
 * into place only after the binary succeeds. SetData and SetState then fill the version, date and
 * size fields and switch between the loading, data and no-data views.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using System;
using System.Threading.Tasks;
using WelmeBex.Utils;
using Xamarin.Forms;
using WelmeBex.ViewModels.LanguagesModel;
using System.Windows.Input;
using WelmeBex.Csv;
using static WelmeBex.Utils.Constants;
using WelmeBex.ViewModels.Base;
using Xamarin.Forms.Internals;
namespace WelmeBex.ViewModels
{
    public class UpdateFirmwareViewModel : TemplateViewModel
    {
        /// <summary>
        /// Backing field of LastestFirmware; null means there is no firmware information to show.
        /// </summary>
        private Update _updateInformation;
        /// <summary>
        /// Counts quick successive version taps; _lastTimeHideMenu holds the time of the last
        /// counted tap, and HideMenuClickTime is the count that opens the password popup.
        /// </summary>
        private int _hideMenuCount;
        private DateTime _lastTimeHideMenu;
        private const int HideMenuClickTime = 7;
        /// <summary>
        /// Compared against the popup input in VersionClick.
        /// </summary>
        private const string PASSWORD = "<HIDDEN_MENU_PASSWORD>";
        private DeviceType _deviceType;
        public UpdateFirmwareViewModel()
            : base()
        {

        }

        public override string BackButtonTitle
        {
            get
            {
                return AppResources.UPDATE_FIRMWARE;
            }
        }   
        
        public override DeviceType DeviceType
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

        private TopViewTabModel _tabModel;
        public TopViewTabModel TabModel
        {
            get
            {
                return _tabModel;
            }

            set
            {
                if(_tabModel != value)
                {
                    _tabModel = value;
                    PushPropertyChanged("TabModel");
                    UpdateHeader();
                }
            }
        }

        private bool _isShowData;
        public bool IsShowData
        {
            get
            {
                return _isShowData;
            }

            set
            {
                if(_isShowData != value)
                {
                    _isShowData = value;
                    PushPropertyChanged("IsShowData");
                }
            }
        }

        /// <summary>
        /// Starts true so the screen shows the loading state until SetState(false) is called.
        /// </summary>
        private bool _isShowLoading = true;
        public bool IsShowLoading
        {
            get
            {
                return _isShowLoading;
            }

            set
            {
                if(_isShowLoading != value)
                {
                    _isShowLoading = value;
                    PushPropertyChanged("IsShowLoading");
                }
            }
        }
        
        private bool _isShowNoData;
        public bool IsShowNoData
        {
            get
            {
                return _isShowNoData;
            }

            set
            {
                if(_isShowNoData != value)
                {
                    _isShowNoData = value;
                    PushPropertyChanged("IsShowNoData");
                }
            }            
        }


        /// <summary>
        /// Information read from the cached file; it is loaded at most once while null and then
        /// reused by later LoadFirmwareInformation calls.
        /// </summary>
        UpdateInformation localFile;

        /// <summary>
        /// Only CT has its own address; every other device type, FS included, uses the RS one.
        /// FirmwareFolder and BinaryURL split the same way.
        /// </summary>
        public string FirmwareUrl
        {
            get
            {
                if (DeviceType == DeviceType.CT)
                {
                    return "https://updates.example/dev/splicers/Tools/CT/Update/UpdateInformation.xml";
                }
                return "https://updates.example/dev/splicers/Tools/RS/Update/UpdateInformation.xml";
            }
        }

        public string FirmwareFolder
        {
            get
            {
                if (DeviceType == DeviceType.CT)
                {
                    return "Firmware/CT";
                }
                return "Firmware/RS";
            }
        }

        public string BinaryURL
        {
            get
            {
                if (DeviceType == DeviceType.CT)
                {
                    return "https://updates.example/dev/splicers/Tools/CT/Update/Bin/";
                }
                return "https://updates.example/dev/splicers/Tools/RS/Update/Bin/";
            }
        }


        /// <summary>
        /// Returns early without a tab. Otherwise it copies the tab's type into DeviceType, which
        /// changes the folder and addresses, and picks the localized header for RS, FS or CT; other
        /// types keep the previous header.
        /// </summary>
        public void UpdateHeader()
        {
            if (TabModel == null)
                return;
            DeviceType = TabModel.Type;
            switch (TabModel.Type)
            {
                case DeviceType.RS:
                    HeaderTextSection1 = _language.TitleRS;
                    break;
                case DeviceType.FS:
                    HeaderTextSection1 = _language.TitleFS;
                    break;
                case DeviceType.CT:
                    HeaderTextSection1 = _language.TitleCT;
                    break;
                default:
                    break;
            }
        }

        private UpdateFirmwareTextViewModel _language = new UpdateFirmwareTextViewModel();
        public override BaseViewModel LanguageVM
        {
            get
            {
                return _language;
            }
        }

        /// <summary>
        /// Re-runs UpdateHeader so the header title follows the new language.
        /// </summary>
        public override void UpdateUILanguage()
        {
            base.UpdateUILanguage();
            UpdateHeader();
        }

        /// <summary>
        /// Example: the cached version differs from the downloaded one, so the binary is fetched
        /// under a temporary name. On success both temporary files are renamed over the cached ones
        /// and the new data is shown. On failure the temporary information file is deleted and the
        /// cached data is shown if its binary still exists.
        /// </summary>
        public async Task LoadFirmwareInformation()
        {
            if(localFile == null)
            {
                if(DependencyService.Get<IFileIO>().IsFileExisted(FirmwareFolder, "UpdateInformation.xml"))
                {
                    localFile = await Task.Run(() => {
                        return (UpdateInformation)WelmeBex.Utils.XmlParser.ReadXML(typeof(UpdateInformation), FirmwareFolder, "UpdateInformation.xml");
                    });
                }
            }

            IFileIO fileIO = DependencyService.Get<IFileIO>();

            // Null when there is no connection or the download fails.
            var newestFile = await StartDownLoadFirmwareInfo();

            // After a one-second delay the error message is sent, and the cached information is
            // shown only when its binary file is still present.
            if(newestFile == null)
            {
                DependencyService.Get<INativeApp>().WriteLog("Download"," Cannot download file");
                await Task.Delay(1000);
                MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.CannotDownloadFile.ToString());
                if (localFile != null && fileIO.IsFileExisted(FirmwareFolder, localFile.Update.file_name))
                {
                    SetData(localFile);
                }
            }
            else
            {
                DependencyService.Get<INativeApp>().WriteLog("Download", " DID download file");
                // Fetch the binary when there is no cached information, its version differs, or
                // its binary file is gone.
                if (localFile == null || (!localFile.Update.version.Equals(newestFile.Update.version)) || !fileIO.IsFileExisted(FirmwareFolder, localFile.Update.file_name))
                {
                    
                    // Downloading under a temporary name keeps a failed download from replacing
                    // the binary on disk. Replace changes every dot: "fw.bin" becomes "fw_tmp.bin"
                    // and "a.b.bin" becomes "a_tmp.b_tmp.bin"; the rename below maps it back to
                    // the exact original name either way.
                    string fileBinaryTmp = newestFile.Update.file_name.Replace(".", "_tmp.");
                    bool isDownloadSucceed = await StartDownloadFirmwareBinary(BinaryURL + newestFile.Update.file_name, fileBinaryTmp); 
                    if (!isDownloadSucceed)
                    {
                        // Dropping the temporary information file keeps the cached
                        // UpdateInformation.xml describing the binary actually on disk.
                        fileIO.Delete(FirmwareFolder, "UpdateInformation_tmp.xml");
                        await Task.Delay(1000);
                        MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.CannotDownloadFile.ToString());
                        if (localFile != null && fileIO.IsFileExisted(FirmwareFolder, localFile.Update.file_name))
                        {
                            SetData(localFile);
                        }
                        SetState(false);
                        return;
                    }
                    else
                    {
                        // The information file is renamed only after the binary download
                        // succeeded, so the two stay in step.
                        fileIO.Rename(FirmwareFolder, "UpdateInformation_tmp.xml", "UpdateInformation.xml");
                        fileIO.Rename(FirmwareFolder, fileBinaryTmp, newestFile.Update.file_name);
                    }
                }
                else if (localFile.Update.version.Equals(newestFile.Update.version))
                {
                    // Reached only when cached information exists, its version matches and its
                    // binary is present, so the downloaded copy is just discarded.
                    fileIO.Delete(FirmwareFolder, "UpdateInformation_tmp.xml");
                }

                SetData(newestFile);
                SetState(false);
            }

        }

        /// <summary>
        /// LastestFirmware is set at once so SetState can read it right after. The bound text
        /// fields go through Device.BeginInvokeOnMainThread, so they change on the UI thread, later
        /// than LastestFirmware.
        /// </summary>
        void SetData(UpdateInformation data)
        {
            LastestFirmware = data.Update;
            Device.BeginInvokeOnMainThread(() =>
            {
                Version = LastestFirmware.version;
                Date = LastestFirmware.date;
                Size = LastestFirmware.file_size;
            });
        }

        /// <summary>
        /// While loading, both views are hidden; otherwise exactly one of data and no-data is
        /// visible, chosen by whether LastestFirmware is set.
        /// </summary>
        public void SetState(bool isLoading)
        {
            IsShowLoading = isLoading;
            if (!IsShowLoading)
            {
                IsShowData = LastestFirmware != null;
                IsShowNoData = LastestFirmware == null;
            }
            else
            {
                IsShowData = false;
                IsShowNoData = false;
            }
        }

        /// <summary>
        /// Runs on a background task and saves the file as UpdateInformation_tmp.xml so the cached
        /// information stays intact until the binary succeeds; returns null without a connection or
        /// when the download reports failure.
        /// </summary>
        public async Task<UpdateInformation> StartDownLoadFirmwareInfo()
        {

            return await Task.Run(() =>
            {
                UpdateInformation fileDowload = null;
                if (DependencyService.Get<INativeApp>().IsCheckInternetConnection() && DependencyService.Get<IDownloadHelper>().DownLoad(FirmwareUrl, FirmwareFolder, "UpdateInformation_tmp.xml"))
                    fileDowload = (UpdateInformation)WelmeBex.Utils.XmlParser.ReadXML(typeof(UpdateInformation), FirmwareFolder, "UpdateInformation_tmp.xml");
                
                return fileDowload;
            });
        }

        /// <summary>
        /// Returns false without a connection; otherwise returns the download helper's result, with
        /// the file saved in the current device's firmware folder.
        /// </summary>
        public async Task<bool> StartDownloadFirmwareBinary(string url, string fileName)
        {
            return await Task.Run(() =>
            {
                bool isSuccess = false;
                if (DependencyService.Get<INativeApp>().IsCheckInternetConnection())
                {
                    isSuccess = DependencyService.Get<IDownloadHelper>().DownLoadFile(url, FirmwareFolder, fileName);
                }
                return isSuccess;
            });
        }
        private string _headerTextSection1;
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

        public ICommand SelectDeviceClick { get; set; }

        public ICommand VersionClick { get; set; }

        public override void HandleEvents()
        {
            base.HandleEvents();
            SelectDeviceClick = new Command(() => 
            {
                if (IsEventValid())
                {
                    // Passes the current firmware information, which may be null, to the device
                    // selection screen.
                    MessagingCenter.Send<NavigationMessage>(new NavigationMessage() {  Parameter = LastestFirmware }, eNavigationMessage.ShowDeviceSelection.ToString());
                }
            });

            VersionClick = new Command(() =>
            {
                // A tap is counted when it is the first or comes less than 500 ms after the
                // previous counted tap; a slower tap restarts the count at 1. Example: seven taps
                // 300 ms apart reach 7 and open the popup, while an 800 ms pause after the fourth
                // tap resets the count to 1.
                if (_hideMenuCount == 0 || (_hideMenuCount > 0 && DateTime.Now.Subtract(_lastTimeHideMenu).TotalMilliseconds < 500))
                {
                    _hideMenuCount++;
                    _lastTimeHideMenu = DateTime.Now;
                }
                else
                {
                    _hideMenuCount = 0;
                    _hideMenuCount++;
                    _lastTimeHideMenu = DateTime.Now;
                }
                if (_hideMenuCount == HideMenuClickTime)
                {
                    // Clearing the count here lets the next seven quick taps open the popup again.
                    _hideMenuCount = 0;
                    var passwordLanguage = new InputPopupTextViewModel(AppResources.APP_SETTING_PASSWORD_TITLE,
                       AppResources.APP_SETTING_PASSWORD_RANGE,
                       AppResources.CANCEL,
                       AppResources.OK,
                       AppResources.APP_SETTING_PASSWORD_INCORRECT);

                    // Input length is limited to 1 to 128 under the BYTES check type, entered with
                    // the default keyboard.
                    var rangeInput = new InputRange(1, 128, InputCheckType.BYTES, Keyboard.Default);

                    var vm = new InputPopupViewModel(passwordLanguage, eNavigationMessage.ShowPasswordDialog, rangeInput);

                    // On OK a matching input opens the hidden firmware list for the current tab,
                    // and a wrong or empty input only shows the warning; cancel does nothing.
                    vm.DidFinishInput += (isOk, input) =>
                    {
                        if (isOk)
                        {
                            if (!string.IsNullOrEmpty(vm.InputText) && vm.InputText.Equals(PASSWORD))
                            {
                                MessagingCenter.Send<NavigationMessage>(new NavigationMessage() { Parameter = TabModel }, eNavigationMessage.ShowListUpdateFirmware.ToString());
                            }
                            else
                            {
                                vm.WarningVisible = true;
                            }
                        }
                    };

                    MessagingCenter.Send<NavigationMessage>(new NavigationMessage() { Parameter = vm }, eNavigationMessage.ShowPasswordDialog.ToString());
                }
            });
        }


        public Models.Update LastestFirmware
        {
            get {
                return _updateInformation;
            }
            // Notifies on every assignment, even when the same value is set again.
            set
            {
                _updateInformation = value;
                PushPropertyChanged("LastestFirmware");
            }
        }

        string version;
        public string Version
        {
            get
            {
                return version;
            }
            // Version, Date and Size raise change notices on every set, even when the value is
            // unchanged.
            set
            {
                if (version != value)
                {
                    version = value;
                }
                PushPropertyChanged("Version");
            }
        }

        string date;
        public string Date
        {
            get
            {
                return date;
            }
            set
            {
                if (date != value)
                {
                    date = value;
                }
                PushPropertyChanged("Date");
            }
        }

        string size;
        public string Size
        {
            get
            {
                return size;
            }
            set
            {
                if(size != value)
                {
                    size = value;
                }
                PushPropertyChanged("Size");
            }
        }

       
        public override eNavigationMessage ScreenKey
        {
            get
            {
                return eNavigationMessage.UpdateFirmware;
            }
        }
    }
}
