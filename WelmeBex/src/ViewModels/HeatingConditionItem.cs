/*
 * Edit buffer for one heat condition. The constructor copies title, level and completion time into
 * notifying properties, and the commands change them: popups for name, level and time, plus and
 * minus steps, and a bar tap that sets the level directly. OK writes the buffer into the same
 * HeatConditions object and inserts or updates its database row. Cancel restores only the field of
 * the last opened popup. The owner takes part through four delegate properties for add, delete,
 * update and finished.
 */
using WelmeBex.Bluetooth;
using WelmeBex.Models;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    /// <summary>
    /// Editable copy of one saved heater setting. Values are edited in the properties and written
    /// back to HeatCondition and the database only by SaveSetting.
    /// </summary>
    public class HeatingConditionItem : ScreenViewModel 
    {
        /// <summary>
        /// Hooks set by the owner. Each one passes this item, so the owner can find it in its own
        /// list.
        /// </summary>
        public delegate void AddItem(HeatingConditionItem item);
        public delegate void DeleteItem(HeatingConditionItem item);
        public delegate void UpdateDevice(HeatingConditionItem item);
        /// <summary>
        /// Invoked after OK or Cancel, once the buffer has been saved or restored.
        /// </summary>
        public delegate void UpdatedCallback();

        /// <summary>
        /// SetValue reads the condition at once, so a null condition fails here.
        /// </summary>
        public HeatingConditionItem(HeatConditions condition)
        {
            HeatCondition = condition;
            SetValue();
        }

        public AddItem AddHeatCondition { get; set; }
        public DeleteItem DeleteHeatCondition { get; set; }
        public UpdateDevice UpdateHeatCondition { get; set; }
        public UpdatedCallback UpdatedDataCallback { get; set; }

        private string _heatTitle = string.Empty;
        private uint _heatLevel;
        private uint _regularTimeComplete;
        /// <summary>
        /// EditName is the enum's first value and so the default. Cancel before any popup was
        /// opened therefore restores the title.
        /// </summary>
        private EditType _currentEdit;
        private BaseViewModel _language = new SelectHeatConditionItemTextViewModel();

        private enum EditType
        {
            EditName,
            EditLevel,
            EditTime
        }

        /// <summary>
        /// Goes through the property setters, so each value that differs from the field default
        /// raises a change notification.
        /// </summary>
        private void SetValue()
        {
            HeatTitle = HeatCondition.Title;
            HeatLevel = HeatCondition.HeatLevel;
            RegularTimeComplete = HeatCondition.RegularCompletionTime;
        }

        /// <summary>
        /// The plus, minus and heat bar commands do not check IsEventValid, while the popup, OK,
        /// Cancel and item commands do.
        /// </summary>
        public override void HandleEvents()
        {
            base.HandleEvents();

            EditNickNameTapped = new Command((obj) => {
                // Unlike the other edit commands, a non-null parameter bypasses IsEventValid.
                if(obj != null || IsEventValid())
                {
                    UpdateNickName();
                }
            });

            EditHeatLevelTapped = new Command((obj) => {
                if (IsEventValid())
                {
                    UpdateHeatLevel();
                }
            });

            EditRegularCompleteTimeTapped = new Command((obj) => {
                if (IsEventValid())
                {
                    UpdateRegularCompleteTime();
                }
            });

            // The field is restored before the owner is told the edit is finished.
            CancelTapped = new Command((obj) => {
                if (IsEventValid())
                {
                    CancelOnClick();
                    if (UpdatedDataCallback != null)
                    {
                        UpdatedDataCallback.Invoke();
                    }
                }
            });

            // The save, including any insert, completes before UpdatedDataCallback runs.
            OkTapped = new Command((obj) => {
                if (IsEventValid())
                {
                    SaveSetting();
                    if (UpdatedDataCallback != null)
                    {
                        UpdatedDataCallback.Invoke();
                    }
                }
            });

            PlusHeatLevelTapped = new Command((obj) => {
                OnUpHeatLevel();
            });

            MinusHeatLevelTapped = new Command((obj) => {
                OnDownHeatLevel();
            });

            // Only asks the owner to delete; this item does not touch the database here.
            ItemLongClicked = new Command((obj) => {
                if (IsEventValid() && DeleteHeatCondition != null)
                {
                    DeleteHeatCondition(this);
                }
               
            });

            ItemSelected = new Command((obj) => {
                // The item can be opened for update only when both the delete and update callbacks
                // are set.
                if (IsEventValid() && DeleteHeatCondition != null && UpdateHeatCondition != null)
                {
                    UpdateHeatCondition(this);
                }
            });

            // The parameter is unboxed to int, so it must be a boxed int.
            HeatBarItemClick = new Command((obj) => {
                HeatBarItemClickHandle((int)obj);
            });
        }

        /// <summary>
        /// Heat level stays within 1 to 4 through the plus and minus buttons.
        /// HeatBarItemClickHandle does not apply this range.
        /// </summary>
        private void OnDownHeatLevel()
        {
            // At the minimum the level is left as it is, so no notification is raised.
            if (HeatLevel > WriteSettingCommandID.HEAT_LEVEL_MIN_DISPLAY)
            {
                HeatLevel--;
            }
        }

        void OnUpHeatLevel()
        {
            if (HeatLevel < WriteSettingCommandID.HEAT_LEVEL_MAX_DISPLAY)
            {
                HeatLevel++;
            }
        }

        /// <summary>
        /// _currentEdit records which popup is open, so CancelOnClick restores only the field that
        /// popup changed.
        /// </summary>
        private void UpdateHeatLevel()
        {
            _currentEdit = EditType.EditLevel;
            MessagingCenter.Send<NavigationMessage>(new NavigationMessage()
            {
                Parameter = this
            }, eNavigationMessage.ShowHeatLevelPopup.ToString());
        }


        private void UpdateNickName()
        {
            _currentEdit = EditType.EditName;
            MessagingCenter.Send<NavigationMessage>(new NavigationMessage()
            {
                Parameter = this
            }, eNavigationMessage.ShowNickNamePopup.ToString());
        }

        private void UpdateRegularCompleteTime()
        {
            _currentEdit = EditType.EditTime;
            MessagingCenter.Send<NavigationMessage>(new NavigationMessage()
            {
                Parameter = this
            }, eNavigationMessage.ShowShutdownTimePopup.ToString());
        }

        void SaveSetting()
        {
            // A completion time of 0 is not stored; the last saved time is kept instead.
            if (RegularTimeComplete == 0)
            {
                RegularTimeComplete = HeatCondition.RegularCompletionTime;
            }
            // HeatConditions is a class, so these writes change the object given to the
            // constructor and are seen by anyone holding it.
            HeatCondition.HeatLevel = HeatLevel;
            HeatCondition.Title = HeatTitle;
            HeatCondition.RegularCompletionTime = RegularTimeComplete;
            // Id 0 means the condition has never been saved. It is inserted, and AddHeatCondition
            // lets the owner add this item to its list; existing rows are updated in place.
            if (HeatCondition.Id == 0)
            {
                // The row is inserted before the owner is told, so the owner's list gets the saved
                // condition.
                ValviRa.Database.AddHeatCondition(HeatCondition);
                if (AddHeatCondition != null)
                {
                    AddHeatCondition(this);
                }
            }
            else
            {
                ValviRa.Database.UpdateHeatCondition(HeatCondition);
            }
        }

        /// <summary>
        /// Only one field is restored. Changes made in an earlier popup stay in the buffer until OK
        /// or another Cancel for that field.
        /// </summary>
        void CancelOnClick()
        {
            if (_currentEdit == EditType.EditLevel)
            {
                HeatLevel = HeatCondition.HeatLevel;
            }
            else if (_currentEdit == EditType.EditTime)
            {
                RegularTimeComplete = HeatCondition.RegularCompletionTime;
            }
            else
            {
                HeatTitle = HeatCondition.Title;
            }
        }

        public ICommand ItemSelected { get; set; }
        public ICommand ItemLongClicked { get; set; }
        public ICommand EditNickNameTapped { get; set; }
        public ICommand EditRegularCompleteTimeTapped { get; set; }
        public ICommand EditHeatLevelTapped { get; set; }
        public ICommand PlusHeatLevelTapped { get; set; }
        public ICommand MinusHeatLevelTapped { get; set; }
        public ICommand OkTapped { get; set; }
        public ICommand CancelTapped { get; set; }
        public ICommand HeatBarItemClick { get; set; }

        private void HeatBarItemClickHandle(int index) {
            // Bar index is zero-based and levels start at 1; for example, index 2 gives level 3.
            HeatLevel = (uint)(1 + index);
        }

        /// <summary>
        /// Replacing this object does not run SetValue again, so the edit properties keep the
        /// earlier values until they are set.
        /// </summary>
        public HeatConditions HeatCondition{ get; set; }

        /// <summary>
        /// Assigning the same title raises no notification, and the same holds for the two setters
        /// below.
        /// </summary>
        public string HeatTitle
        {
            get
            {
                return _heatTitle;
            }
            set
            {
                if (value != _heatTitle)
                {
                    _heatTitle = value;
                    PushPropertyChanged("HeatTitle");
                }
            }
        }

        public uint HeatLevel
        {
            get
            {
                return _heatLevel;
            }
            set
            {
                if (value != _heatLevel)
                {
                    _heatLevel = value;
                    PushPropertyChanged("HeatLevel");
                }
            }
        }

        /// <summary>
        /// A value of 0 can sit in the buffer; only SaveSetting replaces it with the stored time.
        /// </summary>
        public uint RegularTimeComplete
        {
            get
            {
                return _regularTimeComplete;
            }
            set
            {
                if (value != _regularTimeComplete)
                {
                    _regularTimeComplete = value;
                    PushPropertyChanged("RegularTimeComplete");
                }
            }
        }

        /// <summary>
        /// Identifies this view model as the heat condition edit screen.
        /// </summary>
        public override eNavigationMessage ScreenKey
        {
            get
            {
                return eNavigationMessage.SelectEditHeatCondition;
            }

        }
        /// <summary>
        /// The text view model made at construction, returned on every read.
        /// </summary>
        public override BaseViewModel LanguageVM
        {
            get
            {
                return _language;
            }
        }
    }
}
