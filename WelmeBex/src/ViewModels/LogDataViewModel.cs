/*
 * Keeps the log records shown for the selected device in step with the screen, and lets the user
 * delete them or export them to CSV. Records arrive through SetData, which runs ParseData on a
 * background task after a one-second wait. They also arrive through CharacteristicChangedHandle,
 * which appends a HeatComplete log and reparses at once. ParseData always builds a fresh
 * collection, then updates Lastest, the data and no-data flags and the loading flag on the main
 * thread. The commands act only through MessagingCenter messages whose CallBack (DeleteAllLog or
 * ExportLog) the receiver must invoke, and ExportLog reads the Extension that ExportClick stored.
 */
using WelmeBex.Bluetooth;
using WelmeBex.Csv;
using WelmeBex.Localize;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    /// <summary>
    /// CharacteristicChangedHandle and HandleEvents are overridden here, and each calls the
    /// TemplateViewModel version first.
    /// </summary>
    public class LogDataViewModel : TemplateViewModel
    {
        #region Constant
        private const int MAX_ITEM = 100;
        /// <summary>
        /// Passed to FileUtils.GenerateFileNameUnique; the result becomes the suffix that ExportLog
        /// appends to the name prefix it receives.
        /// </summary>
        private const string FILE_NAME_CSV_FORMAT = "_{0}.csv";
        /// <summary>
        /// Invoked with true after DeleteAllLog clears the data, and only when a subscriber has
        /// assigned it.
        /// </summary>
        public Action<object> DeleteAllLogCallback;
        #endregion
        #region Variable
        bool _existData = false;
        bool _noData = false;


        RibbonStripperLogs _lastest;
        BaseViewModel _language = new LogDataTextViewModel();
        ObservableCollection<RibbonStripperLogs> _logsData = new ObservableCollection<RibbonStripperLogs>();
        /// <summary>
        /// Starts true so the loading indicator stays up until ParseData or LoadDataFromDB first
        /// finishes.
        /// </summary>
        bool _showLoading = true;

        #endregion

        #region Constructor
        public LogDataViewModel()
        {
            IsBluetoothConnectionVisible = true;
        }

        public override string BackButtonTitle
        {
            get { return AppResources.LOG_DATA; }
        }
        #endregion

        #region Override function in TemplateViewModel

        protected override void CharacteristicChangedHandle(TopItemsModel item, int eventID, int eventVl, RibbonStripperLogs newLog)
        {
            base.CharacteristicChangedHandle(item,eventID, eventVl, newLog);
            // Only a HeatComplete event that carries a non-null log is handled. The current
            // records are copied into a List with the new one added last, and the copy is reparsed
            // with delay false so it appears at once.
            if (eventID == (int)UserEventID.HeaterComplete && newLog != null)
            {
                List<RibbonStripperLogs> data = LogsData.ToList<RibbonStripperLogs>();
                data.Add(newLog);
                ShowLoading = true;
                ParseData(data, false);
            }
        }

        public override void HandleEvents()
        {
            base.HandleEvents();
            // Nothing is deleted here; deletion happens only if the receiver of the DeleteAllLog
            // message calls the DeleteAllLog callback it carries.
            DeleteClick = new Command((obj) =>
            {
                if (IsEventValid())
                {
                    NavigationMessage navigationMessage = new NavigationMessage();
                    navigationMessage.CallBack = DeleteAllLog;
                    MessagingCenter.Send(navigationMessage, eNavigationMessage.DeleteAllLog.ToString());
                }
            });
            ExportClick = new Command((obj) =>
            {
                if (IsEventValid())
                {
                    // Extension and TargetId are stored on the instance because ExportLog runs
                    // later as a callback and reads Extension then; Parameter carries the suffix
                    // and Parameter2 the serial number.
                    Extension = FileUtils.GenerateFileNameUnique(FILE_NAME_CSV_FORMAT);
                    TargetId = DeviceSelected.SerialNo;
                    NavigationMessage navigationMessage = new NavigationMessage();
                    navigationMessage.Parameter2 = TargetId;
                    navigationMessage.Parameter = Extension;
                    navigationMessage.CallBack = ExportLog;
                    MessagingCenter.Send(navigationMessage, eNavigationMessage.ExportLog.ToString());
                }
            });
            HistogramClick = new Command((obj) =>
            {
                if (IsEventValid())
                {
                    // This command only sends CloseLogData and changes no state here.
                    MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.CloseLogData.ToString());
                }
            });
        }
        string Extension { get; set; }
        string TargetId { get; set; }

        /// <summary>
        /// The file name is the received value followed by Extension. A loading dialog is shown
        /// (DestroyFlag false), and after 500 ms the CSV is written. The callback hides the dialog
        /// (DestroyFlag true) before it either shows an alert on failure or adds an export history
        /// entry on success.
        /// </summary>
        private async void ExportLog(Object value)
        {
            string fileNameExtention = value + Extension;
            // The header's fields hold the column names themselves, as strings.
            RibbonLog header = new RibbonLog() { LogDate = "LogDate", HeatLevel = "HeatLevel", RegularCompletionTime = "RegularCompletionTime" };
            NavigationMessage navigationMessage = new NavigationMessage();
            navigationMessage.DestroyFlag = false;
            MessagingCenter.Send(navigationMessage, eNavigationMessage.ShowLoadingDialog.ToString());
            await Task.Delay(500);
            // ToArray takes a snapshot, so records added to LogsData during the write are not
            // included.
            await CSVManager.SharedManager.CreateDeviceLogCSV(fileNameExtention, header, LogsData.ToArray<RibbonStripperLogs>(), (sucess, fullpath) =>
            {
                NavigationMessage navigationMessage2 = new NavigationMessage();
                navigationMessage2.DestroyFlag = true;
                MessagingCenter.Send(navigationMessage2, eNavigationMessage.ShowLoadingDialog.ToString());   
                if (!sucess)
                {
                    NavigationMessage navigationMessage1 = new NavigationMessage();
                    MessagingCenter.Send(navigationMessage1, eNavigationMessage.ShowAlertDialog.ToString());
                }
                else
                {
                    // TimeStamp is seconds since the Unix epoch in UTC, so one day after the epoch
                    // gives 86400. Created_At uses local time, and Destination is left empty.
                    DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    TimeSpan cur_time = DateTime.UtcNow - epochStart;

                    ExportHistories histories = new ExportHistories();
                    histories.LogsPath = fullpath;
                    histories.Destination = "";
                    histories.ModelName = DeviceSelected.ModelName;
                    histories.NickName = DeviceSelected.NickName;
                    histories.SerialNo = DeviceSelected.SerialNo;
                    histories.TimeStamp = cur_time.TotalSeconds;
                    histories.Created_At = DateTime.Now;
                    ValviRa.Database.AddExportHistory(histories);
                }
            });

        }

        /// <summary>
        /// The argument is ignored. With the list cleared, the count is 0, so IsExistLogData
        /// becomes false and ShowMessageNoData becomes true.
        /// </summary>
        void DeleteAllLog(Object isDelete)
        {
            ValviRa.Database.DeleteAllRibbonStripperLogs();
            LogsData.Clear();
            IsExistLogData = LogsData.Count > 0;
            ShowMessageNoData = !IsExistLogData;
            if (DeleteAllLogCallback != null)
            {
                DeleteAllLogCallback(true);
            }
        }
        #endregion

        #region IBleListener

        /// <summary>
        /// Returns at once; ParseData runs, with its default one-second delay, on a thread-pool
        /// task that is not awaited here.
        /// </summary>
        public void SetData(List<RibbonStripperLogs> datas)
        {      
            Task.Run(async () =>
            {
                await ParseData(datas);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Null or empty input still produces an empty collection, never a null LogsData.
        /// </summary>
        async Task ParseData(List<RibbonStripperLogs> datas, bool delay = true)
        {
            if (delay == true)
            {
                await Task.Delay(1000);
            }

            // Builds a new collection instead of changing the bound one, so the view gets a single
            // LogsData change.
            ObservableCollection<RibbonStripperLogs> private_LogsData = new ObservableCollection<RibbonStripperLogs>();
            if (datas != null && datas.Count > 0)
            {
                foreach (RibbonStripperLogs item in datas)
                {
                    private_LogsData.Add(item);
                }
            }

            LogsData = private_LogsData;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (LogsData != null && LogsData.Count > 0)
                {
                    // Lastest changes only when records exist, so an empty result keeps the
                    // previous value; with three records it becomes the one at index 2.
                    Lastest = LogsData[LogsData.Count - 1];
                }
                IsExistLogData = LogsData.Count > 0;
                ShowMessageNoData = !IsExistLogData;
                ShowLoading = false; //Hide loading effect
                if(IsExistLogData)
                {
                    // ScrollTo is sent only when there is data, and it carries the newest (last)
                    // record.
                    MessagingCenter.Send(new NavigationMessage() { Parameter = Lastest }, eNavigationMessage.ScrollTo.ToString());
                }
            });

        }

        /// <summary>
        /// Appends at most the first ten database records to the current LogsData: with 25 rows, i
        /// reaches 10 and the loop stops, so Lastest is the tenth.
        /// </summary>
        async Task LoadDataFromDB()
        {
            await Task.Delay(1000);
            List<RibbonStripperLogs> data = ValviRa.Database.GetRibbonStrippersLogs();
            if (data != null && data.Count > 0)
            {
                int i = 0;

                foreach (RibbonStripperLogs item in data)
                {
                    i++;
                    LogsData.Add(item);
                    if (i == 10)
                    {
                        break;
                    }
                }

                Lastest = LogsData[LogsData.Count - 1];
            }
            IsExistLogData = LogsData.Count > 0;
            ShowMessageNoData = !IsExistLogData;
            ShowLoading = false; //Hide loading effect
        }
        #endregion

        #region Properties Binding

        /// <summary>
        /// These setters raise PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsExistLogData { get { return _existData; } set { if (_existData != value) { _existData = value; PushPropertyChanged("IsExistLogData"); } } }
        public bool ShowMessageNoData { get { return _noData; } set { if (_noData != value) { _noData = value; PushPropertyChanged("ShowMessageNoData"); } } }
        public bool ShowLoading { get { return _showLoading; } set { if (_showLoading != value) { _showLoading = value; PushPropertyChanged("ShowLoading"); } } }

        public RibbonStripperLogs Lastest { get { return _lastest; } set { if (_lastest != value) { _lastest = value; PushPropertyChanged("Lastest"); } } }

        /// <summary>
        /// Unlike the flags, this setter raises PropertyChanged on every assignment, even with the
        /// same collection.
        /// </summary>
        public ObservableCollection<RibbonStripperLogs> LogsData { get { return _logsData; } set { _logsData = value; PushPropertyChanged("LogsData"); } }

        public override BaseViewModel LanguageVM { get { return _language; } }
        #endregion

        #region Commands
        public ICommand HistogramClick { get; set; }

        public ICommand DeleteClick { get; set; }
        public ICommand ExportClick { get; set; }
        #endregion
        public override eNavigationMessage ScreenKey { get { return eNavigationMessage.LogData; } }
    }
}
