/*
 * Backs the detail screen for one fusion splicer log record. GetData copies a FusionSplicerLog
 * into bindable properties in one of two ways: for a single fiber it fills values with
 * per-measurement error flags, and for several fibers it builds per-fiber rows whose error text,
 * like the combined LogError, rotates page by page on two-second timers. While the screen is
 * shown, navigation messages drive a repeating BLE scan cycle through ScanBle, AutoStopScan and
 * AutoStartScan, and DetectedBLEDevice reconnects the remembered device when a scan reports it.
 * UpdateConnectionState toggles IsShowContentView, which switches between the loading and content
 * views and feeds IsEnableRefresh. The back button sets a flag that the timer callbacks check so
 * they stop repeating.
 */
using System;
using WelmeBex.Utils;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WelmeBex.Models;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using WelmeBex.Localize;
using WelmeBex.Localize.Resource;
using System.Windows.Input;
using WelmeBex.Views.Customs;
using WelmeBex.Bluetooth;

namespace WelmeBex.ViewModels
{
    /// <summary>
    /// Implements IBleListener so that this object can be passed to StartLeScan and receive
    /// DetectedBLEDevice calls for scanned devices.
    /// </summary>
    public class FSLogDetailViewModel : TemplateViewModel, IBleListener
    {
        /// <summary>
        /// Gate for ScanBle: while it is false every call returns at once, so the disappearing
        /// handler must stop the scan before clearing it.
        /// </summary>
        protected bool _isActiveScan = true;
        private bool _didInit;
        private IBluetoothLE Bluetooth;
        /// <summary>
        /// Set by BackButtonClickHandle and never reset in this class; the GetData timers check it
        /// and stop repeating once it is set.
        /// </summary>
        private bool _backButtonClicked;
        /// <summary>
        /// Last log passed to GetData, kept so that a language change can rebuild every text
        /// through UpdateLocalize.
        /// </summary>
        private FusionSplicerLog fsLog;
        private bool _isBleConnected;
        private FSLogDetailTextViewModel _language = new FSLogDetailTextViewModel();
        /// <summary>
        /// Invoked by the IsShowContentView setter with the new value; since UpdateConnectionState
        /// sets that property inside Task.Run, the call can arrive on a background thread.
        /// </summary>
        public Action<bool> DidLoadContent;
        private bool _isShowContentView = true;
        private int _selectedTabIndex = 0;
        private bool _tab1Show = true;
        private bool _tab2Show = false;
        private bool _isEnableRefresh;
        private ObservableCollection<TopViewTabModel> _listPages;
        private ObservableCollection<Fiber> listTab1, listTab2;
        private string noIndex;
        private float connectionLoss;
        private string error;
        private float leftFaceAngle;
        private float rightFaceAngle;
        private float fiberAngle;
        private float compositeAxisGapClad;
        private float compositeAxisGapCore;
        private string logTime;
        private string logMode;
        private string logError;
        private int fiberCount;
        private string logMemo;
        private string locationValueLabel;
        private string longLocation;
        private string latLocation;
        private bool _isSingleLine;
        private bool _connectionLossError;
        private bool _cleaveLeftError;
        private bool _cleaveRightError;
        private bool _fiberAngleError;
        private bool _offsetCladError;
        private bool _gapError;
        /// <summary>
        /// GetData reads these codes by position (0 loss, 2 fiber angle, 3 offset, 4 and 5 left and
        /// right cleave), so the list must keep at least six entries in this order.
        /// </summary>
        private List<string> _errorList = new List<string>() { "FERRBIT_LOSS", "FERRBIT_GAP", "FERRBIT_FIBERANGEL", "FERRBIT_OFFSET", "FERRBIT_CLEAVEANGLE_L", "FERRBIT_CLEAVEANGLE_R" };
        private bool popUpVisible;

