/*
 * Supplies the fusion splicer parts of the shared log screen. It provides the database read and
 * delete for splice logs, the CSV header and the event id that adds a log as soon as it is saved,
 * all called by the base class. It also adds a selection command that sends the tapped log to the
 * detail screen.
 */
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace WelmeBex.ViewModels.Devices.FS
{
    /// <summary>
    /// Shows the splice log (FusionSplicerLog rows) and opens the detail of a log; it deletes the
    /// log and exports it to CSV, recording each export in the history.
    /// </summary>
    public class FSLogDataViewModel : DeviceLogDataViewModel<FusionSplicerLog>
    {
        #region Constant
        /// <summary>
        /// Event id with which FsItemModel hands over a splice log it has just saved.
        /// </summary>
        private const int NEW_LOG_EVENT_ID = 3;
        #endregion
        #region Variable
        /// <summary>
        /// Returned by LanguageVM. It is set by a field initializer, so it exists before the base
        /// constructor runs.
        /// </summary>
        BaseViewModel _language = new FSLogDataTextViewModel();
        #endregion

        public override Constants.DeviceType DeviceType
        {
            get { return Constants.DeviceType.FS; }
        }

        /// <summary>
        /// Called from the base constructor on a background task, and its result goes through the
        /// one-second loading delay.
        /// </summary>
        protected override List<FusionSplicerLog> LoadLogs()
        {
            return ValviRa.Database.GetFusionSplicerLogs();
        }

        protected override void DeleteLogs()
        {
            ValviRa.Database.DeleteAllFusionSplicerLog();
        }

        /// <summary>
        /// A new header object is built on each read. Its property values become the CSV titles;
        /// for example, OffsetCore is written as the column title OffsetCoreFINISH.
        /// </summary>
        protected override Object CsvHeader
        {
            get { return new FusionHeaderLog() { Date = "LogDate", Mode = "ModeTitle", Memo = "Comment", Latitude = "Latitude", Longitude = "Longitude", FiberAngle = "FiberAngle", OffsetCore = "OffsetCoreFINISH", Loss = "Loss", CleaveLeft = "CleaveLeft", CleaveRight = "CleaveRight", Gap = "Gap", OffseClad = "OffseCladFINISH", Error = "ErrorIndiv" }; }
        }

        /// <summary>
        /// The base handler runs first. Only event 3 with a non-null log appends the log, through
        /// AddLog, which rebuilds the list without the loading delay.
        /// </summary>
        protected override void CharacteristicChangedHandleFS(TopItemsModel item, int eventID, int eventVlOne, int eventVlTwo, FusionSplicerLog newLog)
        {
            base.CharacteristicChangedHandleFS(item, eventID, eventVlOne, eventVlTwo, newLog);
            if (eventID == NEW_LOG_EVENT_ID && newLog != null)
            {
                AddLog(newLog);
            }
        }

        /// <summary>
        /// The base call sets up the delete and export commands before the selection command is
        /// added here.
        /// </summary>
        public override void HandleEvents()
        {
            base.HandleEvents();
            ItemSelected = new Command((obj) =>
            {
                // Any parameter that is not a splice log, null included, is ignored.
                if (IsEventValid() && obj is FusionSplicerLog)
                {
                    MessagingCenter.Send(new NavigationMessage() { Parameter = obj }, eNavigationMessage.ShowFSLogDetailScreen.ToString());
                }
            });
        }

        public override BaseViewModel LanguageVM { get { return _language; } }

        public ICommand ItemSelected { get; set; }
    }
}
