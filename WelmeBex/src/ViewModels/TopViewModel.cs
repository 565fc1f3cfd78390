/*
 * Builds the top screen's three device tabs and keeps their selection, scan lifecycle and
 * serial-number-update mode in step. The constructor builds the tabs with LoadTab before it sets
 * SelectedTabIndex, because that setter walks ListPages. Tab clicks then move the selection and
 * tell each tab to start or stop its Bluetooth scan. SetUpdateSerialNoMode pushes the mode flag to
 * every tab and switches the screen key, the back button and its title. CheckAppVersion runs apart
 * from the tabs: it downloads two version descriptions and sends an update prompt for each newer
 * entry that matches the installed app's store.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views.Customs;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    /// <summary>
    /// Top screen that hosts the three device tabs, ribbon strippers at index 0, cleavers at index 1
    /// and fusion splicers at index 2, and also serves as the serial-number update scene when
    /// IsUpdateSerialNoMode is set.
    /// </summary>
    public class TopViewModel : ScreenViewModel
    {
        /// <summary>
        /// Backing flag for the serial-number update mode; false by default, so the screen starts
        /// as the normal top screen.
        /// </summary>
        private bool isUpdateSerialNoMode = false;
        public bool IsUpdateSerialNoMode
        {
            get { return isUpdateSerialNoMode; }
            // The setter raises change notices for the back-button and separator properties that
            // read this flag, so bound views redraw when the mode flips; it raises none for the
            // flag itself.
            set
            {
                isUpdateSerialNoMode = value;
                PushPropertyChanged("IsShowBackButton");
                PushPropertyChanged("BackButtonTitle");
                PushPropertyChanged("IsShowSeparator");
            }
        }

        /// <summary>
        /// The back button appears only in serial-number update mode, and its title is the
        /// ribbon-stripper tab's text; in normal mode the title is empty.
        /// </summary>
        public override bool IsShowBackButton
        {
            get
            {
                return IsUpdateSerialNoMode;
            }
        }

        public override string BackButtonTitle
        {
            get
            {
                return IsUpdateSerialNoMode ? AppResources.ALL_RS : "";
            }
        }

        /// <summary>
        /// LoadTab must run first, because the SelectedTabIndex setter iterates ListPages and would
        /// throw on a null list. Setting index 0 marks the first tab selected at offset 1.0 but
        /// does not call ViewAppearing, so no tab scans until a tab click.
        /// </summary>
        public TopViewModel()
        {
            LoadTab();
            SelectedTabIndex = 0;

            // Log insertion runs on a pool thread and is not awaited, so the constructor returns
            // at once.
            Task.Run(async () =>
            {
                DataGraphViewModel.InsertDummyRibbonStripperLogs();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the screen-level flag and then every tab's flag, so the item click handlers in each
        /// tab choose the serial-number route. The final ListPages notice makes bound views re-read
        /// the tabs.
        /// </summary>
        public void SetUpdateSerialNoMode(bool isUpdateSerialNoMode)
        {
            IsUpdateSerialNoMode = isUpdateSerialNoMode;
            foreach (TopViewTabModel vm in ListPages)
            {
                vm.IsUpdateSerialNoMode = isUpdateSerialNoMode;
            }
            PushPropertyChanged("ListPages");
        }

        /// <summary>
        /// Runs two passes, ribbon-stripper information first and then cleaver information, after a
        /// one-second delay. A pass with null information (no connection or failed download) is
        /// skipped. Each entry whose store equals the installed app's store and whose version is
        /// newer sends one UpdateAppVersion message, so several prompts can be sent.
        /// </summary>
        public async void CheckAppVersion()
        {
            await Task.Delay(1000);

            VersionInformation verInfo = await StartDownLoadVersionInfo();
            if (verInfo != null)
            {
                string store = "";
                // GetVersionName returns the app's version text and also fills store through the
                // ref argument; System.Version throws on text it cannot parse.
                System.Version appVer = new System.Version(DependencyService.Get<INativeApp>().GetVersionName(ref store));
                foreach (VersionUpdate ver in verInfo.Update)
                {
                    System.Version serverVer = new System.Version(ver.version);
                    if (ver.store.Equals(store))
                    {
                        // System.Version compares each part as a number: app 1.2.0 against server
                        // 1.10.0 compares 2 with 10, so the result is below zero and the prompt is
                        // sent; equal versions send nothing.
                        if (appVer.CompareTo(serverVer) < 0)
                        {
                            // The callback captures this entry, so the store page opened is this
                            // entry's url.
                            MessagingCenter.Send(new NavigationMessage { Parameter = ver, CallBack = (obj) => { DependencyService.Get<INativeApp>().OpenStore(ver.url); } }, eNavigationMessage.UpdateAppVersion.ToString());
                        }
                    }
                }
            }

            // Second pass, identical except that the information comes from the copy saved under
            // the cleaver firmware folder.
            VersionInformation verInfoCT = await StartDownLoadVersionInfoCT();
            if (verInfoCT != null)
            {
                string store = "";
                System.Version appVer = new System.Version(DependencyService.Get<INativeApp>().GetVersionName(ref store));
                foreach (VersionUpdate ver in verInfoCT.Update)
                {
                    System.Version serverVer = new System.Version(ver.version);
                    if (ver.store.Equals(store))
                    {
                        if (appVer.CompareTo(serverVer) < 0)
                        {
                            MessagingCenter.Send(new NavigationMessage { Parameter = ver, CallBack = (obj) => { DependencyService.Get<INativeApp>().OpenStore(ver.url); } }, eNavigationMessage.UpdateAppVersion.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread and returns null when there is no internet connection or the
        /// download fails. It saves the file as a temporary file under the ribbon-stripper firmware
        /// folder, then deserializes that saved copy.
        /// </summary>
        public async Task<VersionInformation> StartDownLoadVersionInfo()
        {
            return await Task.Run<VersionInformation>(() =>
            {
                VersionInformation verInfo = null;
                if (DependencyService.Get<INativeApp>().IsCheckInternetConnection())
                {
                    bool isDlSuccess = DependencyService.Get<IDownloadHelper>().DownLoad("https://www.vendor.example/dev/splicers/MobileApp/SplicePlus/Version/StoreVersionInformation.xml", "Firmware/RS", "VersionInformation_tmp.xml");
                    if (isDlSuccess)
                    {
                        verInfo = (VersionInformation)XmlParser.ReadXML(typeof(VersionInformation), "Firmware/RS", "VersionInformation_tmp.xml");
                    }
                }
                return verInfo;
            });
        }

        /// <summary>
        /// Same flow as StartDownLoadVersionInfo, but the download is saved under and read back
        /// from the cleaver firmware folder.
        /// </summary>
        public async Task<VersionInformation> StartDownLoadVersionInfoCT()
        {
            return await Task.Run<VersionInformation>(() =>
            {
                VersionInformation verInfo = null;
                if (DependencyService.Get<INativeApp>().IsCheckInternetConnection())
                {
                    bool isDlSuccess = DependencyService.Get<IDownloadHelper>().DownLoad("https://www.vendor.example/dev/splicers/MobileApp/SplicePlus/Version/StoreVersionInformation.xml", "Firmware/CT", "VersionInformation_tmp.xml");
                    if (isDlSuccess)
                    {
                        verInfo = (VersionInformation)XmlParser.ReadXML(typeof(VersionInformation), "Firmware/CT", "VersionInformation_tmp.xml");
                    }
                }
                return verInfo;
            });
        }

        public override void HandleEvents()
        {
            base.HandleEvents();
            // The tab command is created here, not in the constructor, so it exists only after
            // HandleEvents has run.
            TabClicked = new Command((sender) => { HandleTabClicked(sender); });
        }

        /// <summary>
        /// Every tab starts unselected at the dimmed 0.5 offset; the SelectedTabIndex setter later
        /// raises the chosen one to 1.0.
        /// </summary>
        private void LoadTab(bool isDummy = false)
        {
            ObservableCollection<TopViewTabModel> tempList = new ObservableCollection<TopViewTabModel>();
            tempList.Add(new TopViewTabModel(IsUpdateSerialNoMode) { TabName = AppResources.ALL_RS, TabIndex = 0, ViewOffset = 0.5f, Type = Constants.DeviceType.RS });
            tempList.Add(new TopViewTabModel(IsUpdateSerialNoMode) { TabName = AppResources.CLEAVER, TabIndex = 1, ViewOffset = 0.5f, Type = Constants.DeviceType.CT });
            tempList.Add(new TopViewTabModel(IsUpdateSerialNoMode) { TabName = AppResources.FUSION_SPLICER, TabIndex = 2, ViewOffset = 0.5f, Type = Constants.DeviceType.FS });
            // Replacing the whole collection raises the ListPages notice once; the collection is
            // never added to item by item.
            ListPages = tempList;
        }

        /// <summary>
        /// Indexes 0 to 2 assume LoadTab built exactly three tabs in this order.
        /// </summary>
        public override void UpdateUILanguage()
        {
            base.UpdateUILanguage();
            if (ListPages != null)
            {
                ListPages[0].TabName = AppResources.ALL_RS;
                ListPages[1].TabName = AppResources.CLEAVER;
                ListPages[2].TabName = AppResources.FUSION_SPLICER;
            }
        }

        private ObservableCollection<TopViewTabModel> _listPages;

        public override eNavigationMessage ScreenKey
        {
            get
            {
                // The screen registers under a different navigation key when it serves as the
                // serial-number update scene.
                return IsUpdateSerialNoMode ? eNavigationMessage.UpdateSerialNoScene : eNavigationMessage.TopScreen;
            }
        }

        public ObservableCollection<TopViewTabModel> ListPages
        {
            get { return _listPages; }
            set
            {
                _listPages = value;
                PushPropertyChanged("ListPages");
            }
        }

        private int _selectedTabIndex;

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            // Marks the tab whose TabIndex equals the new value as selected at offset 1.0 and dims
            // every other tab to 0.5. For example, value 1 raises the cleaver tab and dims tabs 0
            // and 2. A value matching no TabIndex leaves all tabs dimmed.
            set
            {
                _selectedTabIndex = value;

                foreach (TopViewTabModel ltm in ListPages)
                {
                    ltm.IsSelected = (SelectedTabIndex == ltm.TabIndex);
                    if (ltm.IsSelected)
                    {
                        ltm.ViewOffset = 1.0f;
                    }
                    else
                    {
                        ltm.ViewOffset = 0.5f;
                    }
                }
                PushPropertyChanged("SelectedTabIndex");
            }
        }

        private DisplayType _displayTypeScreen;

        public DisplayType DisplayTypeScreen
        {
            get { return _displayTypeScreen; }
            set
            {
                _displayTypeScreen = value;
                PushPropertyChanged("DisplayTypeScreen");
            }
        }

        public ICommand TabClicked { set; get; }

        /// <summary>
        /// The command parameter must be a ScrollItemArgs, or the cast throws. The selection is set
        /// first, and then the tabs are walked in index order: the chosen tab gets ViewAppearing
        /// and starts scanning, and every other tab gets ViewDidDisappearing and stops.
        /// </summary>
        private void HandleTabClicked(object selectedItem)
        {
            ScrollItemArgs itemArgs = (ScrollItemArgs)selectedItem;

            SelectedTabIndex = itemArgs.Index;

            for (int i = 0; i < ListPages.Count; i++)
            {
                if (i == SelectedTabIndex)
                {
                    ListPages[i].ViewAppearing();
                }
                else
                {
                    ListPages[i].ViewDidDisappearing();
                }
            }
        }

        public override void UnSubscribeToMessages()
        {
            base.UnSubscribeToMessages();

            // In serial-number update mode the tabs and their Bluetooth connections are kept.
            // Otherwise each tab closes every connection and the tab list is emptied, so
            // UpdateUILanguage and tab clicks see an empty ListPages afterwards.
            if (!IsUpdateSerialNoMode)
            {
                foreach (var vm in ListPages)
                {
                    vm.Gc();
                    vm.Unsubcribe();
                }
                ListPages.Clear();
            }
        }
    }
}
