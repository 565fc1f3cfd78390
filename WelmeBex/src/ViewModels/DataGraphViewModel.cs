/*
 * Builds a bar-graph view of stored stripper log entries, grouped by day, week or month, with one
 * tab per grouping. Logs are read from the database into _listLogs. GetDataOfDay, GetDataOfWeek
 * and GetDataOfMonth turn a seven-column window ending at an anchor date into points, stored in a
 * per-mode dictionary under a hashed date-and-mode key, and GetCachedPoints sorts that dictionary
 * into the list the selected tab shows. LoadDataByMode fills the current, previous and next
 * windows in that order, and returns at once while _isLoadingData is set. Tab clicks, date picks,
 * paging, drill-down clicks and new-log events move anchors or clear caches through ResetModeData
 * and then reload, mostly on background tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelmeBex.Models;
using WelmeBex.Utils;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq;
using WelmeBex.Database;
using System.Collections.ObjectModel;
using WelmeBex.Views.Customs;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;

namespace WelmeBex.ViewModels
{
    /// <summary>
    /// View model behind the graph screen; Modes[0], Modes[1] and Modes[2] are taken throughout as
    /// the Daily, Weekly and Monthly tabs, matching the order InitListMode adds them.
    /// </summary>
    public class DataGraphViewModel : TemplateViewModel
    {
        /// <summary>
        /// Native service, fetched on first use and then kept; GetHashDateString needs it to hash
        /// cache keys.
        /// </summary>
        INativeApp _navtiveApp;
        INativeApp NavtiveApp
        {
            get
            {
                if (_navtiveApp == null)
                {
                    _navtiveApp = DependencyService.Get<INativeApp>();
                }
                return _navtiveApp;
            }
        }
        DataGraphTextViewModel _language = new DataGraphTextViewModel();
        /// <summary>
        /// Point caches, one per mode, keyed by GetHashDateString. Entries are only added, and a
        /// key already present is skipped on later fills, so paging back over a window reuses its
        /// points; ResetModeData is the only place a cache is emptied.
        /// </summary>
        Dictionary<string, GraphDatatPoint> _dailyCache = new Dictionary<string, GraphDatatPoint>();
        Dictionary<string, GraphDatatPoint> _weeklyCache = new Dictionary<string, GraphDatatPoint>();
        Dictionary<string, GraphDatatPoint> _monthlyCache = new Dictionary<string, GraphDatatPoint>();
        /// <summary>
        /// Columns per window: seven days, seven weeks or seven months.
        /// </summary>
        const int NUMBER_COLUMN = 7;
        /// <summary>
        /// Sunday index: weeks run Monday (1) to Sunday (7).
        /// </summary>
        const int SUN_DAY = 7;
        /// <summary>
        /// Weekly paging step of six weeks; because a weekly window spans seven weeks, adjacent
        /// windows share one week, which the cache lookup skips.
        /// </summary>
        const int SIX_WEEK_DAYS = 42;

        /// <summary>
        /// Anchor date per mode; each window ends at the anchor, and the previous and next windows
        /// are offsets from it.
        /// </summary>
        DateTime _currentDaily = DateTime.Today;
        DateTime _currentWeekly = DateTime.Today;
        DateTime _currentMonthly = DateTime.Today;

        /// <summary>
        /// Selected tab, persisted as text under "graph_display_mode" and read back by
        /// GetSaveDisplayMode.
        /// </summary>
        int _selectedTabIndex;
        public DataGraphViewModel(Constants.DeviceType type)
        {
            // Starts the delayed background load; the spinner stays up (ShowLoadingView starts
            // true) until the load sets it false.
            InitData();
        }

        public override string BackButtonTitle => _language.BackButton;
        /// <summary>
        /// Cancels the token of the latest LoadLogsFromDatabase call before leaving; a load already
        /// past its cancellation check keeps running.
        /// </summary>
        public override void BackButtonClickHandle()
        {
            if (_cancelToken != null)
                _cancelToken.Cancel();
            base.BackButtonClickHandle();
        }
        public override BaseViewModel LanguageVM => _language;
        public override void HandleEvents()
        {
            base.HandleEvents();
            // The list button is guarded by the base class's IsEventValid; the tab command has no
            // such guard.
            this.ListClicked = new Command(() =>
              {
                  if (IsEventValid())
                  {
                      ListClickedHandle();
                  }
              });
            this.TabClicked = new Command<object>((obj) =>
           {
               TabClickedHanlde(obj);
           });
        }
        public override eNavigationMessage ScreenKey
        {
            get
            {
                return eNavigationMessage.DataGraphScreen;
            }
        }
        /// <summary>
        /// Event 1 signals new log data. ShowLoadingView doubles as a busy flag here, so an event
        /// arriving while the spinner is up, including before the first load finishes, is dropped.
        /// All three caches are cleared while each anchor stays put, then either the new log is
        /// appended or the points are rebuilt from the logs already held.
        /// </summary>
        protected override void CharacteristicChangedHandle(TopItemsModel item, int eventID, int eventVl, RibbonStripperLogs newLog)
        {
            base.CharacteristicChangedHandle(item, eventID, eventVl, newLog);
            if (eventID == 1)
            {
                if (ShowLoadingView)
                {
                    return;
                }
                ShowLoadingView = true;
                Task.Run(async () =>
                {
                    ResetModeData(0, _currentDaily, false);
                    ResetModeData(1, _currentWeekly,false);
                    ResetModeData(2, _currentMonthly, false);
                    if(newLog != null)
                    {
                        await InsertNewLog(newLog);
                    }
                    else
                    {
                        await LoadDataByMode(true);
                        ShowLoadingView = false;
                    }
                    
                    
                }).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Appends to the in-memory list without a database read; the fill methods filter ListLogs
        /// by date, so the new entry is counted in its day, week and month. The no-data message is
        /// hidden because the list now has at least one entry.
        /// </summary>
        async Task InsertNewLog(RibbonStripperLogs newLog)
        {
            ListLogs.Add(newLog);
            await LoadDataByMode(true);
            ShowLoadingView = false;
            ShowMessageNoData = false;
        }
        public ICommand TabClicked { get; set; }
        /// <summary>
        /// Switches tabs on a background task. It returns when a load is running, when the tabs are
        /// not built yet, or when the clicked mode is already shown. The spinner is raised only
        /// when the new tab has no points yet; LoadDataByMode is always called with modeChanged
        /// true, so the tab's list is republished from its cache even when no point is new.
        /// </summary>
        async Task TabClickedHanlde(object selectedItem)
        {
            if (_isLoadingData || Modes.Count() < 3)
            {
                return;
            }
            Task.Run(async () =>
            {
                bool needResetData = true;
                // The command parameter must be a ScrollItemArgs; any other type throws inside the
                // task and the tab does not change.
                ScrollItemArgs obj = (ScrollItemArgs)selectedItem;
                SelectedTabIndex = obj.Index;

                // SelectedTabIndex is set before this check, so clicking the already-shown tab
                // still updates and persists the index.
                switch (SelectedTabIndex)
                {
                    case 0:
                        if (DisplayMode == GraphMode.Daily)
                        {
                            return;
                        }
                        DisplayMode = GraphMode.Daily;
                        needResetData = Modes[0].ListPoint == null || Modes[0].ListPoint.Count == 0;
                        break;
                    case 1:
                        if (DisplayMode == GraphMode.Weekly)
                        {
                            return;
                        }
                        DisplayMode = GraphMode.Weekly;
                        needResetData = Modes[1].ListPoint == null || Modes[1].ListPoint.Count == 0;
                        break;
                    case 2:
                        if (DisplayMode == GraphMode.Monthly)
                        {
                            return;
                        }
                        DisplayMode = GraphMode.Monthly;
                        needResetData = Modes[2].ListPoint == null || Modes[2].ListPoint.Count == 0;
                        break;
                }
                ShowLoadingView = needResetData;
                LoadDataByMode(true);
                if (needResetData)
                {
                    ShowLoadingView = false;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Setting a new index marks exactly the tab whose TabIndex matches as selected, stores the
        /// index, and notifies; setting the same value does nothing.
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return _selectedTabIndex;
            }
            set
            {
                if (_selectedTabIndex == value)
                {
                    return;
                }
                _selectedTabIndex = value;
                foreach (var item in Modes)
                {
                    item.IsSelected = this.SelectedTabIndex == item.TabIndex;
                }
                DependencyService.Get<ISharePreference>().UpdateValue("graph_display_mode", _selectedTabIndex.ToString());
                PushPropertyChanged("SelectedTabIndex");
            }
        }
        #region Items Clicked
        public ICommand ListClicked
        {
            get;
            set;
        }
        void ListClickedHandle()
        {
            // Hands the device and the current log list to the log screen; DeleteAllLogHandle is
            // passed as the callback that screen invokes.
            MessagingCenter.Send(new NavigationMessage { Parameter = DeviceSelected, Parameter2 = _listLogs, CallBack = DeleteAllLogHandle }, eNavigationMessage.ShowLogData.ToString());
        }
        /// <summary>
        /// Runs after logs were deleted elsewhere: all caches are cleared, anchors kept, and logs
        /// re-read with forceRefresh so each tab is republished even when the fills add nothing.
        /// </summary>
        public void DeleteAllLogHandle(object delete)
        {
            ResetModeData(0, _currentDaily, false);
            ResetModeData(1, _currentWeekly, false);
            ResetModeData(2, _currentMonthly, false);
            LoadLogsFromDatabase(true);
        }
        #endregion
        ObservableCollection<GraphModeModel> _modes;
        public ObservableCollection<GraphModeModel> Modes
        {
            get
            {
                return _modes;
            }
            set
            {
                this._modes = value;
                PushPropertyChanged("Modes");
            }
        }
        /// <summary>
        /// Starts true so the spinner shows from construction; ShowContentView is its inverse and
        /// is notified with it.
        /// </summary>
        bool _showLoadingView = true;
        public bool ShowLoadingView
        {
            get
            {
                return this._showLoadingView;
            }
            set
            {
                this._showLoadingView = value;
                PushPropertyChanged("ShowLoadingView");
                PushPropertyChanged("ShowContentView");
            }
        }
        /// <summary>
        /// Only the change matters, not the value: UpdateUILanguage flips it so bindings
        /// re-evaluate localized text.
        /// </summary>
        bool _updateUINotification = true;
        public bool UpdateUINotification
        {
            get
            {
                return _updateUINotification;
            }
            set
            {
                this._updateUINotification = value;
                PushPropertyChanged("UpdateUINotification");
            }
        }
        /// <summary>
        /// Derived from ShowLoadingView, whose setter raises its change notice.
        /// </summary>
        public bool ShowContentView
        {
            get
            {
                return !this.ShowLoadingView;
            }
        }
        /// <summary>
        /// Tab order is load-bearing: each tab's position in Modes equals its TabIndex, and every
        /// mode switch indexes Modes by that position. Only the Daily tab starts selected.
        /// </summary>
        void InitListMode()
        {
            ObservableCollection<GraphModeModel> list = new ObservableCollection<GraphModeModel>();
            GraphModeModel item = new GraphModeModel
            {
                TabName = _language.DailyGraph,
                IsSelected = true,
                TabIndex = 0,
            };
            list.Add(item);

            GraphModeModel item1 = new GraphModeModel
            {
                TabName = _language.WeeklyGraph,
                TabIndex = 1,
            };
            list.Add(item1);

            GraphModeModel item2 = new GraphModeModel
            {
                TabName = _language.MonthlyGraph,
                TabIndex = 2,
            };
            list.Add(item2);

            this.Modes = list;
        }
        /// <summary>
        /// Renames the tabs, relabels existing points, then flips UpdateUINotification to make the
        /// view refresh.
        /// </summary>
        public override void UpdateUILanguage()
        {
            base.UpdateUILanguage();
            SetTabName();
            UpdatePointName();
            UpdateUINotification = !UpdateUINotification;
        }
        /// <summary>
        /// Relabels existing points in the new language. Daily and Weekly use the short form
        /// (month and day), Monthly the full month name; each tab passes its highlight caption.
        /// </summary>
        void UpdatePointName()
        {

            if (Modes != null)
            {
                for (int i = 0; i < Modes.Count; i++)
                {
                    bool shortForm = false;
                    string infoHightLighPoint = string.Empty;
                    switch (Modes[i].TabIndex)
                    {
                        case 0:
                            shortForm = true;
                            infoHightLighPoint = _language.Today;
                            break;
                        case 1:
                            shortForm = true;
                            infoHightLighPoint = _language.ThisWeek;
                            break;
                        case 2:
                            infoHightLighPoint = _language.ThisMonth;
                            shortForm = false;
                            break;
                        default:
                            break;
                    }
                    if (Modes[i].ListPoint != null)
                    {
                        for (int j = 0; j < Modes[i].ListPoint.Count; j++)
                        {
                            Modes[i].ListPoint[j].UpdatePointName(shortForm, infoHightLighPoint);
                        }
                    }
                }
            }
        }
        void SetTabName()
        {
            if (Modes != null)
            {
                for (int i = 0; i < Modes.Count; i++)
                {
                    switch (Modes[i].TabIndex)
                    {
                        case 0:
                            Modes[i].TabName = _language.DailyGraph;
                            break;
                        case 1:
                            Modes[i].TabName = _language.WeeklyGraph;
                            break;
                        case 2:
                            Modes[i].TabName = _language.MonthlyGraph;
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// On a background task it waits 1.5 seconds, then builds the tabs, restores the saved tab,
        /// and loads logs. That order is required: SelectedTabIndex walks Modes, and LoadDataByMode
        /// returns without work until Modes holds three tabs.
        /// </summary>
        async Task InitData()
        {
            ShowLoadingView = true;
            Task.Run(async () =>
            {
                await Task.Delay(1500);
                InitListMode();
                await GetSaveDisplayMode();
                await LoadLogsFromDatabase(false);
            }).ConfigureAwait(false);
        }

        async Task GetSaveDisplayMode()
        {
            // Falls back to the current DisplayMode as a number when nothing is stored; a
            // non-numeric stored value makes int.Parse throw. An index outside 0–2 is still stored
            // in SelectedTabIndex but leaves DisplayMode unchanged.
            int selectedTab = int.Parse(DependencyService.Get<ISharePreference>().GetValue("graph_display_mode", ((int)DisplayMode).ToString()));
            SelectedTabIndex = selectedTab;
            switch (selectedTab)
            {
                case 0:
                    DisplayMode = GraphMode.Daily;
                    break;
                case 1:
                    DisplayMode = GraphMode.Weekly;
                    break;
                case 2:
                    DisplayMode = GraphMode.Monthly;
                    break;
            }
        }
        /// <summary>
        /// Fills the window ending at the current mode's anchor; the result is true when at least
        /// one new point entered the cache.
        /// </summary>
        bool GetCurrentBlockData()
        {
            switch (DisplayMode)
            {
                case GraphMode.Daily:
                    return GetDataOfDay(_currentDaily);
                case GraphMode.Weekly:
                    return GetDataOfWeek(this._currentWeekly);
                case GraphMode.Monthly:
                    return GetDataOfMonth(this._currentMonthly);
                default:
                    return false;
            }
        }
        /// <summary>
        /// The window just before the current one: seven days, 42 days or seven months earlier,
        /// depending on the mode.
        /// </summary>
        bool GetPreviousBlockData()
        {
            switch (DisplayMode)
            {
                case GraphMode.Daily:
                    return GetDataOfDay(_currentDaily.AddDays(-NUMBER_COLUMN));
                case GraphMode.Weekly:
                    return GetDataOfWeek(_currentWeekly.AddDays(-SIX_WEEK_DAYS));
                case GraphMode.Monthly:
                    return GetDataOfMonth(_currentMonthly.AddMonths(-NUMBER_COLUMN));
                default:
                    return false;
            }
        }
        /// <summary>
        /// The window just after the current one; days, weeks and months past today are skipped or
        /// clamped by the fill methods, so near today this usually adds nothing and returns false.
        /// </summary>
        bool GetNextBlockData()
        {
            switch (DisplayMode)
            {
                case GraphMode.Daily:
                    return GetDataOfDay(_currentDaily.AddDays(NUMBER_COLUMN));
                case GraphMode.Weekly:
                    return GetDataOfWeek(this._currentWeekly.AddDays(SIX_WEEK_DAYS));
                case GraphMode.Monthly:
                    return GetDataOfMonth(this._currentMonthly.AddMonths(NUMBER_COLUMN));
                default:
                    return false;
            }
        }
        /// <summary>
        /// Returns the shown tab's list, or a new empty list when the tabs are not built or the
        /// list is null, so callers never get null.
        /// </summary>
        List<GraphDatatPoint> GetCurrentDisplayPoints()
        {
            List<GraphDatatPoint> result = null;
            if (Modes.Count() == 3)
            {
                switch (DisplayMode)
                {
                    case GraphMode.Daily:
                        result = Modes[0].ListPoint;
                        break;
                    case GraphMode.Weekly:
                        result = Modes[1].ListPoint;
                        break;
                    case GraphMode.Monthly:
                        result = Modes[2].ListPoint;
                        break;
                }
            }
            
            if(result == null)
            {
                result = new List<GraphDatatPoint>();
            }
            
            return result;
        }
        /// <summary>
        /// Publishes a freshly built list for the shown tab. InsertingItemCount is the growth in
        /// point count; for example, seven shown points replaced by fourteen gives 7, and a shorter
        /// list gives a negative value. The refresh toggle is flipped immediately, except on iOS,
        /// where it is flipped on another task after 200 ms.
        /// </summary>
        void UpdateCurrentDisplayPoints(List<GraphDatatPoint> newPoints, bool insertedItemOnTop)
        {
            if (Modes.Count() < 3)
            {
                return;
            }
            var curentPoints = this.GetCurrentDisplayPoints();
            InsertingItemCount = newPoints.Count - curentPoints.Count;

            switch (DisplayMode)
            {
                case GraphMode.Daily:
                    Modes[0].ListPoint = newPoints;
                    break;
                case GraphMode.Weekly:
                    Modes[1].ListPoint = newPoints;
                    break;
                case GraphMode.Monthly:
                    Modes[2].ListPoint = newPoints;
                    break;
            }
            InsertingItemOnTop = insertedItemOnTop;
            if (Utils.Utils.IsIOS)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(200);
                    RefreshGraphNotification = !RefreshGraphNotification;
                });
            }
            else
                RefreshGraphNotification = !RefreshGraphNotification;
        }
        #region Helper Methods
        /// <summary>
        /// Builds the display list from the current mode's cache. Points are sorted oldest first
        /// (descending, then reversed), and every point's label is hidden. Labels are then shown on
        /// every third point, counting out both ways from the highlighted point so that point is
        /// always labeled. Example: 14 points with the highlight at index 12 label indexes 12, 9,
        /// 6, 3 and 0. With no highlight, counting starts at 0; with several highlights, the last
        /// one wins. The flags are set on the cached point objects themselves.
        /// </summary>
        List<GraphDatatPoint> GetCachedPoints()
        {
            List<GraphDatatPoint> result = new List<GraphDatatPoint>();
            Dictionary<string, GraphDatatPoint> cachedPoints = null;
            switch (DisplayMode)
            {
                case GraphMode.Daily:
                    cachedPoints = _dailyCache;
                    break;
                case GraphMode.Weekly:
                    cachedPoints = _weeklyCache;
                    break;
                case GraphMode.Monthly:
                    cachedPoints = _monthlyCache;
                    break;
            }

            if (cachedPoints != null)
            {
                result = cachedPoints.Select(x => x.Value).OrderByDescending(x => x.PointDate).Reverse().ToList();
            }

            if (result != null)
            {
                int hightlightIndex = 0;
                for (int i = 0; i < result.Count; i++)
                {
                    result[i].IsShowPointName = false;
                    if (result[i].IsHighLight)
                    {
                        hightlightIndex = i;
                    }
                }

                // Walks left from the highlight in steps of three; the bounds check inside is what
                // keeps a highlight index of 0 on an empty list from indexing.
                for (int i = hightlightIndex; i >= 0; i -= 3)
                {
                    if (i >= 0 && i < result.Count)
                    {
                        result[i].IsShowPointName = true;
                    }
                }

                if (hightlightIndex < result.Count)
                {
                    // Walks right from the highlight in steps of three; the highlight itself is
                    // visited again and stays labeled.
                    for (int i = hightlightIndex; i < result.Count; i += 3)
                    {
                        if (i >= 0 && i < result.Count)
                        {
                            result[i].IsShowPointName = true;
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        #region Loading Data
        /// <summary>
        /// Core load step; a call made while another load is running, or before the tabs exist,
        /// returns without work. The current and previous windows are filled first, and their
        /// points are published when either window added data or when modeChanged forces it,
        /// followed by a 400 ms pause. The next window is then filled and, only if it added points,
        /// published again with animation off. Any exception clears the busy flag and is otherwise
        /// swallowed.
        /// </summary>
        async Task LoadDataByMode(bool modeChanged = false)
        {
            if (_isLoadingData || Modes.Count() < 3)
            {
                return;
            }
            try
            {
                NeedExecuteAnimation = modeChanged;
                _isLoadingData = true;
                bool isHandle1 = GetCurrentBlockData();
                bool isHandle2 = GetPreviousBlockData();
                // The display is replaced only when something changed or a redraw was asked for;
                // paging within already cached windows republishes nothing here.
                if (isHandle1 || isHandle2 || modeChanged)
                {
                    var preparedPoints = GetCachedPoints();
                    // The list is published as inserted on the left whenever either window added
                    // points, overriding the InsertingItemOnTop that PageChangedHandle set.
                    UpdateCurrentDisplayPoints(preparedPoints, isHandle1 || isHandle2);
                    await Task.Delay(400);
                }
                if (GetNextBlockData())
                {
                    NeedExecuteAnimation = false;
                    var curentPrepardPoints = GetCachedPoints();
                    UpdateCurrentDisplayPoints(curentPrepardPoints, false);
                }
                _isLoadingData = false;
            }
            catch (Exception)
            {
                _isLoadingData = false;
            }
        }
        bool _refreshGraphNotification;
        public bool RefreshGraphNotification
        {
            get
            {
                return _refreshGraphNotification;
            }
            set
            {
                _refreshGraphNotification = value;
                PushPropertyChanged("RefreshGraphNotification");
            }
        }
        /// <summary>
        /// Raised only on a real change, so repeating the same value sends no notice.
        /// </summary>
        bool _needExecuteAnimation;
        public bool NeedExecuteAnimation
        {
            get
            {
                return _needExecuteAnimation;
            }
            set
            {
                if (_needExecuteAnimation != value)
                {
                    _needExecuteAnimation = value;
                    PushPropertyChanged("NeedExecuteAnimation");
                }
            }
        }
        GraphMode _displayMode;
        public GraphMode DisplayMode
        {
            get
            {
                return _displayMode;
            }
            set
            {
                if (value != _displayMode)
                {
                    _displayMode = value;
                    PushPropertyChanged("DisplayMode");
                }
            }
        }
        public static async Task InsertDummyRibbonStripperLogs()
        {
        }
        #endregion
        /// <summary>
        /// Set true when the log list is empty; ShowGraphView is its inverse and is notified with
        /// it.
        /// </summary>
        bool _showMessageNoData;

        public bool ShowMessageNoData
        {
            get
            {
                return _showMessageNoData;
            }
            set
            {
                _showMessageNoData = value;
                PushPropertyChanged("ShowMessageNoData");
                PushPropertyChanged("ShowGraphView");
            }
        }
        public bool ShowGraphView
        {
            get
            {
                return !ShowMessageNoData;
            }
        }
        /// <summary>
        /// Replaced by each LoadLogsFromDatabase call; the back button cancels only the most recent
        /// one.
        /// </summary>
        CancellationTokenSource _cancelToken;
        bool _isLoadingData;
        /// <summary>
        /// On a background task, reads the logs stored under SaveSetting's Id. When there is no
        /// setting or the read returns null, the list held before is kept, or an empty list is used
        /// when none exists. The cancellation check sits after the read and before any points are
        /// built: if it throws, the spinner is never hidden. A token that is already cancelled
        /// before the task starts keeps it from running at all.
        /// </summary>
        async Task LoadLogsFromDatabase(bool forceRefresh = false)
        {
            _cancelToken = new CancellationTokenSource();
            Task.Run(() =>
                     {
                         List<RibbonStripperLogs> logs = null;
                         if (SaveSetting != null)
                         {
                             logs = ValviRa.Database.GetRibbonStrippersLogsWithID(SaveSetting.Id);
                         }
                         if (logs != null)
                         {
                             _listLogs = logs;
                         }
                         else if (_listLogs == null)
                         {
                             _listLogs = new List<RibbonStripperLogs>();
                         }
                         // _listLogs is always set at this point, either by this read, earlier,
                         // or as an empty list.
                         ShowMessageNoData = _listLogs.Count == 0;
                         _cancelToken.Token.ThrowIfCancellationRequested();
                         // forceRefresh passes through as modeChanged, so a refresh republishes
                         // the tab even when every window was already cached.
                         LoadDataByMode(forceRefresh);
                         ShowLoadingView = false;

                }, _cancelToken.Token);
        }
        /// <summary>
        /// Key text is "year/month_Monthly" for months and "year/month/day_Daily" or
        /// "year/month/day_Weekly" otherwise, hashed through the native SHA-256 call. Monthly keys
        /// drop the day, so any date in the same month maps to the same cache entry; this is why a
        /// month stored under today's date and one stored under its last day share a key.
        /// </summary>
        string GetHashDateString(DateTime date, GraphMode mode)
        {
            string graphMode = string.Empty;
            switch (mode)
            {
                case GraphMode.Daily:
                    graphMode = GraphMode.Daily.ToString();
                    break;
                case GraphMode.Weekly:
                    graphMode = GraphMode.Weekly.ToString();
                    break;
                case GraphMode.Monthly:
                    graphMode = GraphMode.Monthly.ToString();
                    break;
            }
            string resultString;
            if (mode == GraphMode.Monthly)
            {
                resultString = $"{date.Year}/{date.Month}_{graphMode}";
            }
            else
            {
                resultString = $"{date.Year}/{date.Month}/{date.Day}_{graphMode}";
            }
            return NavtiveApp.SHA256String(resultString);
        }
        List<RibbonStripperLogs> _listLogs;
        /// <summary>
        /// Covers the seven days ending on the day of date. Each day not after today and not before
        /// the first log's day, and not cached yet, gets a point whose Value is that day's log
        /// count, or 0 with no logs. Today's point is highlighted. Days outside that range get no
        /// point, so windows at either edge hold fewer than seven points.
        /// </summary>
        bool GetDataOfDay(DateTime date)
        {
            DateTime endDate = Utils.Utils.AbsoluteEnd(date);
            DateTime startDate = Utils.Utils.AbsoluteStart(endDate.AddDays(-(NUMBER_COLUMN - 1)));
            List<RibbonStripperLogs> listLog = this.ListLogs.Where(x => x.LogDate <= endDate).Where(x => x.LogDate >= startDate).ToList();
            bool hasNewData = false;
            for (int i = 0; i < NUMBER_COLUMN; i++)
            {
                DateTime queryDate = startDate.AddDays(i);
                // queryDate is built from startDate by whole days, so comparing it with
                // DateTime.Today keeps today itself in range while excluding tomorrow onward.
                if (queryDate.CompareTo(DateTime.Today) <= 0 && queryDate.CompareTo(GetFirstDateLodInDB()) >= 0)
                {
                    string hashKey = GetHashDateString(queryDate, GraphMode.Daily);
                    if (!_dailyCache.ContainsKey(hashKey))
                    {
                        hasNewData = true;
                        bool isHighLight = DateTime.Today.Day == queryDate.Day && DateTime.Today.Month == queryDate.Month && DateTime.Today.Year == queryDate.Year;

                        // listLog is already limited to one calendar day here, so the grouping
                        // yields at most one group; FirstOrDefault takes its count, or null when
                        // the day has no logs.
                        var point = (from x in (from x in listLog.Where(x =>
                                       x.LogDate.Year == queryDate.Year &&
                                       x.LogDate.Month == queryDate.Month &&
                                       x.LogDate.Day == queryDate.Day)
                                                    group x
                                                    by new
                                                    {
                                                        month = x.LogDate.Month,
                                                        day = x.LogDate.Day
                                                    } into gr
                                                    select new GraphDatatPoint
                                                    {
                                                        PointName = Utils.Utils.GetMonthName(queryDate, true),
                                                        Value = gr.Count(),
                                                        IsHighLight = isHighLight,
                                                        PointDate = queryDate,
                                                        HightLightInfo = isHighLight ? _language.Today : string.Empty
                                                    })
                                      select x).FirstOrDefault();
                        if (point == null)
                        {
                            point = new GraphDatatPoint
                            {
                                PointName = Utils.Utils.GetMonthName(queryDate, true),
                                Value = 0,
                                IsHighLight = isHighLight,
                                HightLightInfo = isHighLight ? _language.Today : string.Empty,
                                PointDate = queryDate
                            };
                        }
                        _dailyCache.Add(hashKey, point);
                    }

                }
            }
            return hasNewData;
        }
        /// <summary>
        /// Covers seven Monday-to-Sunday weeks ending with the week that holds date, or with today
        /// if that week is unfinished. Each week whose last day is not before the first log's day,
        /// and is not cached yet, gets a point with its log count, dated and labeled by its last
        /// day, or by today for the current week.
        /// </summary>
        bool GetDataOfWeek(DateTime date)
        {

            // DayOfWeek gives Sunday as 0, so it is remapped to 7 to count Monday=1 through
            // Sunday=7; adding 7 minus that number reaches the week's Sunday. Example: a Wednesday
            // gives 3, and four days later is Sunday.
            int dayofweek = (int)date.DayOfWeek;
            dayofweek = dayofweek == 0 ? SUN_DAY : dayofweek;
            DateTime endDate = Utils.Utils.AbsoluteEnd(date.AddDays(SUN_DAY - dayofweek));
            if (endDate.CompareTo(Utils.Utils.AbsoluteEnd(DateTime.Today)) > 0)
            {
                endDate = Utils.Utils.AbsoluteEnd(DateTime.Today);
            }
            // The weekday is recomputed because clamping to today may have moved endDate to
            // mid-week.
            dayofweek = (int)endDate.DayOfWeek;
            dayofweek = dayofweek == 0 ? SUN_DAY : dayofweek;
            // Steps back to the previous Sunday, then 41 more days to a Monday. Example: when
            // endDate is a Sunday, the start lands on the Monday 48 days before it, so the loop
            // visits seven weeks starting from that Monday.
            DateTime startDate = endDate.AddDays(-dayofweek);
            startDate = Utils.Utils.AbsoluteStart(startDate.AddDays(-((NUMBER_COLUMN - 1) * 7 - 1)));
            List<RibbonStripperLogs> listLog = this.ListLogs.Where(x => x.LogDate <= endDate).Where(x => x.LogDate >= startDate).ToList();
            bool hasNewData = false;
            while (startDate.CompareTo(endDate) < 0)
            {
                string hashKey = GetHashDateString(startDate, GraphMode.Weekly);
                DateTime lastDateInWeek = Utils.Utils.AbsoluteEnd(startDate.AddDays(6));
                if (lastDateInWeek.CompareTo(GetFirstDateLodInDB()) >= 0)
                {
                    if (!_weeklyCache.ContainsKey(hashKey))
                    {
                        hasNewData = true;
                        // Highlighted when today falls inside this Monday-to-Sunday week.
                        bool isHighLight = DateTime.Today >= startDate && DateTime.Today <= lastDateInWeek;
                        var weekLogs = listLog.Where(x => x.LogDate <= lastDateInWeek).Where(x => x.LogDate >= startDate).ToList();
                        GraphDatatPoint point = new GraphDatatPoint
                        {
                            PointName = Utils.Utils.GetMonthName(startDate.AddDays(6), true),
                            Value = weekLogs != null ? weekLogs.Count : 0,
                            IsHighLight = isHighLight,
                            HightLightInfo = isHighLight ? _language.ThisWeek : string.Empty,
                            PointDate = Utils.Utils.AbsoluteEnd(startDate.AddDays(6))
                        };
                        // For the unfinished current week, the point is dated and named by today
                        // rather than by the coming Sunday.
                        if (startDate.AddDays(6).CompareTo(Utils.Utils.AbsoluteEnd(DateTime.Today)) > 0)
                        {
                            point.PointDate = Utils.Utils.AbsoluteEnd(DateTime.Today);
                            point.PointName = Utils.Utils.GetMonthName(point.PointDate, true);
                        }
                        _weeklyCache.Add(hashKey, point);
                    }
                }
                // Advances to the next Monday; the loop stops once a week start reaches endDate.
                startDate = Utils.Utils.AbsoluteStart(startDate.AddDays(7));
            }
            return hasNewData;
        }
        /// <summary>
        /// Covers the seven months ending with the month of date, clamped to today. Months are
        /// visited oldest first; each one is represented by its last day, or by today when the
        /// shifted endDate falls after the start of today. A month is skipped when that day is
        /// before the first log's day. An exception returns false and leaves the cache as filled so
        /// far.
        /// </summary>
        bool GetDataOfMonth(DateTime date)
        {
            try
            {
                DateTime endDate = Utils.Utils.GetEndDateOfMonth(date);
                if (endDate.CompareTo(Utils.Utils.AbsoluteEnd(DateTime.Today)) > 0)
                {
                    endDate = Utils.Utils.AbsoluteEnd(DateTime.Today);
                }
                // Six months back from endDate, then to that month's first day, gives a
                // seven-month span for filtering logs.
                DateTime startDate = endDate.AddMonths(-(NUMBER_COLUMN - 1));
                startDate = Utils.Utils.GetStartDateOfMonth(startDate);
                List<RibbonStripperLogs> listLog = this.ListLogs.Where(x => x.LogDate <= endDate).Where(x => x.LogDate >= startDate).ToList();

                bool hasNewData = false;
                for (int i = NUMBER_COLUMN - 1; i >= 0; i--)
                {
                    var monthOfYear = endDate.AddMonths(-i);
                    var queryDate = monthOfYear.CompareTo(DateTime.Today) <= 0 ? Utils.Utils.GetLastDayOfMonth(monthOfYear) : DateTime.Today;
                    if (queryDate.CompareTo(GetFirstDateLodInDB()) >= 0)
                    {
                        string hashKey = GetHashDateString(queryDate, GraphMode.Monthly);

                        if (!_monthlyCache.ContainsKey(hashKey))
                        {
                            hasNewData = true;
                            bool isHighLight = DateTime.Today.Month == queryDate.Month && DateTime.Today.Year == queryDate.Year;
                            // Matches on year and month only, so logs from any day of the month
                            // are counted.
                            var monthLogs = listLog.Where(x => x.LogDate.Year == queryDate.Year && x.LogDate.Month == queryDate.Month).ToList();
                            var point = (from x in (from x in monthLogs

                                                    group x
                                                    by new
                                                    {
                                                        year = x.LogDate.Year,
                                                        month = x.LogDate.Month
                                                    } into gr
                                                    select new GraphDatatPoint
                                                    {
                                                        PointName = Utils.Utils.GetMonthName(queryDate, false),
                                                        Value = gr.Count(),
                                                        IsHighLight = isHighLight,
                                                        HightLightInfo = isHighLight ? _language.ThisMonth : string.Empty,
                                                        PointDate = queryDate
                                                    })
                                         select x).FirstOrDefault();
                            if (point == null)
                            {
                                point = new GraphDatatPoint
                                {
                                    PointName = Utils.Utils.GetMonthName(queryDate, false),
                                    PointDate = queryDate,
                                    Value = 0,
                                    IsHighLight = isHighLight,
                                    HightLightInfo = isHighLight ? _language.ThisMonth : string.Empty
                                };
                            }
                            _monthlyCache.Add(hashKey, point);
                        }
                    }
                }
                return hasNewData;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #region Button Actions
        /// <summary>
        /// Drill-down from a tapped bar. A week point reopens the Daily tab with the week's point
        /// date as anchor, a month point reopens the Weekly tab with the month's point date, and
        /// taps in Daily mode are ignored. The reload runs on a background task with modeChanged
        /// true.
        /// </summary>
        public async Task ItemClickedHandle(GraphDatatPoint data)
        {
            if (_isLoadingData)
            {
                return;
            }
            switch (DisplayMode)
            {
                case GraphMode.Daily:
                    return;
                case GraphMode.Weekly:
                    ResetModeData(0, data.PointDate, true);
                    break;
                case GraphMode.Monthly:
                    ResetModeData(1, data.PointDate, true);
                    break;
            }
            Task.Run(async () =>
            {
                ShowLoadingView = true;
                LoadDataByMode(true);
                ShowLoadingView = false;
                await Task.Delay(200);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Empties one mode's shown list and cache and moves its anchor to setDate. With
        /// changeMode, it also selects that tab and sets DisplayMode to match. Nothing happens when
        /// modeIndex is past the built tabs, for example before InitListMode has run.
        /// </summary>
        void ResetModeData(int modeIndex, DateTime setDate, bool changeMode = true)
        {
            if (modeIndex < Modes.Count())
            {
                if (changeMode)
                {
                    this.SelectedTabIndex = modeIndex;
                }
                if (Modes[modeIndex].ListPoint != null)
                {
                    // The list is cleared in place rather than replaced, so any holder of that
                    // list object sees it empty.
                    Modes[modeIndex].ListPoint.Clear();
                }
                switch (modeIndex)
                {
                    case 0:
                        _currentDaily = setDate;
                        _dailyCache.Clear();
                        if (changeMode)
                            DisplayMode = GraphMode.Daily;
                        break;
                    case 1:
                        _currentWeekly = setDate;
                        _weeklyCache.Clear();
                        if (changeMode)
                            DisplayMode = GraphMode.Weekly;
                        break;
                    case 2:
                        _currentMonthly = setDate;
                        _monthlyCache.Clear();
                        if (changeMode)
                            DisplayMode = GraphMode.Monthly;
                        break;
                }
            }
        }

        /// <summary>
        /// Date of the oldest point shown, since lists are sorted oldest first, or today when
        /// nothing is shown.
        /// </summary>
        DateTime GetFirstDateDisplay()
        {
            DateTime date = DateTime.Today;
            if (Modes != null && Modes.Count() >= 2)
            {
                List<GraphDatatPoint> listDisPlayItems = null;
                switch (DisplayMode)
                {
                    case GraphMode.Daily:
                        listDisPlayItems = Modes[0].ListPoint;
                        break;
                    case GraphMode.Weekly:
                        listDisPlayItems = Modes[1].ListPoint;
                        break;
                    case GraphMode.Monthly:
                        listDisPlayItems = Modes[2].ListPoint;
                        break;
                }
                if (listDisPlayItems != null && listDisPlayItems.Count > 0)
                {
                    date = listDisPlayItems.First().PointDate;
                }
            }
            return date;
        }

        /// <summary>
        /// Date of the newest point shown, or today when nothing is shown.
        /// </summary>
        DateTime GetLastDateDisplay()
        {
            DateTime date = DateTime.Today;
            if (Modes != null && Modes.Count() >= 2)
            {
                List<GraphDatatPoint> listDisPlayItems = null;
                switch (DisplayMode)
                {
                    case GraphMode.Daily:
                        listDisPlayItems = Modes[0].ListPoint;
                        break;
                    case GraphMode.Weekly:
                        listDisPlayItems = Modes[1].ListPoint;
                        break;
                    case GraphMode.Monthly:
                        listDisPlayItems = Modes[2].ListPoint;
                        break;
                }
                if (listDisPlayItems != null && listDisPlayItems.Count > 0)
                {
                    date = listDisPlayItems.Last().PointDate;
                }
            }
            return date;
        }

        /// <summary>
        /// End of the last entry's day in _listLogs, or today's date when there are no logs.
        /// </summary>
        DateTime GetLastDateLodInDB()
        {
            if (_listLogs != null && _listLogs.Count > 0)
            {
                return Utils.Utils.AbsoluteEnd(_listLogs.Last().LogDate);
            }
            return DateTime.Today.Date;
        }
        /// <summary>
        /// Start of the first entry's day, so this treats _listLogs as ordered oldest first. With
        /// no logs it returns today, so only today passes the fill methods' lower bound.
        /// </summary>
        DateTime GetFirstDateLodInDB()
        {
            if (_listLogs != null && _listLogs.Count > 0)
            {
                return Utils.Utils.AbsoluteStart(_listLogs.First().LogDate);
            }
            return DateTime.Today.Date;
        }
        /// <summary>
        /// Opens the native picker at today and ignores the pick while a load runs. The picked date
        /// is clamped between the first log's day and the end of today. A date equal to the current
        /// anchor is ignored: Daily compares calendar dates, Weekly and Monthly the full DateTime.
        /// Otherwise, the mode is reset to the new anchor and reloaded.
        /// </summary>
        public void ShowDatePicker()
        {
            if (_isLoadingData)
            {
                return;
            }
            DependencyService.Get<INativeApp>().ShowDatePicker(DateTime.Today, (date) =>
                {
                    if (date.CompareTo(Utils.Utils.AbsoluteEnd(DateTime.Today)) > 0)
                    {
                        date = Utils.Utils.AbsoluteEnd(DateTime.Today);
                    }
                    var minDate = GetFirstDateLodInDB();
                    if (date.CompareTo(minDate) < 0)
                    {
                        date = minDate;
                    }
                    switch (DisplayMode)
                    {
                        case GraphMode.Daily:
                            if (_currentDaily.Date.Equals(date.Date))
                            {
                                return;
                            }
                            ResetModeData(0, date, true);
                            break;
                        case GraphMode.Weekly:
                            if (_currentWeekly.Equals(date))
                            {
                                return;
                            }
                            ResetModeData(1, date, true);
                            break;
                        case GraphMode.Monthly:
                            if (_currentMonthly.Equals(date))
                            {
                                return;
                            }
                            ResetModeData(2, date, true);
                            break;
                    }
                    Task.Run(async () =>
                    {
                        ShowLoadingView = true;
                        // No forced redraw is needed: the cache was just cleared, so the current
                        // window adds points and LoadDataByMode publishes them.
                        LoadDataByMode();
                        await Task.Delay(200);
                        ShowLoadingView = false;
                    }).ConfigureAwait(false);
                });
        }
        /// <summary>
        /// Handles a page swipe by re-anchoring at the edge of the shown data, then loading around
        /// it. Example: in Daily mode with fourteen days shown, scrolling left anchors at the
        /// oldest day, so the previous window adds the seven days before it. Scrolling right
        /// anchors at the newest day, so the next window fills forward, up to today.
        /// </summary>
        public void PageChangedHandle(bool scrollToLeft)
        {
            if (_isLoadingData)
            {
                return;
            }
            
            InsertingItemOnTop = scrollToLeft;
            switch (DisplayMode)
            {
                case GraphMode.Daily:
                    if (scrollToLeft)
                    {
                        _currentDaily = GetFirstDateDisplay();
                    }
                    else
                    {
                        _currentDaily = GetLastDateDisplay();
                    }

                    break;
                case GraphMode.Weekly:
                    if (scrollToLeft)
                    {
                        _currentWeekly = GetFirstDateDisplay();
                    }
                    else
                    {
                        _currentWeekly = GetLastDateDisplay();
                    }

                    break;
                case GraphMode.Monthly:
                    if (scrollToLeft)
                    {
                        _currentMonthly = GetFirstDateDisplay();
                    }
                    else
                    {
                        _currentMonthly = GetLastDateDisplay();
                    }

                    break;
            }
            Task.Run(async () =>
            {
                this.LoadDataByMode();
                await Task.Delay(200);
            }).ConfigureAwait(false);
        }
        #endregion


        /// <summary>
        /// Log list the fill methods filter; it is private, yet its setter still raises a change
        /// notice.
        /// </summary>
        List<RibbonStripperLogs> ListLogs
        {
            get
            {
                return _listLogs;
            }
            set
            {
                _listLogs = value;
                PushPropertyChanged("ListLogs");
            }
        }
        /// <summary>
        /// Side on which new points were added; raised only on change.
        /// </summary>
        bool _insertingItemOnTop;
        public bool InsertingItemOnTop
        {
            get
            {
                return _insertingItemOnTop;
            }
            set
            {
                if(_insertingItemOnTop != value)
                {
                    _insertingItemOnTop = value;
                    PushPropertyChanged("InsertingItemOnTop");
                }
            }
        }
        /// <summary>
        /// Difference in point count set by UpdateCurrentDisplayPoints; raised only on change.
        /// </summary>
        int _insertingItemCount;
        public int InsertingItemCount
        {
            get
            {
                return _insertingItemCount;
            }
            set
            {
                if(_insertingItemCount != value)
                {
                    _insertingItemCount = value;
                    PushPropertyChanged("InsertingItemCount");
                }
                
            }
        }
    }
}
