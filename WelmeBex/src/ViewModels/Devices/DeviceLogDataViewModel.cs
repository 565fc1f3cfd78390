using WelmeBex.Csv;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace WelmeBex.ViewModels.Devices
{
    /// <summary>
    /// The part that the CT and FS log screens share: it lists the stored logs of one tool type,
    /// deletes them all and exports them to CSV, recording each export in the history, as
    /// LogDataViewModel does for the RS.
    /// </summary>
    public abstract class DeviceLogDataViewModel<TLog> : TemplateViewModel where TLog : class
    {
        #region Constant
        private const string FILE_NAME_CSV_FORMAT = "_{0}.csv";
        #endregion
        #region Variable
        bool _existData = false;
        bool _noData = false;

        TLog _lastest;
        ObservableCollection<TLog> _logsData = new ObservableCollection<TLog>();
        bool _showLoading = true;
        #endregion

        #region Constructor
        protected DeviceLogDataViewModel()
        {
            IsBluetoothConnectionVisible = true;
            Task.Run(async () =>
            {
                await ParseData(LoadLogs());
            });
        }

        public override string BackButtonTitle
        {
            get { return AppResources.LOG_DATA; }
        }
        #endregion

        #region Log type
        /// <summary>
        /// Every stored log of the tool type: the log tables have no tool column.
        /// </summary>
        protected abstract List<TLog> LoadLogs();

        protected abstract void DeleteLogs();

        /// <summary>
        /// The header object whose property values are the CSV column titles.
        /// </summary>
        protected abstract Object CsvHeader { get; }
        #endregion

        #region Override function in TemplateViewModel

        /// <summary>
        /// Adds a log that the tool's item has just saved to the list.
        /// </summary>
        protected void AddLog(TLog newLog)
        {
            List<TLog> data = LogsData.ToList<TLog>();
            data.Add(newLog);
            ShowLoading = true;
            ParseData(data, false);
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
        }
        string Extension { get; set; }
        string TargetId { get; set; }

        private async void ExportLog(Object value)
        {
            string fileNameExtention = value + Extension;
            NavigationMessage navigationMessage = new NavigationMessage();
            navigationMessage.DestroyFlag = false;
            // DestroyFlag false shows the loading dialog; the callback sends it again with true to
            // close it.
            MessagingCenter.Send(navigationMessage, eNavigationMessage.ShowLoadingDialog.ToString());
            await Task.Delay(500);
            await CSVManager.SharedManager.CreateDeviceLogCSV(fileNameExtention, CsvHeader, LogsData.Cast<Object>().ToArray(), (sucess, fullpath) =>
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
            // Clears every stored log of the tool type in the database, then empties the
            // on-screen list.
            DeleteLogs();
            LogsData.Clear();
            IsExistLogData = LogsData.Count > 0;
            ShowMessageNoData = !IsExistLogData;
        }
        #endregion

        #region Data

        async Task ParseData(List<TLog> datas, bool delay = true)
        {
            if (delay == true)
            {
                // Keeps the loading indicator up for a second, as the RS log does.
                await Task.Delay(1000);
            }

            ObservableCollection<TLog> private_LogsData = new ObservableCollection<TLog>();
            if (datas != null && datas.Count > 0)
            {
                foreach (TLog item in datas)
                {
                    private_LogsData.Add(item);
                }
            }

            // Swaps in the whole collection at once, so the view never binds to a half-filled
            // list.
            LogsData = private_LogsData;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (LogsData != null && LogsData.Count > 0)
                {
                    // The last entry is the newest; the list scrolls to it.
                    Lastest = LogsData[LogsData.Count - 1];
                }
                IsExistLogData = LogsData.Count > 0;
                ShowMessageNoData = !IsExistLogData;
                ShowLoading = false;
                if (IsExistLogData)
                {
                    MessagingCenter.Send(new NavigationMessage() { Parameter = Lastest }, eNavigationMessage.ScrollTo.ToString());
                }
            });
        }
        #endregion

        #region Properties Binding

        public bool IsExistLogData { get { return _existData; } set { if (_existData != value) { _existData = value; PushPropertyChanged("IsExistLogData"); } } }
        public bool ShowMessageNoData { get { return _noData; } set { if (_noData != value) { _noData = value; PushPropertyChanged("ShowMessageNoData"); } } }
        public bool ShowLoading { get { return _showLoading; } set { if (_showLoading != value) { _showLoading = value; PushPropertyChanged("ShowLoading"); } } }

        public TLog Lastest { get { return _lastest; } set { if (_lastest != value) { _lastest = value; PushPropertyChanged("Lastest"); } } }

        public ObservableCollection<TLog> LogsData { get { return _logsData; } set { _logsData = value; PushPropertyChanged("LogsData"); } }
        #endregion

        #region Commands
        public ICommand DeleteClick { get; set; }
        public ICommand ExportClick { get; set; }
        #endregion
        /// <summary>
        /// LogData, the key that the screen's export dialog uses too. LogDataCT is the message
        /// that opens the CT screen, so the destroy message must not use it.
        /// </summary>
        public override eNavigationMessage ScreenKey { get { return eNavigationMessage.LogData; } }
    }
}
