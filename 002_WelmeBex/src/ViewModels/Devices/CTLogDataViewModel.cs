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

namespace WelmeBex.ViewModels.Devices.CT
{
    /// <summary>
    /// Shows the cleaver cut log (CleaverLog rows, with the GPS position of each cut); it deletes
    /// the log and exports it to CSV, recording each export in the history.
    /// </summary>
    public class CTLogDataViewModel : TemplateViewModel
    {
        #region Constant
        private const string FILE_NAME_CSV_FORMAT = "_{0}.csv";
        /// <summary>
        /// Event id with which CtItemModel hands over a cut log it has just saved.
        /// </summary>
        private const int NEW_LOG_EVENT_ID = 0x1111;
        #endregion
        #region Variable
        bool _existData = false;
        bool _noData = false;

        CleaverLog _lastest;
        BaseViewModel _language = new CTLogDataTextViewModel();
        ObservableCollection<CleaverLog> _logsData = new ObservableCollection<CleaverLog>();
        bool _showLoading = true;
        #endregion

        #region Constructor
        /// <summary>
        /// The log table has no cleaver column, so every stored cut is listed.
        /// </summary>
        public CTLogDataViewModel()
        {
            IsBluetoothConnectionVisible = true;
            Task.Run(async () =>
            {
                await ParseData(ValviRa.Database.GetCleaverLogs());
            });
        }

        public override string BackButtonTitle
        {
            get { return AppResources.LOG_DATA; }
        }

        public override Constants.DeviceType DeviceType
        {
            get { return Constants.DeviceType.CT; }
        }
        #endregion

        #region Override function in TemplateViewModel

        protected override void CharacteristicChangedHandleCT(TopItemsModel item, int eventID, int rotationPosition, int heightPosition, int countNowPostion, int eventVl, CleaverLog newLog)
        {
            base.CharacteristicChangedHandleCT(item, eventID, rotationPosition, heightPosition, countNowPostion, eventVl, newLog);
            if (eventID == NEW_LOG_EVENT_ID && newLog != null)
            {
                List<CleaverLog> data = LogsData.ToList<CleaverLog>();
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
        }
        string Extension { get; set; }
        string TargetId { get; set; }

        private async void ExportLog(Object value)
        {
            string fileNameExtention = value + Extension;
            CleaverHeaderLog header = new CleaverHeaderLog() { Date = "LogDate", Location = "Location", RotatePosition = "RotatePosition", HeightPosition = "HeightPosition" };
            NavigationMessage navigationMessage = new NavigationMessage();
            navigationMessage.DestroyFlag = false;
            // DestroyFlag false shows the loading dialog; the callback sends it again with true to
            // close it.
            MessagingCenter.Send(navigationMessage, eNavigationMessage.ShowLoadingDialog.ToString());
            await Task.Delay(500);
            await CSVManager.SharedManager.CreateDeviceLogCSV(fileNameExtention, header, LogsData.ToArray<CleaverLog>(), (sucess, fullpath) =>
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
            // Clears every stored cut log in the database, then empties the on-screen list.
            ValviRa.Database.DeleteAllCleaverLog();
            LogsData.Clear();
            IsExistLogData = LogsData.Count > 0;
            ShowMessageNoData = !IsExistLogData;
        }
        #endregion

        #region Data

        async Task ParseData(List<CleaverLog> datas, bool delay = true)
        {
            if (delay == true)
            {
                // Keeps the loading indicator up for a second, as the RS log does.
                await Task.Delay(1000);
            }

            ObservableCollection<CleaverLog> private_LogsData = new ObservableCollection<CleaverLog>();
            if (datas != null && datas.Count > 0)
            {
                foreach (CleaverLog item in datas)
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

        public CleaverLog Lastest { get { return _lastest; } set { if (_lastest != value) { _lastest = value; PushPropertyChanged("Lastest"); } } }

        public ObservableCollection<CleaverLog> LogsData { get { return _logsData; } set { _logsData = value; PushPropertyChanged("LogsData"); } }

        public override BaseViewModel LanguageVM { get { return _language; } }
        #endregion

        #region Commands
        public ICommand DeleteClick { get; set; }
        public ICommand ExportClick { get; set; }
        #endregion
        /// <summary>
        /// LogData, the key that the screen's export dialog uses too. LogDataCT is the message
        /// that opens this screen, so the destroy message must not use it.
        /// </summary>
        public override eNavigationMessage ScreenKey { get { return eNavigationMessage.LogData; } }
    }
}
