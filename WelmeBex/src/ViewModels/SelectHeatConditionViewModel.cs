/*
 * Backs the screen that lists stored heating conditions and applies one to the selected device.
 * ViewDidAppeare fills the list from the database. New entries are pushed through a create screen
 * or dialog and added back through a callback. Deletes go through a confirmation message whose
 * callback removes the item from both the database and the list, with SelectedItem shared between
 * these flows. Choosing an item writes its heat level and then its completion time to the device
 * over BLE, and the outcome is reported through alert messages.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using WelmeBex.Localize;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelmeBex.Bluetooth;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;
using WelmeBex.Localize.Resource;
using WelmeBex.Database;

namespace WelmeBex.ViewModels
{
    public class SelectHeatConditionViewModel : TemplateViewModel
    {
        /// <summary>
        /// Upper bound on list size; UpdateState disables adding once the list holds 100 items.
        /// </summary>
        private const int MAX_ITEM = 100;
        private bool _showNoData;
        private bool _showData;
        private bool _isAddNewEnable;

        /// <summary>
        /// UpdateDevice sets this to false whenever a device is selected, after which
        /// HeatConditionSelected ignores taps.
        /// </summary>
        public bool IsEnable = true;
        /// <summary>
        /// Typed as BaseViewModel but cast back to SelectHeatConditionTextViewModel in
        /// HeaderTextSection1.
        /// </summary>
        private BaseViewModel _language = new SelectHeatConditionTextViewModel();
		private ObservableCollection<HeatingConditionItem> _heatConditions = new ObservableCollection<HeatingConditionItem>();
        private bool _showLoading = true;
        private bool _isAddNewVisible = true;

        public SelectHeatConditionViewModel()
        {
        }

        public override string BackButtonTitle
        {
            get
            {
                return AppResources.SELECT_EDIT_HEAT_CONDITION;
            }
        }

        public override void HandleEvents()
        {
            base.HandleEvents();

            AddNewTapped = new Command((obj) => {
                // When IsNotShowOptionCreation is false the command runs without calling
                // IsEventValid; only the programmatic path that sets the flag is gated by
                // IsEventValid.
                if (!IsNotShowOptionCreation || IsEventValid())
                    AddNewHeatingCondition();
            });
        }

        void DeleteHeatCondition(HeatingConditionItem item)
        {
            // SelectedItem must be set before the message is sent, because the confirmation
            // callback reads it and ignores its own argument.
            SelectedItem = item;
            MessagingCenter.Send(new NavigationMessage
            {
                CallBack = DeleteSelectedItem
            }, eNavigationMessage.DeleteHeatCondition.ToString());
            
        }

        HeatingConditionItem SelectedItem
        {
            get; set;
        }

        void DeleteSelectedItem(object delete)
        {
            // Deletes from the database first, then from the bound list, then recomputes the empty
            // and limit flags before clearing the selection.
            ValviRa.Database.DeleteHeatCondition(SelectedItem.HeatCondition);
            HeatConditions.Remove(SelectedItem);
            UpdateState();
            SelectedItem = null;
        }

        /// <summary>
        /// Ignored while IsEnable is false; otherwise it remembers the item and applies it to the
        /// device.
        /// </summary>
        void HeatConditionSelected(HeatingConditionItem item)
        {
            if (!IsEnable)
                return;
            SelectedItem = item;
            UpdateDevice();


        }

        async Task AddNewHeatingCondition()
        {
            // Each new item starts with the model's default heat level and completion time and an
            // empty title.
            var item = new HeatingConditionItem(new HeatConditions()
            {
                HeatLevel = WelmeBex.Models.HeatConditions.DEFAULT_HEAT_LEVEL,
                RegularCompletionTime = WelmeBex.Models.HeatConditions.DEFAULT_REGULAR_COMPLETE_TIME,
                Title = ""
            });
            item.DeleteHeatCondition = DeleteHeatCondition;
            item.UpdateHeatCondition = HeatConditionSelected;
            // New items also get AddHeatCondition; when invoked, it inserts the item at the top of
            // the list and refreshes state.
            item.AddHeatCondition = AddHeatCondition;
            // The flag is consumed here. A request from RequestShowCreateHeatingCondition opens
            // the dialog variant once and resets the flag, while any other tap opens the full
            // create screen.
            if (IsNotShowOptionCreation)
            {
                IsNotShowOptionCreation = false;
                MessagingCenter.Send(new NavigationMessage
                {
                    Parameter = item
                }, eNavigationMessage.ShowCreateHeatingConditionDialog.ToString());
            }
            else
            {
                MessagingCenter.Send(new NavigationMessage
                {
                    Parameter = item
                }, eNavigationMessage.ShowCreateHeatingCondition.ToString());
            }

        }

        void AddHeatCondition(HeatingConditionItem item)
        {
            HeatConditions.Insert(0, item);
            UpdateState();
        }

        public void ViewDidAppeare()
        {
            LoadDataFromDB();
        }

        async Task LoadDataFromDB()
        {
            // Shows the spinner and hides both the list and the empty message for a fixed
            // one-second delay before the database read.
            ShowLoading = true;
            ShowData = false;
            ShowMessageNoData = false;
            await Task.Delay(1000);

            var data = ValviRa.Database.GetHeatConditions();
            // The list is cleared before the null check, so a null result leaves an empty list,
            // which UpdateState turns into the no-data message.
            HeatConditions.Clear();
            if (data != null)
            {

                foreach (var heatCondition in data)
                {
                    ShowData = true;
                    var item = new HeatingConditionItem(heatCondition);
                    item.DeleteHeatCondition = DeleteHeatCondition;
                    item.UpdateHeatCondition = HeatConditionSelected;
                    // Inserting at index 0 reverses the database order: rows A, B, C appear as C,
                    // B, A.
                    HeatConditions.Insert(0, item);
                }
            }

            UpdateState();
            ShowLoading = false;
        }
        void UpdateState()
        {
            // For example, 0 items shows the no-data message and allows adding, while 100 items
            // shows the list and disables adding.
            ShowData = HeatConditions.Count > 0;
            ShowMessageNoData = !ShowData;
            IsAddNewEnable = HeatConditions.Count < MAX_ITEM;
        }

        public override string HeaderTextSection1
        {
            get
            {
                if (DeviceSelected == null)
                {
                    // Without a device the header shows the screen title and section 2 is blank;
                    // with a device, both use the base template's headers.
                    return ((SelectHeatConditionTextViewModel)_language).Title;
                }
				return base.HeaderTextSection1;
            }
        }

        public override string HeaderTextSection2
        {
            get
            {
                if (DeviceSelected == null)
                    return "";
                return base.HeaderTextSection2;
            }
        }

        public bool ShowMessageNoData
        {
            get { return _showNoData; }
            set
            {
                if (_showNoData != value)
                {
                    _showNoData = value;
                    PushPropertyChanged("ShowMessageNoData");
                }
            }
        }

        public bool ShowData
        {
            get { return _showData; }
            set
            {
                if (_showData != value)
                {
                    _showData = value;
                    PushPropertyChanged("ShowData");
                }
            }
        }

        public bool ShowLoading
        {
            get { return _showLoading; }
            set
            {
                if (_showLoading != value)
                {
                    _showLoading = value;
                    PushPropertyChanged("ShowLoading");
                }
            }
        }

        public ObservableCollection<HeatingConditionItem> HeatConditions
        {
            get
            {
                return _heatConditions; 
            }
            set
            {
                _heatConditions = value;
                // Unlike the other setters, this one notifies even when the same collection is
                // assigned.
                PushPropertyChanged("HeatConditions");
            }
        }

        public void UpdateDevice()
        {
            if (DeviceSelected != null)
            {
                IsEnable = false;
                // Writes are attempted only in the Discovered state; any other state reports
                // failure straight away.
                if (DeviceSelected.ConnectionState == BLEState.Discovered)
                {
                    var ribbon = (DeviceSelected as RsItemModel).GetRibbonModel();
                    // The stored heat level is shifted down by one before writing; for example,
                    // level 3 is sent as 2.
                    int level = (int)SelectedItem.HeatLevel - 1;
                    RsCommandApi.ShareInstance.WriteHeatLevel(ribbon, level, (res) =>
                    {
                        if (res.Status == BLEResponseStatus.Success)
                        {
                            // The completion time is written only after the heat level write
                            // succeeds, so a failed first write skips the second.
                            RsCommandApi.ShareInstance.WriteRegularCompletionTime(ribbon, (int)SelectedItem.RegularTimeComplete, (res1) =>
                            {
								// Device info is saved and success (Flag true) reported only when
								// both writes succeed; every failure path sends Flag false.
								if (res1.Status == BLEResponseStatus.Success)
								{
									(DeviceSelected).SaveDeviceInfo();
									MessagingCenter.Send(new NavigationMessage { Flag = true },
										eNavigationMessage.ShowAlertDialog.ToString());
								}
								else
								{
									MessagingCenter.Send(new NavigationMessage { Flag = false },
										eNavigationMessage.ShowAlertDialog.ToString());
								}
                            });
                        }
                        else
                        {
                            MessagingCenter.Send(new NavigationMessage { Flag = false },
                                eNavigationMessage.ShowAlertDialog.ToString());
                        }
                    
                    });
                   

                }
                else
                {
                    MessagingCenter.Send(new NavigationMessage { Flag = false },
                                eNavigationMessage.ShowAlertDialog.ToString());
                }
            }
            else
            {
                // With no device selected, nothing is written and the select-device screen is
                // requested instead.
                MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowSelectDevice.ToString());
            }
        }

        public override BaseViewModel LanguageVM
        {
            get
            {
                return _language;
            }
        }

        public override eNavigationMessage ScreenKey
        {
            get
            {
                return eNavigationMessage.SelectEditHeatCondition;
            }
        }

        public bool IsAddNewEnable
        {
            get { return _isAddNewEnable; }
            set
            {
                if (_isAddNewEnable != value)
                {
                    _isAddNewEnable = value;
                    PushPropertyChanged("IsAddNewEnable");
                }
            }
        }

		public bool IsShowNewDialog
		{
			get;
			set;
		}

        public bool IsAddNewVisible
        {
            get { return _isAddNewVisible; }
            set
            {
                if (_isAddNewVisible != value)
                {
                    _isAddNewVisible = value;
                    PushPropertyChanged("IsAddNewVisible");
                }
            }
        }

        public ICommand ItemLongSelected
        {
            get;
            set;
        }

        public ICommand ItemSelected
        {
            get;
            set;
        }
        public ICommand AddNewTapped
        {
            get;
            set;
        }
        private bool IsNotShowOptionCreation
        {
            get;
            set;
        }

        public override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            // The handler unsubscribes itself on its first message, so it fires at most once per
            // SubscribeToMessages call.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CreateHeatingConditionAppearing.ToString(), (obj) =>
            {
                MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CreateHeatingConditionAppearing.ToString());
                // IsShowNewDialog acts as a one-shot request and is cleared before the dialog is
                // requested.
                if (IsShowNewDialog)
                {
                    IsShowNewDialog = false;
					RequestShowCreateHeatingCondition(true);
                }
            }, null);
        }

        async Task RequestShowCreateHeatingCondition(bool isDelay)
        {
            // The optional one-second delay runs before the flag is set.
            if (isDelay)
                await Task.Delay(1000);
            // Setting the flag routes the command to the dialog variant and makes it require
            // IsEventValid.
            IsNotShowOptionCreation = true;
			AddNewTapped.Execute(null);
        }

        public override void UnSubscribeToMessages()
        {
            base.UnSubscribeToMessages();
            // This also removes the appearing subscription if it never fired.
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CreateHeatingConditionAppearing.ToString());
        }

    }
}
