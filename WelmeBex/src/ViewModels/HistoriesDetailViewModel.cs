/*
 * Drives the export history screen by loading saved export records from the database into a
 * bindable list of row view models. A long press on a row enters a selection mode, and when the
 * matching navigation messages arrive, the selected rows are deleted or their log files are
 * shared. Loading starts in the constructor after a one-second delay, so Histories is null until
 * then and ShowLoading stays true. SetEnable runs after every load or deletion and keeps the
 * delete-all flag, the no-data message and the selection icons in step with the list's size.
 * Deleting everything goes through a confirmation message, and its callback does the actual
 * removal.
 */
using WelmeBex.Database;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using WelmeBex.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    public class HistoriesDetailViewModel : ScreenViewModel
    {
        /// <summary>
        /// Backing field for Histories, also used directly to add and remove rows, since
        /// ObservableCollection raises its own change events for those.
        /// </summary>
        private ObservableCollection<HistoryItemViewModel> histories;
        private bool _noData;
        private bool _isEnableDeleteAll;
        private BaseViewModel language = new HistoriesTextViewModel();
        private bool _showLoading = true;

        public ObservableCollection<HistoryItemViewModel> Histories
        {
            get
            {
                return histories;
            }
            set
            {
                histories = value;
                // Notifies on every assignment, even with the same reference, so the reassignment
                // in RemoveSelectedItems still raises a change.
                PushPropertyChanged(nameof(Histories));
            }
        }

        public ICommand ItemClicked { get; set; }
        public ICommand ItemLongClickedHandle { get; set; }

        /// <summary>
        /// Init viewmodel
        /// </summary>
        public HistoriesDetailViewModel()
        {            
            // Not awaited, so the constructor returns at once and the list appears only after the
            // delayed load finishes.
            LoadDataFromDataBase();
        }

        public override string BackButtonTitle { get { return AppResources.HISTORY; } }
        public override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            // The message payload is ignored, and the handler acts on whichever rows are currently
            // selected.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.DeleteHistoryItems.ToString(), (navigationMessage) =>
            {
                RemoveSelectedItems();
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShareHistoryItems.ToString(), (navigationMessage) =>
            {
                SharingSelectedItems();
            });
        }
        public override void UnSubscribeToMessages()
        {
            base.UnSubscribeToMessages();
            // Uses the same keys as SubscribeToMessages so that no handler stays attached to this
            // instance.
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.DeleteHistoryItems.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShareHistoryItems.ToString());
        }

        public override BaseViewModel LanguageVM { get { return language; } }
        public override eNavigationMessage ScreenKey { get { return eNavigationMessage.HistoriesScreen; } }
        #region Setup screen

        /// <summary>
        /// Remove selected items
        /// </summary>
        private void RemoveSelectedItems()
        {
            // Selected rows are gathered first because removing from Histories while enumerating
            // it would throw InvalidOperationException.
            var Items = new List<HistoryItemViewModel>();
            if (Histories != null)
            {
                foreach (HistoryItemViewModel item in Histories)
                {
                    if (item.IsSelected)
                    {
                        Items.Add(item);
                    }
                }

                foreach (HistoryItemViewModel item in Items)
                {
                    // Each row is deleted from the database just before it leaves the list, so the
                    // two stay in step row by row.
                    ValviRa.Database.DeleteExportHistory(item.History);
                    histories.Remove(item);
                    Histories = histories;
                }
                // If this removal emptied the list, SetEnable also hides the delete and share
                // icons, which leaves selection mode.
                SetEnable();
            }
        }

        /// <summary>
        /// Share
        /// </summary>
        private void SharingSelectedItems()
        {
            var logPaths = new List<string>();
            foreach (HistoryItemViewModel item in Histories)
            {
                if (item.IsSelected)
                {
                    // Uses the raw path from the record, not the item's LogsPath property, which
                    // carries a display prefix.
                    logPaths.Add(item.History.LogsPath);
                }
            }

            // The recipient and subject come from stored preferences and fall back to an empty
            // string when unset.
            var to = DependencyService.Get<ISharePreference>().GetValue("email_address", "");
            var subject = DependencyService.Get<ISharePreference>().GetValue("email_subject", "");
            DependencyService.Get<INativeApp>().ShareFiles(logPaths, null, to, subject);
        }

        private async Task LoadDataFromDataBase()
        {
            // The wait happens before any database access, and ShowLoading stays true throughout
            // it.
            await Task.Delay(1000);
            var exportHistories = ValviRa.Database.GetExportHistories();
            // A new collection is assigned before filling it, so the binding gets one Histories
            // change and then each Add raises its own collection change.
            Histories = new ObservableCollection<HistoryItemViewModel>();
            foreach (var exportHistory in exportHistories)
            {
                var viewModel = new HistoryItemViewModel(exportHistory);
                viewModel.IsSelected = false;
                viewModel.IsShow = false;
                // Every row starts unselected with its tick hidden, and selection mode turns the
                // ticks on later.
                viewModel.SelectedItemCallBack = SelectItemCallBack;
                histories.Add(viewModel);
            }
            ShowLoading = false;
            SetEnable();
        }

        private void SelectItemCallBack(bool isSelected, HistoryItemViewModel item)
        {
        }

        /// <summary>
        /// Handle when touch on RemoveButton
        /// </summary>
        private void RemoveMenuItemsHandle()
        {
            ShowItemClick(false);
            foreach (HistoryItemViewModel item in Histories)
            {
                item.IsSelected = false;
            }
        }

        public override void HandleEvents()
        {
            base.HandleEvents();
            DeleteHistoriesClick = new Command(() =>
            {
                // Delete all is ignored while the list is empty, because IsEnableDeleteAll is
                // false then.
                if (IsEventValid() && IsEnableDeleteAll)
                {
                    var navigationMessage = new NavigationMessage();
                    // The confirmation is shown by whoever receives the message, and the answer
                    // comes back through HandleDialogCallBack.
                    navigationMessage.CallBack = HandleDialogCallBack;

                    MessagingCenter.Send<NavigationMessage>(navigationMessage, eNavigationMessage.DeleteAllHistories.ToString());
                }
            });

            ItemClicked = new Command((obj) =>
            {
                if (IsEventValid())
                {
                    // The command parameter is expected to be the row's HistoryItemViewModel, and
                    // the file opened is the record's raw log path.
                    string logsPath = (obj as HistoryItemViewModel).History.LogsPath;
                    DependencyService.Get<INativeApp>().OpenFile(logsPath, null);
                }

            });

            ItemLongClickedHandle = new Command((sender) =>
            {
                    // A long press only enters selection mode, so further long presses are ignored
                    // while the delete icon is shown. The sender is the row's position as an int.
                    if (!IsShowDeleteIcon)
                    {
                        int selectedPos = (int)sender;
                        HandleItemLongClick(selectedPos);
                    }
            });
        }


        private void ShowItemClick(bool isShow)
        {
            foreach (HistoryItemViewModel item in Histories)
            {
                item.IsShow = isShow;
            }
        }

        private void SetSelectedItem(int selectedPos)
        {
            // Only the upper bound is checked, so for example position 3 in a list of 3 rows is
            // skipped.
            if (Histories != null && selectedPos < histories.Count)
            {
                // Toggles the row's selection through the same path as tapping its tick.
                histories[selectedPos].ButtonTickClick();
            }
        }

        public override bool IsShowSettingIcon
        {
            get { return false; }
        }

        private void HandleItemLongClick(int selectedPos)
        {
            // Turns on selection mode: both action icons appear, the pressed row is toggled and
            // every row shows its tick.
            IsShowShareIcon = true;
            IsShowDeleteIcon = true;
            SetSelectedItem(selectedPos);
            ShowItemClick(true);
        }


        private void HandleDialogCallBack(object isDelete)
        {   
            // The answer arrives as an object, and anything other than a boolean true, including
            // null, leaves the histories untouched.
            if ((isDelete is bool) && (bool)isDelete)
            {                
                ValviRa.Database.DeleteAllExportHistory();

                //Remove item from list
                if (Histories != null)
                {
                    // Clearing in place, rather than replacing the collection, lets the bound list
                    // see the removal through the collection's own change event.
                    Histories.Clear();
                }                
                SetEnable();
            }
        }

        /// <summary>
        /// Count selected item
        /// </summary>
        public int SelectedItemCount
        {
            get
            {
                // Recomputed on each read by scanning every row, and no change notification is
                // raised for it.
                int itemCount = 0;
                foreach (HistoryItemViewModel item in Histories)
                {
                    if (item.IsSelected)
                    {
                        itemCount++;
                    }
                }
                return itemCount;
            }
        }

        //Size of  RowHeight
        public int RowHeight
        {
            // Constant row height for every row in the list.
            get { return 65; }
        }

        public ICommand DeleteHistoriesClick { get; set; }

        public bool ShowMessageNoData
        {
            get { return _noData; }
            set
            {
                // Notifies only on an actual change, unlike Histories.
                if (_noData != value)
                {
                    _noData = value;
                    this.PushPropertyChanged("ShowMessageNoData");
                }
            }
        }
        
        public bool ShowLoading
        {
            get { return _showLoading; }
            set {
                if (_showLoading != value)
                {
                    _showLoading = value;
                    this.PushPropertyChanged("ShowLoading");
                }            
            }
        }

        private void SetEnable()
        {
            // For example, after deleting the last two of two rows Count is 0, so delete-all is
            // disabled, the no-data message shows and both selection icons are hidden.
            IsEnableDeleteAll = Histories != null && Histories.Count > 0;
            ShowMessageNoData = !IsEnableDeleteAll;
            if (!IsEnableDeleteAll)
            {
                IsShowDeleteIcon = false;
                IsShowShareIcon = false;
            }
        }
        public bool IsEnableDeleteAll
        {
            get { return _isEnableDeleteAll; }
            set
            {
                if (_isEnableDeleteAll != value)
                {
                    _isEnableDeleteAll = value;
                    this.PushPropertyChanged("IsEnableDeleteAll");
                }
            }
        }
        #endregion
    }
}
