using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using System;
using System.Collections.Generic;

namespace WelmeBex.ViewModels.Devices.CT
{
    /// <summary>
    /// Shows the cleaver cut log (CleaverLog rows, with the GPS position of each cut); it deletes
    /// the log and exports it to CSV, recording each export in the history.
    /// </summary>
    public class CTLogDataViewModel : DeviceLogDataViewModel<CleaverLog>
    {
        #region Constant
        /// <summary>
        /// Event id with which CtItemModel hands over a cut log it has just saved.
        /// </summary>
        private const int NEW_LOG_EVENT_ID = 0x1111;
        #endregion
        #region Variable
        BaseViewModel _language = new CTLogDataTextViewModel();
        #endregion

        public override Constants.DeviceType DeviceType
        {
            get { return Constants.DeviceType.CT; }
        }

        protected override List<CleaverLog> LoadLogs()
        {
            return ValviRa.Database.GetCleaverLogs();
        }

        protected override void DeleteLogs()
        {
            ValviRa.Database.DeleteAllCleaverLog();
        }

        protected override Object CsvHeader
        {
            get { return new CleaverHeaderLog() { Date = "LogDate", Location = "Location", RotatePosition = "RotatePosition", HeightPosition = "HeightPosition" }; }
        }

        protected override void CharacteristicChangedHandleCT(TopItemsModel item, int eventID, int rotationPosition, int heightPosition, int countNowPostion, int eventVl, CleaverLog newLog)
        {
            base.CharacteristicChangedHandleCT(item, eventID, rotationPosition, heightPosition, countNowPostion, eventVl, newLog);
            if (eventID == NEW_LOG_EVENT_ID && newLog != null)
            {
                AddLog(newLog);
            }
        }

        public override BaseViewModel LanguageVM { get { return _language; } }
    }
}