        public FSLogDetailViewModel()
        {
            // Each time the screen appears, the gate is reopened before ScanBle(true); otherwise
            // ScanBle would return without scanning after an earlier disappearance.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.FSLogDetailAppearing.ToString(), msg =>
            {
                UpdateConnectionState(_didInit);
                _isActiveScan = true;
                NewScanGeneration();
                ScanBle(true);
            });
            // Stops the scan while the gate is still open; swapping these two lines would make
            // ScanBle(false) return early and leave the scan running.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.FSLogDetailDisAppearing.ToString(), msg =>
            {
                ScanBle(false);
                _isActiveScan = false;
            });
            // The tabs are built once here; GetData only fills their lists.
            LoadTab();
        }

        public override Constants.DeviceType DeviceType { get { return Constants.DeviceType.FS; } }
        /// <summary>
        /// Starts or stops the FS scan with this object as listener. The Bluetooth service is
        /// fetched on first use, so it is set before any scan started here can call
        /// DetectedBLEDevice. Each start schedules AutoStopScan, which in turn schedules a restart.
        /// This gives a scan-pause-scan loop that ends when IsScanDelayCurrent returns false or the
        /// gate is closed.
        /// </summary>
        private async void ScanBle(bool isEnable)
        {
            if (!_isActiveScan)
                return;
            if (Bluetooth == null)
                Bluetooth = DependencyService.Get<IBluetoothLE>();
            if (isEnable)
            {
                Bluetooth.StartLeScan(this, Constants.DeviceType.FS);
                AutoStopScan(Constants.SCAN_TIME);
            }
            else Bluetooth.StopLeScan(this, Constants.DeviceType.FS);
        }
        /// <summary>
        /// Waits through IsScanDelayCurrent; when that returns false, both the pending stop and the
        /// following restart are dropped. Otherwise it stops the scan and schedules the next start
        /// after SCAN_REPEAT.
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
        /// <summary>
        /// Second half of the loop: after the wait it starts a scan again, which schedules the next
        /// AutoStopScan.
        /// </summary>
        public async void AutoStartScan(int ms)
        {
            if (!await IsScanDelayCurrent(ms))
            {
                return;
            }
            ScanBle(true);
        }
        /// <summary>
        /// Removes the same two subscriptions as UnSubscribeToMessages, but without the base class
        /// unsubscription.
        /// </summary>
        public void UnSubscribe()
        {
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.FSLogDetailAppearing.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.FSLogDetailDisAppearing.ToString());
        }

        /// <summary>
        /// Acts only on the previously selected device, and only if the platform reports it as
        /// already paired. A bonded device is connected; otherwise UnpairTask runs through an
        /// FsItemModel cast, which throws InvalidCastException if DeviceSelected is another type.
        /// </summary>
        public void DetectedBLEDevice(RibbonModel device)
        { // process for remember-pair mode
            if (DeviceSelected != null && device.Address == DeviceSelected.Address && Bluetooth.IsAlreadyPaired(device))
            {
                DependencyService.Get<INativeApp>().WriteLog("Tester_BLE", "Scan detected " + device.Address + " is bonded=" + device.IsBonded);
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
        public override string BackButtonTitle { get { return AppResources.FS_LOG_INDIVIDUAL; } }
        public override void UnSubscribeToMessages()
        {
            base.UnSubscribeToMessages();
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.FSLogDetailAppearing.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.FSLogDetailDisAppearing.ToString());
        }

        /// <summary>
        /// The flag is set before the base handler runs, so timers started by GetData see it on
        /// their next tick.
        /// </summary>
        public override void BackButtonClickHandle()
        {
            _backButtonClicked = true;
            RsCommandApi.ShareInstance.ClearCommandQueue();
            base.BackButtonClickHandle();
        }
        protected override bool IsShowHeaderTextSection3
        {
            get
            {
                return true;
            }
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

        private void UpdateLocalize()
        {
            GetData(fsLog);
        }

        /// <summary>
        /// Before the first init the content view is hidden unconditionally; afterwards it is
        /// hidden only while connected. Example: on the first call isConnected is true, so
        /// IsShowContentView becomes false and the loading view shows. The background task then
        /// waits 500 ms only on that first call, clears queued commands when not connected, runs
        /// InitData, marks init as done and shows the content view again. The sender is only
        /// forwarded to the base class.
        /// </summary>
        protected override void UpdateConnectionState(object sender = null)
        {
            base.UpdateConnectionState(sender);

            bool isConnected = false;
            if (_didInit)
            {
                isConnected = IsBleConnected;
            }
            else
            {
                isConnected = true;
            }

            IsShowContentView = !isConnected;
            Task.Run(async () =>
            {
                if (!_didInit)
                {
                    await Task.Delay(500);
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

        /// <summary>
        /// Notifies only on an actual change, and keeps IsEnableRefresh equal to
        /// connected-and-content-shown.
        /// </summary>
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
                    IsEnableRefresh = IsBleConnected && IsShowContentView;
                    PushPropertyChanged("IsBleConnected");
                    PushPropertyChanged("IsEnableRefresh");
                }
            }
        }

        private async Task InitData()
        {
            if (!IsBleConnected)
                return;
        }

        public override BaseViewModel LanguageVM { get { return _language; } }
        /// <summary>
        /// The commands are created here, so TabClicked, LocationClicked and RefreshCommandClick
        /// stay null until HandleEvents runs.
        /// </summary>
        public override void HandleEvents()
        {
            base.HandleEvents();
            RefreshCommandClick = new Command(() => RefreshCommandClickHandle());
            TabClicked = new Command(sender => HandleTabClicked(sender));
            LocationClicked = new Command(() => HandleLocationClicked());
        }
        public override eNavigationMessage ScreenKey
        {
            get { return eNavigationMessage.FSLogDetail; }
        }

        /// <summary>
        /// The setter notifies even when the value is unchanged. On iOS the IsShowContentView
        /// notification is sent 300 ms later from a background task, while IsShowLoadingView (its
        /// negation) and DidLoadContent fire at once, so on iOS the loading view is updated before
        /// the content view.
        /// </summary>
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
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    Task.Run(async () =>
                    {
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

        /// <summary>
        /// Two fixed tabs with indexes 0 and 1; HandleTabClicked maps index 0 to Tab1Show and any
        /// other index to Tab2Show.
        /// </summary>
        private void LoadTab(bool isDummy = false)
        {
            ObservableCollection<TopViewTabModel> tabs = new ObservableCollection<TopViewTabModel>();
            tabs.Add(new TopViewTabModel(false) { TabName = "1", TabIndex = 0, ViewOffset = .5f });
            tabs.Add(new TopViewTabModel(false) { TabName = "2", TabIndex = 1, ViewOffset = .5f });

            ListPages = tabs;
        }
        /// <summary>
        /// Fills the screen from a log record. A null log only clears the stored reference and
        /// leaves every displayed value as it was. A fiber count of one fills the single-line
        /// fields; any other count builds per-fiber rows and starts the rotating error timers.
        /// Fibers must hold at least FiberCount entries, and at least one entry in the single case.
        /// Each call starts new timers alongside any started by earlier calls.
        /// </summary>
        public void GetData(FusionSplicerLog fslog)
        {
            fsLog = fslog;
            if (fslog != null)
            {
                LogMode = fslog.ModeTitle;
                LogMemo = fslog.Comment;
                string currentLanguage = DependencyService.Get<ILocalize>().GetCurrentLanguage();
                LogTime = Utils.Utils.ConvertDateTimeDisplayByLanguage(fslog.LogDate, currentLanguage);
                // A coordinate above 360 counts as absent, and its label keeps only the caption
                // and colon. The short label rounds to 2 places and adds an ellipsis: longitude
                // 139.767125 and latitude 35.681236 give "<Longitude caption>: 139.77...,
                // <Latitude caption>: 35.68...". LongLocation and LatLocation keep 10 places.
                string resultLong = fslog.Longitude > 360 ? _language.Longitude + ":" : $"{_language.Longitude}: {Math.Round(fslog.Longitude, 2)}..., ";
                string resultLat = fslog.Latitude > 360 ? _language.Latitude + ":" : $"{_language.Latitude}: {Math.Round(fslog.Latitude, 2)}...";
                LongLocation = fslog.Longitude > 360 ? _language.Longitude + ":" : $"{_language.Longitude}: {Math.Round(fslog.Longitude, 10)}, ";
                LatLocation = fslog.Latitude > 360 ? _language.Latitude + ":" : $"{_language.Latitude}: {Math.Round(fslog.Latitude, 10)}";
                LocationValueLabel = resultLong + resultLat;
                // Collects every fiber's codes, duplicates included, for the combined LogError
                // pages.
                List<string> l = new List<string>();
                if (fslog.FiberCount == 1)
                {
                    // The error flags below are only ever set to true here, so a flag set by an
                    // earlier call stays set. The angle and clad-offset values and the fiber-angle
                    // and offset flags are written to backing fields, so no change notification is
                    // raised for them. ConnectionLoss, the cleave flags and CompositeAxisGapCore
                    // do raise one.
                    IsSingleLine = true;
                    LogError = Utils.Utils.GetErrorIndivFS(fslog.Fibers[0].ErrorIndiv, AppResources.Culture);
                    ConnectionLoss = fslog.Fibers[0].Loss;
                    if (fslog.Fibers[0].ErrorIndiv.Contains(_errorList[0]))
                    {
                        ConnectionLossError = true;
                    }
                    leftFaceAngle = fslog.Fibers[0].CleaveLeft;
                    if (fslog.Fibers[0].ErrorIndiv.Contains(_errorList[4]))
                    {
                        CleaveLeftError = true;
                    }

                    rightFaceAngle = fslog.Fibers[0].CleaveRight;
                    if (fslog.Fibers[0].ErrorIndiv.Contains(_errorList[5]))
                    {
                        CleaveRightError = true;
                    }

                    fiberAngle = fslog.FiberAngle;
                    if (fslog.Fibers[0].ErrorIndiv.Contains(_errorList[2]))
                    {
                        _fiberAngleError = true;
                    }

                    compositeAxisGapClad = fslog.Fibers[0].OffseCladFINISH;
                    if (fslog.Fibers[0].ErrorIndiv.Contains(_errorList[3]))
                    {
                        _offsetCladError = true;
                    }

                    CompositeAxisGapCore = fslog.OffsetCoreFINISH;
                }
                else
                {
                    IsSingleLine = false;
                    // The copy has the same length as Fibers, and each slot is then replaced with
                    // a new Fiber, so the log's own Fiber objects are not modified.
                    List<Fiber> fiber = new List<Fiber>(fslog.Fibers);
                    FiberCount = fslog.FiberCount;
                    // Page cursor for each fiber used by the first timer, ranging from 1 to 4;
                    // every fiber starts on page 1.
                    int[] posFiber = new int[fslog.FiberCount];

                    for (int i = 0; i < fslog.FiberCount; i++)
                    {
                        fiber[i] = new Fiber();
                        fiber[i].FiberIndex = i + 1;
                        fiber[i].Loss = fslog.Fibers[i].Loss;
                        List<string> ls = new List<string>();
                        // Deduplicates this fiber's codes and keeps first-seen order, so [A, B, A]
                        // becomes [A, B].
                        foreach (var errorCode in fslog.Fibers[i].ErrorIndiv)
                        {
                            if (!ls.Contains(errorCode))
                                ls.Add(errorCode);
                        }
                        fiber[i].ErrorIndiv = ls;
                        if (fslog.Fibers[i].ErrorIndiv != null)
                        {
                            for (int j = 0; j < fslog.Fibers[i].ErrorIndiv.Count(); j++)
                            {
                                l.Add(fslog.Fibers[i].ErrorIndiv[j]);
                            }
                        }
                        fiber[i].CleaveLeft = fslog.Fibers[i].CleaveLeft;
                        fiber[i].CleaveRight = fslog.Fibers[i].CleaveRight;
                        fiber[i].Gap = fslog.Fibers[i].Gap;
                        fiber[i].OffseCladFINISH = fslog.Fibers[i].OffseCladFINISH;
                        posFiber[i] = 1;
                    }
                    // Every two seconds, rotates each fiber's error text through pages of three
                    // codes: codes 0-2, then 3-5, then 6-8, then 9 to the end, then back to page
                    // 1. Fibers with three or fewer codes show all of them on each tick. No text
                    // appears until the first tick.
                    Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                    {
                        for (int i = 0; i < fslog.FiberCount; i++)
                        {
                            if (fiber[i].ErrorIndiv.Count() > 3)
                            {
                                if (posFiber[i] == 1)
                                {
                                    fiber[i].ErrorIndivString = Utils.Utils.GetErrorIndivFS(fiber[i].ErrorIndiv.Take(3).ToList(), AppResources.Culture);
                                    posFiber[i]++;
                                }
                                else if (posFiber[i] == 2)
                                {
                                    // GetRange throws when fewer than three codes remain, and the
                                    // catch then shows the remainder and restarts at page 1.
                                    // Example with 5 codes: tick 1 shows codes 0-2, tick 2 fails
                                    // on GetRange(3, 3) and shows codes 3-4, and tick 3 is page 1
                                    // again.
                                    try
                                    {
                                        fiber[i].ErrorIndivString = Utils.Utils.GetErrorIndivFS(fiber[i].ErrorIndiv.GetRange(3, 3), AppResources.Culture);
                                        posFiber[i]++;
                                    }
                                    catch
                                    {
                                        fiber[i].ErrorIndivString = Utils.Utils.GetErrorIndivFS(fiber[i].ErrorIndiv.GetRange(3, fiber[i].ErrorIndiv.Count() - 3), AppResources.Culture);
                                        posFiber[i] = 1;
                                    }
                                }
                                else if (posFiber[i] == 3)
                                {
                                    try
                                    {
                                        fiber[i].ErrorIndivString = Utils.Utils.GetErrorIndivFS(fiber[i].ErrorIndiv.GetRange(6, 3), AppResources.Culture);
                                        posFiber[i]++;
                                    }
                                    catch
                                    {
                                        fiber[i].ErrorIndivString = Utils.Utils.GetErrorIndivFS(fiber[i].ErrorIndiv.GetRange(6, fiber[i].ErrorIndiv.Count() - 6), AppResources.Culture);
                                        posFiber[i] = 1;
                                    }
                                }
                                else if (posFiber[i] == 4)
                                {
                                    fiber[i].ErrorIndivString = Utils.Utils.GetErrorIndivFS(fiber[i].ErrorIndiv.GetRange(9, fiber[i].ErrorIndiv.Count() - 9), AppResources.Culture);
                                    posFiber[i] = 1;
                                }
                            }
                            else
                                fiber[i].ErrorIndivString = Utils.Utils.GetErrorIndivFS(fiber[i].ErrorIndiv, AppResources.Culture);
                        }
                        // Returning false ends the timer once the back button has been pressed.
                        return _backButtonClicked ? false : true;
                    });
                    // Uses the fiberCount field, which was set through FiberCount above.
                    ObservableCollection<Fiber> item = new ObservableCollection<Fiber>(fiber.Take(fiberCount));
                    List<string> listDistinc = new List<string>();
                    foreach (var s in l)
                    {
                        if (!listDistinc.Contains(s))
                            listDistinc.Add(s);
                    }
                    List<string> listCheck = new List<string>();
                    bool isCleave = false;
                    int errorPageNumber = 1;
                    int indexStarting = 0;
                    // More than four distinct codes are shown in pages that rotate every two
                    // seconds; four or fewer are shown together once.
                    if (listDistinc.Count > 4)
                    {

                        // Pages hold four codes, or five when a four-code window holds both cleave
                        // codes, which keeps that pair on one page. The page count still divides
                        // by four, and the last page shows everything from indexStarting on.
                        // Example with 9 codes and no pair: tick 1 shows codes 0-3, tick 2 shows
                        // 4-7, and tick 3 shows code 8, then resets to page 1 at index 0.
                        Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                        {
                            // Page count: 9 codes gives 9/4 + 1 = 3; 8 codes gives 8/4 = 2.
                            int result = listDistinc.Count % 4 == 0 ? listDistinc.Count / 4 : listDistinc.Count / 4 + 1;
                            int takeItem = 4;
                            if (isCleave == false)
                            {
                                try
                                {
                                    listCheck = listDistinc.GetRange(indexStarting, takeItem);
                                }
                                catch
                                {
                                    // Fewer than four codes remain, so the window is the
                                    // remainder.
                                    listCheck = listDistinc.GetRange(indexStarting, listDistinc.Count - indexStarting);
                                }
                                if (listCheck.Contains(_errorList[4]) && listCheck.Contains(_errorList[5]))
                                {
                                    takeItem = 5;
                                    isCleave = true;
                                }
                                else
                                    takeItem = 4;

                            }
                            // Last page: shows the rest and rewinds to the start.
                            if (errorPageNumber == result)
                            {
                                LogError = Utils.Utils.GetErrorIndivFS(listDistinc.GetRange(indexStarting, listDistinc.Count - indexStarting), AppResources.Culture);
                                errorPageNumber = 1;
                                indexStarting = 0;

                                return true;
                            }
                            else
                            {
                                LogError = Utils.Utils.GetErrorIndivFS(listDistinc.GetRange(indexStarting, takeItem), AppResources.Culture);
                                indexStarting += takeItem;
                                isCleave = false;
                                errorPageNumber++;
                                return _backButtonClicked ? false : true;
                            }
                        });
                    }
                    else
                    {
                        LogError = Utils.Utils.GetErrorIndivFS(listDistinc, AppResources.Culture);
                    }
                    // Both tabs bind to the same collection instance.
                    ListTab1 = item;
                    ListTab2 = item;
                }

            }
        }

        public int SelectedTabIndex
        {
            get
            {
                return _selectedTabIndex;
            }

            set
            {
                _selectedTabIndex = value;
                PushPropertyChanged("SelectedTabIndex");
            }
        }
        public ICommand TabClicked { get; set; }
        private void HandleTabClicked(object selectedItem)
        {
            // The command parameter must be a ScrollItemArgs; any other type throws
            // InvalidCastException here.
            ScrollItemArgs e = (ScrollItemArgs)selectedItem;
            SelectedTabIndex = e.Index;
            if (SelectedTabIndex == 0)
            {
                Tab2Show = false;
                Tab1Show = true;
            }
            else
            {
                Tab1Show = false;
                Tab2Show = true;
            }

        }

        public ICommand LocationClicked { get; set; }
        /// <summary>
        /// Toggles the location popup on each click.
        /// </summary>
        private void HandleLocationClicked()
        {
            if (PopUpVisible)
            {
                PopUpVisible = false;

            }
            else
            {
                PopUpVisible = true;
            }
        }

        public bool Tab1Show
        {
            get
            {
                return _tab1Show;
            }

            set
            {
                _tab1Show = value;
                PushPropertyChanged("Tab1Show");
            }
        }

        public bool Tab2Show
        {
            get
            {
                return _tab2Show;
            }

            set
            {
                _tab2Show = value;
                PushPropertyChanged("Tab2Show");
            }
        }

        /// <summary>
        /// Derived from IsShowContentView, whose setter raises this property's notification.
        /// </summary>
        public bool IsShowLoadingView
        {
            get
            {
                return !(IsShowContentView);
            }
        }

        public ICommand RefreshCommandClick { get; set; }
        /// <summary>
        /// Passes _didInit as the sender, the same call that the appearing handler makes.
        /// </summary>
        private void RefreshCommandClickHandle()
        {
            UpdateConnectionState(_didInit);
        }

        public void ShowRequireLocation()
        {

        }

        public void HideRequireLocation()
        {

        }

        /// <summary>
        /// Recomputed by the IsBleConnected and IsShowContentView setters, so a value set directly
        /// is overwritten on their next change.
        /// </summary>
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


        public ObservableCollection<TopViewTabModel> ListPages
        {
            get
            {
                return _listPages;
            }

            set
            {
                _listPages = value;
                PushPropertyChanged("ListPages");
            }
        }

        public ObservableCollection<Fiber> ListTab1
        {
            get
            {
                return listTab1;
            }

            set
            {
                listTab1 = value;
                PushPropertyChanged("ListTab1");
            }
        }

        public ObservableCollection<Fiber> ListTab2
        {
            get
            {
                return listTab2;
            }

            set
            {
                listTab2 = value;
                PushPropertyChanged("ListTab2");
            }
        }

        public string NoIndex
        {
            get
            {
                return noIndex;
            }

            set
            {
                noIndex = value;
                PushPropertyChanged("NoIndex");
            }
        }

        public float ConnectionLoss
        {
            get
            {
                return connectionLoss;
            }

            set
            {
                connectionLoss = value;
                PushPropertyChanged("ConnectionLoss");
            }
        }

        public string Error
        {
            get
            {
                return error;
            }

            set
            {
                error = value;
                PushPropertyChanged("Error");
            }
        }


        public float LeftFaceAngle
        {
            get
            {
                return leftFaceAngle;
            }

            set
            {
                leftFaceAngle = value;
                PushPropertyChanged("LeftFaceAngle");
            }
        }


        public float RightFaceAngle
        {
            get
            {
                return rightFaceAngle;
            }

            set
            {
                rightFaceAngle = value;
                PushPropertyChanged("RightFaceAngle");
            }
        }

        public float FiberAngle
        {
            get
            {
                return fiberAngle;
            }

            set
            {
                fiberAngle = value;
                PushPropertyChanged("FiberAngle");
            }
        }

        public float CompositeAxisGapClad
        {
            get
            {
                return compositeAxisGapClad;
            }

            set
            {
                compositeAxisGapClad = value;
                PushPropertyChanged("CompositeAxisGapClad");
            }
        }

        public float CompositeAxisGapCore
        {
            get
            {
                return compositeAxisGapCore;
            }

            set
            {
                compositeAxisGapCore = value;
                PushPropertyChanged("CompositeAxisGapCore");
            }
        }

        public string LogTime
        {
            get
            {
                return logTime;
            }

            set
            {
                logTime = value;
                PushPropertyChanged("LogTime");
            }
        }

        public string LogMode
        {
            get
            {
                return logMode;
            }

            set
            {
                logMode = value;
                PushPropertyChanged("LogMode");
            }
        }

        public string LogError
        {
            get
            {
                return logError;
            }

            set
            {
                logError = value;
                PushPropertyChanged("LogError");
            }
        }

        public int FiberCount
        {
            get
            {
                return fiberCount;
            }

            set
            {
                fiberCount = value;
                PushPropertyChanged("FiberCount");
            }
        }

        public string LogMemo
        {
            get
            {
                return logMemo;
            }

            set
            {
                logMemo = value;
                PushPropertyChanged("LogMemo");
            }
        }

        public string LocationValueLabel
        {
            get
            {
                return locationValueLabel;
            }

            set
            {
                locationValueLabel = value;
                PushPropertyChanged("LocationValueLabel");
            }
        }

        public string LongLocation
        {
            get
            {
                return longLocation;
            }

            set
            {
                longLocation = value;
                PushPropertyChanged("LongLocation");
            }
        }

        public string LatLocation
        {
            get
            {
                return latLocation;
            }

            set
            {
                latLocation = value;
                PushPropertyChanged("LatLocation");
            }
        }
        public bool IsSingleLine
        {
            get
            {
                return _isSingleLine;
            }

            set
            {
                _isSingleLine = value;
                PushPropertyChanged("IsSingleLine");
            }
        }

        public bool ConnectionLossError
        {
            get
            {
                return _connectionLossError;
            }

            set
            {
                _connectionLossError = value;
                PushPropertyChanged("ConnectionLossError");
            }
        }

        public bool CleaveLeftError
        {
            get
            {
                return _cleaveLeftError;
            }

            set
            {
                _cleaveLeftError = value;
                PushPropertyChanged("CleaveLeftError");
            }
        }

        public bool CleaveRightError
        {
            get
            {
                return _cleaveRightError;
            }

            set
            {
                _cleaveRightError = value;
                PushPropertyChanged("CleaveRightError");
            }
        }

        public bool FiberAngleError
        {
            get
            {
                return _fiberAngleError;
            }

            set
            {
                _fiberAngleError = value;
                PushPropertyChanged("FiberAngleError");
            }
        }

        public bool OffsetCladError
        {
            get
            {
                return _offsetCladError;
            }

            set
            {
                _offsetCladError = value;
                PushPropertyChanged("OffsetCladError");
            }
        }

        public bool GapError
        {
            get
            {
                return _gapError;
            }

            set
            {
                _gapError = value;
                PushPropertyChanged("GapError");
            }
        }

        public List<string> ErrorList
        {
            get
            {
                return _errorList;
            }

            set
            {
                _errorList = value;
                PushPropertyChanged("ErrorList");
            }
        }
        public bool PopUpVisible
        {
            get
            {
                return popUpVisible;
            }

            set
            {
                popUpVisible = value;
                PushPropertyChanged("PopUpVisible");
            }
        }
    }
}
