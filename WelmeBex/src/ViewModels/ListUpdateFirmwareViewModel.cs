/*
 * Drives the firmware update screen: the header follows the selected device tab, and the list
 * holds firmware files read from a per-type folder. Setting TabModel (or changing language) runs
 * UpdateHeader, which starts LoadFirmwareInformation for RS and CT tabs. Loading builds a new file
 * collection, swaps it in and sets the loading, data and empty flags. Picking a file marks that
 * entry selected and keeps its firmware in SelectedFirmware, which the select-device command sends
 * to navigation.
 */
using WelmeBex.Csv;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using WelmeBex.Models;
using WelmeBex.Bluetooth;

namespace WelmeBex.ViewModels
{
    public class ListUpdateFirmwareViewModel : TemplateViewModel
    {
        public ListUpdateFirmwareViewModel()
        {
        }

        /// <summary>
        /// Backing field for SelectedFirmware; its setter raises no change notification.
        /// </summary>
        private Update _updateInformation;

        public override string BackButtonTitle { get { return WelmeBex.Localize.Resource.AppResources.UPDATE_FIRMWARE; } }

        private Constants.DeviceType _deviceType;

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
        #region handle header

        private TopViewTabModel _tabModel = null;

        public TopViewTabModel TabModel
        {
            get { return _tabModel; }
            set
            {
                if (_tabModel != value)
                {
                    _tabModel = value;
                    PushPropertyChanged("TabModel");

                    // Only runs when a different tab model is set, so setting the same instance
                    // again does not reload the list.
                    UpdateHeader();
                }
            }
        }

        public void UpdateHeader()
        {
            if (TabModel == null) return;
            DeviceType = TabModel.Type;
            switch (TabModel.Type)
            {
                case Constants.DeviceType.RS:
                    HeaderTextSection1 = _language.TitleRS;
                    // Not awaited: the header is set at once and the list fills in later, so
                    // SelnodorFiles may still hold the previous tab's files for a moment.
                    LoadFirmwareInformation();
                    break;
                // The FS tab gets a header but no file reload, so its list keeps whatever the
                // previous load produced.
                case Constants.DeviceType.FS:
                    HeaderTextSection1 = _language.TitleFS;
                    break;
                case Constants.DeviceType.CT:
                    HeaderTextSection1 = _language.TitleCT;
                    LoadFirmwareInformation();
                    break;
            }
        }

        public override void UpdateUILanguage()
        {
            base.UpdateUILanguage();
            // Re-running the header after a language change also reloads the file list for RS and
            // CT tabs.
            UpdateHeader();
        }

        #endregion

        #region Instance Property
        private bool _isShowData = false;


        public bool IsShowData
        {
            get
            {
                return _isShowData;
            }
            set
            {
                if (_isShowData != value)
                {
                    _isShowData = value;
                    PushPropertyChanged("IsShowData");
                }
            }
        }

        private bool _isShowLoading = true;


        public bool IsShowLoading
        {
            get
            {
                return _isShowLoading;
            }
            set
            {
                if (_isShowLoading != value)
                {
                    _isShowLoading = value;
                    PushPropertyChanged("IsShowLoading");
                }
            }
        }

        private bool _isShowNoData = false;

        public bool IsShowNoData
        {
            get
            {
                return _isShowNoData;
            }
            set
            {
                if (_isShowNoData != value)
                {
                    _isShowNoData = value;
                    PushPropertyChanged("IsShowNoData");
                }
            }
        }

        /// <summary>
        /// Folder choice: RS reads "Firmware/RS" and any other type reads "Firmware/CT". A null
        /// listing gives an empty collection, which SetState turns into the no-data view.
        /// </summary>
        public async Task LoadFirmwareInformation()
        {
            var fileIO = DependencyService.Get<IFileIO>();
            string[] List = null;
            if (TabModel.Type.Equals(Constants.DeviceType.RS))
            {
                List = fileIO.GetListFirmwareFile("Firmware/RS");
            }
            else
            {
                List = fileIO.GetListFirmwareFile("Firmware/CT");
            }

            ObservableCollection<FirmwareFileViewModel> tmp = new ObservableCollection<FirmwareFileViewModel>();
            if (List != null)
            {
                foreach (var file in List)
                {
                    FirmwareFileViewModel vm = new FirmwareFileViewModel(file);
                    tmp.Add(vm);
                }
            }

            // The whole collection is replaced instead of filled in place, so the view gets one
            // SelnodorFiles change rather than one per item.
            SelectedFirmware = null;
            SelnodorFiles = tmp;

            SetState(false);
        }

        private ObservableCollection<FirmwareFileViewModel> selnodorFiles;

        public ObservableCollection<FirmwareFileViewModel> SelnodorFiles
        {
            get
            {
                return selnodorFiles;

            }
            set
            {
                if (selnodorFiles != value)
                {
                    selnodorFiles = value;
                    PushPropertyChanged("SelnodorFiles");
                }
            }
        }

        /// <summary>
        /// Keeps the three view flags exclusive: while loading, only the spinner shows; otherwise
        /// data shows when the list has at least one file, and the empty message shows when it has
        /// none.
        /// </summary>
        public void SetState(bool isLoading)
        {
            IsShowLoading = isLoading;
            if (!IsShowLoading)
            {
                IsShowData = (this.SelnodorFiles != null && this.SelnodorFiles.Count > 0);
                IsShowNoData = !IsShowData;
            }
            else
            {
                IsShowData = false;
                IsShowNoData = false;
            }
        }

        #endregion

        private string _headerTextSection1;
        public override string HeaderTextSection1
        {
            get { return _headerTextSection1; }
            set
            {
                if (_headerTextSection1 != value)
                {
                    _headerTextSection1 = value;
                    PushPropertyChanged("HeaderTextSection1");
                }
            }
        }
        public override void HandleEvents()
        {
            base.HandleEvents();
            this.SelectDeviceClick = new Command(
               () =>
               {
                   // Navigates only after a firmware has been picked; a tap with nothing selected
                   // is ignored.
                   if (IsEventValid() && SelectedFirmware != null)
                   {

                       MessagingCenter.Send<NavigationMessage>(new NavigationMessage
                       {
                           Parameter = SelectedFirmware
                       }
                           , eNavigationMessage.ShowDeviceSelection.ToString());
                   }
               });

            this.SelnodorFileSelected = new Command((i) =>
             {
                 // The selected item's Firmware is kept, then every list entry is re-marked so
                 // only entries whose Name equals its file_name stay selected.
                 SelectedFirmware = (((FirmwareFileViewModel)i).Firmware);
                 for (var index = 0; index < SelnodorFiles.Count; index++)
                 {
                     SelnodorFiles[index].Selected = SelnodorFiles[index].Name.Equals(SelectedFirmware.file_name);
                 }
             });


        }
        public Update SelectedFirmware
        {
            get
            {
                return _updateInformation;
            }
            set
            {
                _updateInformation = value;
            }
        }
        public override eNavigationMessage ScreenKey
        {
            get
            {
                return eNavigationMessage.UpdateFirmware;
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

        public ICommand SelectDeviceClick { get; set; }
        public ICommand SelnodorFileSelected { get; set; }
    }
}
