using WelmeBex.Csv;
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

namespace WelmeBex.ViewModels.Devices.FS
{
    /// <summary>
    /// Shows the splice log (FusionSplicerLog rows) and opens the detail of a log; it deletes the
    /// log and exports it to CSV, recording each export in the history.
    /// </summary>
    public class FSLogDataViewModel : TemplateViewModel
    {
        #region Constant
        private const string FILE_NAME_CSV_FORMAT = "_{0}.csv";
        /// <summary>
        /// Event id with which FsItemModel hands over a splice log it has just saved.
        /// </summary>
        private const int NEW_LOG_EVENT_ID = 3;
        #endregion
        #region Variable
        bool _existData = false;
        bool _noData = false;

        BaseViewModel _language = new FSLogDataTextViewModel();
        ObservableCollection<FusionSplicerLog> _logsData = new ObservableCollection<FusionSplicerLog>();
        bool _showLoading = true;
        #endregion

        #region Constructor
        /// <summary>
        /// Logs are saved with no splicer id, so every stored splice is listed.
        /// </summary>
        public FSLogDataViewModel()
        {
            IsBluetoothConnectionVisible = true;
            Task.Run(async () =>
            {
                await ParseData(ValviRa.Database.GetFusionSplicerLogs());
            });
        }

        public override string BackButtonTitle
        {
            get { return AppResources.LOG_DATA; }
        }

        public override Constants.DeviceType DeviceType
        {
            get { return Constants.DeviceType.FS; }
        }
        #endregion

        #region Override function in TemplateViewModel

        protected override void CharacteristicChangedHandleFS(TopItemsModel item, int eventID, int eventVlOne, int eventVlTwo, FusionSplicerLog newLog)
        {
            base.CharacteristicChangedHandleFS(item, eventID, eventVlOne, eventVlTwo, newLog);
            if (eventID == NEW_LOG_EVENT_ID && newLog != null)
            {
                List<FusionSplicerLog> data = LogsData.ToList<FusionSplicerLog>();
                data.Add(newLog);
                ShowLoading = true;
                ParseData(data, false);
            }
        }

        public override void HandleEvents()
        {
            base.HandleEvents();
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
                    // The unique suffix is made when the dialog opens, and ExportLog appends it to
                    // whatever name the dialog returns.
                    Extension = FileUtils.GenerateFileNameUnique(FILE_NAME_CSV_FORMAT);
                    TargetId = DeviceSelected.SerialNo;
                    NavigationMessage navigationMessage = new NavigationMessage();
                    navigationMessage.Parameter2 = TargetId;
                    navigationMessage.Parameter = Extension;
                    navigationMessage.CallBack = ExportLog;
                    MessagingCenter.Send(navigationMessage, eNavigationMessage.ExportLog.ToString());
                }
            });
            ItemSelected = new Command((obj) =>
            {
                if (IsEventValid() && obj is FusionSplicerLog)
                {
                    MessagingCenter.Send(new NavigationMessage() { Parameter = obj }, eNavigationMessage.ShowFSLogDetailScreen.ToString());
                }
            });
        }
        string Extension { get; set; }
        string TargetId { get; set; }

        private async void ExportLog(Object value)
        {
            string fileNameExtention = value + Extension;
            FusionHeaderLog header = new FusionHeaderLog() { Date = "LogDate", Mode = "ModeTitle", Memo = "Comment", Latitude = "Latitude", Longitude = "Longitude", FiberAngle = "FiberAngle", OffsetCore = "OffsetCoreFINISH", Loss = "Loss", CleaveLeft = "CleaveLeft", CleaveRight = "CleaveRight", Gap = "Gap", OffseClad = "OffseCladFINISH", Error = "ErrorIndiv" };
            NavigationMessage navigationMessage = new NavigationMessage();
            navigationMessage.DestroyFlag = false;
            // DestroyFlag false shows the loading dialog; the callback sends it again with true to
            // close it.
            MessagingCenter.Send(navigationMessage, eNavigationMessage.ShowLoadingDialog.ToString());
            await Task.Delay(500);
            await CSVManager.SharedManager.CreateDeviceLogCSV(fileNameExtention, header, LogsData.ToArray<FusionSplicerLog>(), (sucess, fullpath) =>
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
                    DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // TimeStamp is Unix seconds in UTC, while Created_At is local time.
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

        void DeleteAllLog(Object isDelete)
        {
            // Clears every stored splice log in the database, then empties the on-screen list.
            ValviRa.Database.DeleteAllFusionSplicerLog();
            LogsData.Clear();
            IsExistLogData = LogsData.Count > 0;
            ShowMessageNoData = !IsExistLogData;
        }
        #endregion

        #region Data

        async Task ParseData(List<FusionSplicerLog> datas, bool delay = true)
        {
            if (delay == true)
            {
                // Keeps the loading indicator up for a second, as the RS log does.
                await Task.Delay(1000);
            }

            ObservableCollection<FusionSplicerLog> private_LogsData = new ObservableCollection<FusionSplicerLog>();
            if (datas != null && datas.Count > 0)
            {
                foreach (FusionSplicerLog item in datas)
                {
                    private_LogsData.Add(item);
                }
            }

            // Swaps in the whole collection at once, so the view never binds to a half-filled
            // list.
            LogsData = private_LogsData;

            Device.BeginInvokeOnMainThread(() =>
            {
                IsExistLogData = LogsData.Count > 0;
                ShowMessageNoData = !IsExistLogData;
                ShowLoading = false;
                if (IsExistLogData)
                {
                    // The last entry is the newest; the list scrolls to it.
                    MessagingCenter.Send(new NavigationMessage() { Parameter = LogsData[LogsData.Count - 1] }, eNavigationMessage.ScrollTo.ToString());
                }
            });
        }
        #endregion

        #region Properties Binding

        public bool IsExistLogData { get { return _existData; } set { if (_existData != value) { _existData = value; PushPropertyChanged("IsExistLogData"); } } }
        public bool ShowMessageNoData { get { return _noData; } set { if (_noData != value) { _noData = value; PushPropertyChanged("ShowMessageNoData"); } } }
        public bool ShowLoading { get { return _showLoading; } set { if (_showLoading != value) { _showLoading = value; PushPropertyChanged("ShowLoading"); } } }

        public ObservableCollection<FusionSplicerLog> LogsData { get { return _logsData; } set { _logsData = value; PushPropertyChanged("LogsData"); } }

        public override BaseViewModel LanguageVM { get { return _language; } }
        #endregion

        #region Commands
        public ICommand DeleteClick { get; set; }
        public ICommand ExportClick { get; set; }
        public ICommand ItemSelected { get; set; }
        #endregion
        /// <summary>
        /// LogData, the key that the screen's export dialog uses too.
        /// </summary>
        public override eNavigationMessage ScreenKey { get { return eNavigationMessage.LogData; } }
    }
}
