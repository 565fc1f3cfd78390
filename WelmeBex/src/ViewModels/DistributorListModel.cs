/*
 * Drives the distributor picker screen, which offers a country dropdown and a list of distributors
 * for the chosen country. SetData stores the current selection and starts
 * LoadDistributorInformation, which compares a downloaded version file with the cached one,
 * refreshes the distributor table when needed and then parses it. ParserDistributorData groups
 * distributors by locale, maps display names to those locales, publishes the sorted names to
 * Countries and sends the dropdown index to preselect. CountrySelected and DistributorSelected
 * then fill the distributor list and send the chosen distributor through MessagingCenter. The
 * selection fields set in SetData must be in place before parsing, because the preselection and
 * Selected flags are computed from them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using WelmeBex.Database;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.Csv;
using System.Windows.Input;
using Xamarin.Forms;
using WelmeBex.Localize;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using System.Collections.ObjectModel;

namespace WelmeBex.ViewModels {
    public class DistributorListModel : ScreenViewModel {
        private string _phoneNumberLocal;
        /// <summary>
        /// Locale code of the selected country; it is a key of _groupDistributors, not a display
        /// name.
        /// </summary>
        private string _locale;
        private string _phoneNumberLongDistance;
        private string _distributorName;
        private string _emailSender;

        private Definitions _definitions;
        /// <summary>
        /// Display names produced by GetLocales, sorted alphabetically; CountrySelected indexes
        /// into this list.
        /// </summary>
        private List<string> _contries;
        /// <summary>
        /// Group keys (distributor Locale values) in the order they come from the dictionary; it is
        /// paired by position with the unsorted GetLocales result.
        /// </summary>
        private List<string> _contriesName;
        private ObservableCollection<DistributorViewModel> _distributors;
        /// <summary>
        /// Distributors grouped by their Locale, each list kept ordered by name.
        /// </summary>
        private Dictionary<string, List<Distributor>> _groupDistributors;
        /// <summary>
        /// Maps a display name from GetLocales to its group key, so a dropdown choice can be turned
        /// back into a locale.
        /// </summary>
        private Dictionary<string, string> _contriesCodeAndName;

        /// <summary>
        /// Starts true so the loading indicator shows until SetStatus(false) runs after parsing.
        /// </summary>
        private bool _isShowLoading = true;
        private bool _isShowMessageNoData;
        private bool _isShowData;
        private int index;
        /// <summary>
        /// Cached version file read from disk; it is read only while still null, so later loads
        /// reuse it.
        /// </summary>
        private DistributorVersion localFile;
        /// <summary>
        /// Dropdown position to preselect, first found in _contriesName order and then remapped to
        /// the sorted display list.
        /// </summary>
        private int countriesIndex;

        #region View bidding

        private AppSettingTextModel _language = new AppSettingTextModel();

        #endregion

        public DistributorListModel() {

        }

        /// <summary>
        /// Assigns the current selection, then starts loading without waiting for it to finish;
        /// Locale and PhoneNumberLocal must be set first because the preselection and Selected
        /// flags read them.
        /// </summary>
        public void SetData(string locale, string phone, string phoneLong, string name, string email) {
            Locale = locale;
            PhoneNumberLocal = phone;
            PhoneNumberLongDistance = phoneLong;
            DistributorName = name;
            EmailSender = email;
            LoadDistributorInformation();
        }

        #region Properties

        public override string BackButtonTitle {
            get {
                return Localize.Resource.AppResources.DISTRIBUTOR;
            }
        }

        public override bool IsShowSettingIcon {
            get {
                return false;
            }
        }

        public override eNavigationMessage ScreenKey {
            get {
                return eNavigationMessage.DistributorListScreen;
            }
        }

        public override BaseViewModel LanguageVM {
            get {
                return _language;
            }
        }

        public string PhoneNumberLocal {
            get { return _phoneNumberLocal; }
            set {
                if (_phoneNumberLocal != value) {
                    _phoneNumberLocal = value;
                    PushPropertyChanged("PhoneNumberLocal");
                }
            }
        }

        public List<String> Countries {
            get { return _contries; }
            set {
                if (_contries != value) {
                    _contries = value;
                    PushPropertyChanged("Countries");
                }
            }
        }

        public ObservableCollection<DistributorViewModel> Distributors {
            get { return _distributors; }
            set {
                if (_distributors != value) {
                    _distributors = value;
                    PushPropertyChanged("Distributors");
                }
            }
        }

        public bool ShowLoading {
            get { return _isShowLoading; }
            set {
                if (_isShowLoading != value) {
                    _isShowLoading = value;
                    PushPropertyChanged("ShowLoading");
                }
            }
        }

        public bool ShowMessageNoData {
            get { return _isShowMessageNoData; }
            set {
                if (_isShowMessageNoData != value) {
                    _isShowMessageNoData = value;
                    PushPropertyChanged("ShowMessageNoData");
                }
            }
        }

        public bool ShowData {
            get { return _isShowData; }
            set {
                if (_isShowData != value) {
                    _isShowData = value;
                    PushPropertyChanged("ShowData");
                }
            }
        }

        public string Locale {
            get { return _locale; }
            set {
                if (_locale != value) {
                    _locale = value;
                    PushPropertyChanged("Locale");
                }
            }
        }

        public string PhoneNumberLongDistance {
            get { return _phoneNumberLongDistance; }
            set {
                if (_phoneNumberLongDistance != value) {
                    _phoneNumberLongDistance = value;
                    PushPropertyChanged("PhoneNumberLongDistance");
                }
            }
        }

        public string DistributorName {
            get { return _distributorName; }
            set {
                if (_distributorName != value) {
                    _distributorName = value;
                    PushPropertyChanged("DistributorName");
                }
            }
        }

        public string EmailSender {
            get { return _emailSender; }
            set {
                if (_emailSender != value) {
                    _emailSender = value;
                    PushPropertyChanged("EmailSender");
                }
            }
        }

        #endregion Properties

        #region Events
        public ICommand ApplyClicked { get; set; }
        public Action<int> CountrySelected { get; set; }
        public ICommand DistributorSelected { get; set; }

        /// <summary>
        /// Base handlers are wired first, then the two screen actions.
        /// </summary>
        public override void HandleEvents() {
            base.HandleEvents();

            // The index refers to the sorted Countries list, so it is turned into a locale code
            // through _contriesCodeAndName before that locale's group is bound.
            CountrySelected = (i) => {
                Locale = _contriesCodeAndName[Countries[i]];
                Distributors = ConvertToBindingList(_groupDistributors[Locale]);
            };

            // The command parameter is expected to be the tapped DistributorViewModel; only its
            // wrapped Distributor is passed on.
            DistributorSelected = new Command((i) => {
                if (IsEventValid()) {
                    SaveDistributorInformation(((DistributorViewModel)i).Distributor);
                }
            });
        }

        #endregion Events

        /// <summary>
        /// Wraps each distributor for binding and marks as Selected those whose phone equals
        /// PhoneNumberLocal; string.Equals also treats two null values as equal.
        /// </summary>
        ObservableCollection<DistributorViewModel> ConvertToBindingList(List<Distributor> obj) {
            var ret = new ObservableCollection<DistributorViewModel>();
            for (int i = 0; i < obj.Count; i++) {
                var m = obj[i];
                ret.Add(new DistributorViewModel(m) {
                    Selected = string.Equals(PhoneNumberLocal, m.phone)
                });
            }
            return ret;
        }


        /// <summary>
        /// Loads the distributor information.
        /// </summary>
        public async Task LoadDistributorInformation() {
            //get local
            if (localFile == null && DependencyService.Get<IFileIO>().IsFileExisted("Distributor", "DistributorVersion.xml")) {

                // XML parsing runs on a worker thread so the caller is not blocked.
                localFile = await Task<DistributorVersion>.Run(() => {
                    return (DistributorVersion)XmlParser.ReadXML(typeof(DistributorVersion), "Distributor", "DistributorVersion.xml");
                });

            }

            var fileIO = DependencyService.Get<IFileIO>();

            // Downloads into a _tmp file; a null result means either no connection or a failed
            // download.
            var newestFile = await StartDownLoadDistributorVersion();

            // if we cannot download mean not have network connection
            if (newestFile == null) {
                await Task.Delay(300);
                MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.CannotDownloadFile.ToString());
                // if local exist then show data
                if (localFile != null &&
                  fileIO.IsFileExisted("Distributor", "DistributorTable_UTF8.xml")) {
                    // Without a download the cached table is still shown, but only when both the
                    // cached version and the table file exist.
                    LoadDataFromLocal();
                }
            }
            // if local not exist and we can download files, yes mean first time use app
            // and compare new version and old version
            else if (localFile == null ||
                   !localFile.Update.version.Equals(newestFile.Update.version) ||
                   !fileIO.IsFileExisted("Distributor", "DistributorTable_UTF8.xml")) {
                // Reached on first use, on a version change, or when the table file is missing.
                var result = await StartDownLoadDistributorList();
                if (result == null) {
                    // After a failed table download the temporary version file is removed, so the
                    // cached version file stays paired with the table it describes.
                    fileIO.Delete("Distributor", "DistributorVersion_tmp.xml");
                    await Task.Delay(300);
                    MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.CannotDownloadFile.ToString());
                } else {
                    // Both temporary files replace the cached ones, version first and then table,
                    // before the new table is parsed.
                    fileIO.Rename("Distributor", "DistributorVersion_tmp.xml", "DistributorVersion.xml");
                    fileIO.Rename("Distributor", "DistributorTable_UTF8_tmp.xml", "DistributorTable_UTF8.xml");
                    LoadDataFromLocal();
                }
            }
            //local exist and can download then
            else if (localFile.Update.version.Equals(newestFile.Update.version)) {
                // By this point localFile is set, the versions match and the table exists, so only
                // the temporary version file is discarded and the cached table is reused.
                fileIO.Delete("Distributor", "DistributorVersion_tmp.xml");
                LoadDataFromLocal();
            }
        }

        /// <summary>
        /// Reads the cached table into _definitions, which ParserDistributorData and SetStatus
        /// depend on.
        /// </summary>
        private async void LoadDataFromLocal() {
            _definitions = (Definitions)XmlParser.ReadXML(typeof(Definitions), "Distributor", "DistributorTable_UTF8.xml");
            await ParserDistributorData();
        }


        /// <summary>
        /// Starts the down load distributor version.
        /// </summary>
        /// <returns>The down load distributor version.</returns>
        public async Task<DistributorVersion> StartDownLoadDistributorVersion() {
            return await Task<DistributorVersion>.Run(() => {
                DistributorVersion obj = null;

                // The download is attempted only when a connection is reported, and parsing
                // happens only after a successful download.
                if (DependencyService.Get<INativeApp>().IsCheckInternetConnection() &&
                    DependencyService.Get<IDownloadHelper>().DownLoad("https://www.splicer-vendor.example/dev/splicers/common/Distributors/Telecom/DistributorVersion.xml", "Distributor", "DistributorVersion_tmp.xml")) {
                    obj = (DistributorVersion)XmlParser.ReadXML(typeof(DistributorVersion), "Distributor", "DistributorVersion_tmp.xml");
                }

                return obj;
            });
        }

        /// <summary>
        /// Starts the down load distributor list.
        /// </summary>
        /// <returns>The down load distributor list.</returns>
        public async Task<Definitions> StartDownLoadDistributorList() {
            // Same pattern as the version download, but it fetches the full distributor table into
            // its own _tmp file.
            return await Task<Definitions>.Run(() => {
                Definitions obj = null;

                if (DependencyService.Get<INativeApp>().IsCheckInternetConnection() &&
                 DependencyService.Get<IDownloadHelper>().DownLoad("https://www.splicer-vendor.example/dev/splicers/common/Distributors/Telecom/DistributorTable_UTF8.xml", "Distributor", "DistributorTable_UTF8_tmp.xml")) {
                    obj = (Definitions)XmlParser.ReadXML(typeof(Definitions), "Distributor", "DistributorTable_UTF8_tmp.xml");
                }

                return obj;
            });
        }

        private async Task ParserDistributorData() {
            // Grouping, localisation and index search run on a worker thread; the resulting sorted
            // display names are returned to be bound on the main thread.
            var contriesName = await Task<List<string>>.Run(() => {
                // Existing collections are cleared and reused, so a repeated parse starts from
                // empty groups.
                if (_groupDistributors == null) {
                    _groupDistributors = new Dictionary<string, List<Distributor>>();
                } else {
                    _groupDistributors.Clear();
                }

                if (_contriesCodeAndName == null) {
                    _contriesCodeAndName = new Dictionary<string, string>();
                } else {
                    _contriesCodeAndName.Clear();
                }

                foreach (var distributor in _definitions.Distributors) {
                    // Each insert into an existing group re-sorts it by name; for example a group
                    // holding B that receives A becomes [A, B].
                    if (_groupDistributors.ContainsKey(distributor.Locale)) {
                        var list = _groupDistributors[distributor.Locale];
                        list.Add(distributor);
                        list = list.OrderBy(o => o.name).ToList();
                        _groupDistributors[distributor.Locale] = list;
                    } else {
                        List<Distributor> list = new List<Distributor>();
                        list.Add(distributor);
                        _groupDistributors.Add(distributor.Locale, list);
                    }
                }

                _contriesName = _groupDistributors.Keys.ToList();

                //get local languages 
                var curLang = DependencyService.Get<ISharePreference>().GetValue("language", null);
                // The stored "language" preference is matched against the enum names; anything
                // absent or unrecognised falls back to English.
                var language = Constants.Language.English;
                if (curLang != null) {
                    if (curLang.Equals(Constants.Language.Chinese.ToString())) {
                        language = Constants.Language.Chinese;
                    } else if (curLang.Equals(Constants.Language.Japan.ToString())) {
                        language = Constants.Language.Japan;
                    }
                }


                var locales = DependencyService.Get<ILocalize>().GetLocales(_contriesName, language);

                // Pairs names and keys by position, so GetLocales must return one name per key in
                // the same order; a repeated display name would make Add throw.
                for (int i = 0; i < locales.Count; i++) {
                    _contriesCodeAndName.Add(locales[i], _contriesName[i]);
                }

                // Sorting only reorders the returned names; the mapping built above is unaffected.
                locales.Sort();

                //find index of countries name
                countriesIndex = 0;
                // Without both a locale and a phone there is nothing to preselect, and index 0 is
                // used unchanged.
                if (!string.IsNullOrEmpty(Locale) && !string.IsNullOrEmpty(PhoneNumberLocal)) {
                    for (int i = 0; i < _contriesName.Count; i++) {
                        var s = _contriesName[i];
                        if (s.Equals(Locale)) {
                            var exist = false;
                            var distributors = _groupDistributors[s];
                            for (int j = 0; j < distributors.Count; j++) {
                                if (distributors[j].phone.Equals(PhoneNumberLocal)) {
                                    exist = true;
                                    break;
                                }
                            }
                            // The saved locale counts only when one of its distributors still has
                            // the saved phone; otherwise the index stays 0.
                            if (!exist) {
                                break;
                            }

                            countriesIndex = i;
                            break;
                        }
                    }

                    //find index after sorted
                    var keyValuePair = _contriesCodeAndName.ElementAt(countriesIndex);
                    // Converts the position in insertion order to the position in the sorted list;
                    // for example entries Japan then China, with index 0, end at index 1 after
                    // sorting to China, Japan.
                    for (int i = 0; i < locales.Count(); i++) {
                        if (keyValuePair.Key.Equals(locales[i])) {
                            countriesIndex = i;
                        }
                    }
                }

                return locales;
            });

            // Countries is posted to the main thread before the dropdown index is sent, with a
            // pause in between.
            Device.BeginInvokeOnMainThread(() => {
                Countries = contriesName;
            });

            await Task.Delay(1000);

            Device.BeginInvokeOnMainThread(() => {
                MessagingCenter.Send<NavigationMessage>(new NavigationMessage {
                    Parameter = countriesIndex
                }, eNavigationMessage.SetDropdownMenu.ToString());
                // Loading ends here, and the no-data or data view is chosen from _definitions.
                SetStatus(false);
            });

        }

        /// <summary>
        /// With false, no-data shows only when _definitions is null and data shows otherwise; with
        /// true, both are hidden while loading.
        /// </summary>
        public void SetStatus(bool isShowLoading) {
            ShowLoading = isShowLoading;
            if(!isShowLoading) {
                ShowMessageNoData = _definitions == null;
                ShowData = !ShowMessageNoData;
            }else {
                ShowMessageNoData = false;
                ShowData = false;
            }
        }

        /// <summary>
        /// A null distributor sends no selection, but the popup-close message is sent in every
        /// case.
        /// </summary>
        private void SaveDistributorInformation(Distributor distributor) {
            if (distributor != null) {
                MessagingCenter.Send<NavigationMessage>(new NavigationMessage { Parameter = distributor }, eNavigationMessage.DistributorSelected.ToString());
            }
            MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.CloseDistributorPopup.ToString());
        }
    }// end of DistributorListModels


    /// <summary>
    /// to fit data with client selected
    /// </summary>
    public class DistributorViewModel : BaseViewModel {
        /// <summary>
        /// Wrapped model; Name and Phone read straight through to it, so it must not be null.
        /// </summary>
        public Distributor Distributor;

        private bool _selected;

        public DistributorViewModel(Distributor obj) {
            Distributor = obj;
        }

        public string Name {
            get { return Distributor.name; }
        }

        public string Phone {
            get { return Distributor.phone; }
        }

        /// <summary>
        /// Raises the change only when the value actually changes, so rebinding the same state
        /// causes no extra UI updates.
        /// </summary>
        public bool Selected {
            get { return _selected; }
            set {
                if (_selected != value) {
                    _selected = value;
                    PushPropertyChanged("Selected");
                }
            }
        }
    }
}
