/*
 * Wraps one export history record as a list row, exposing formatted text for display and a
 * selection flag toggled by the row's tick command. Each toggle reports the new state to an
 * optional callback set by the owning list. Each display property returns an empty string or zero
 * when the record is null.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.ViewModels.Base;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    public class HistoryItemViewModel : ScreenViewModel
    {
        /// <summary>
        /// Set by the owner after construction, and when it is null, toggles are not reported.
        /// </summary>
        public Action<bool, HistoryItemViewModel> SelectedItemCallBack;
        private bool isShow;
        private bool isSelected;
        public ExportHistories History { get; }

        public HistoryItemViewModel(ExportHistories history)
        {
            this.History = history;
            this.isSelected = false;
            // The command's parameter is ignored, and it toggles selection the same way
            // ButtonTickClick does.
            TickClick = new Command((sender) =>
            {
                ButtonTickClick();
            });
        }

        public bool IsShow
        {
            get
            {
                return isShow;
            }
            set
            {
                isShow = value;
                PushPropertyChanged(nameof(IsShow));
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // Notifies on every set, even when the value is unchanged.
                isSelected = value;
                PushPropertyChanged(nameof(IsSelected));
            }
        }
        public ICommand TickClick { get; set; }

        public void ButtonTickClick()
        {
            IsSelected = !IsSelected;
            if (SelectedItemCallBack != null)
            {
                // The callback receives the state after the toggle, for example true when an
                // unselected row is ticked.
                SelectedItemCallBack(IsSelected, this);
            }
        }
        public double HistoryID
        {
            get
            {
                if (History == null)
                {
                    return 0;
                }
                return History.TimeStamp;
            }
        }
        public string Destination 
        {
            get
            {
                if (History == null)
                {
                    return string.Empty;
                }
                return History.Destination;
            }
        }
        public string ModelName
        {
            get
            {
                if (History == null)
                {
                    return "";
                }

                // For example, model A, nickname B and serial 1 give "A B(1)", with no space
                // before the bracket.
                return History.ModelName + " " + History.NickName + "(" + History.SerialNo + ")";
            }
        }
        public string LogsPath
        {
            get
            {
                if (History == null)
                {
                    return "";
                }
                // The localized prefix is for display only, and file operations use
                // History.LogsPath directly.
                return AppResources.HISTORY_LOCATION + " " + History.LogsPath;
            }
        }

        public override eNavigationMessage ScreenKey
        {
            get
            {
                return eNavigationMessage.ShowHistoriesScreen;
            }
        }
    }
}
