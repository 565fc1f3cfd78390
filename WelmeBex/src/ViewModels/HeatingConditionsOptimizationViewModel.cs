/*
 * Drives a step-by-step wizard for choosing heating conditions. The _step counter decides what
 * InitByStep loads: ribbon-type options at step 0, fiber-count options at step 1, and only a
 * pattern index at steps 2 and 3. Each list tap or Next advances the step and rebinds. In a
 * four-option grid, picking the same option twice in a row, or picking more than five times, sends
 * a message to show the preset popup; any other pick shows the result popup with a temperature
 * level derived from the step-0 answer. Yes and No act on whichever popup _isShowResult marks as
 * showing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using WelmeBex.Bluetooth;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using Menu = WelmeBex.Models.Menu;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;


namespace WelmeBex.ViewModels
{
    public class HeatingConditionsOptimizationViewModel : BaseScreenViewModel
    {
        /// <summary>
        /// Source of every localized string this view model shows; LanguageVM also returns it.
        /// </summary>
        HeatingConditionsOptimizationTextViewModel _language = new HeatingConditionsOptimizationTextViewModel();
        /// <summary>
        /// Answers recorded by ItemClickedHandle, chosen by the tapped menu's tag; only the step-0
        /// answer feeds the temperature level.
        /// </summary>
        private Menu _stepOneResult;
        private Menu _stepTwoResult;
        /// <summary>
        /// The last two grid picks, compared by Index to detect a repeated choice.
        /// </summary>
        private Menu _stepFourPreviousSeleced;
        private Menu _stepFourCurrentSelected;
        /// <summary>
        /// Only ever incremented, so once five picks have been made every further grid pick goes to
        /// the preset popup.
        /// </summary>
        private int _selectCount;
        /// <summary>
        /// True while the result popup is the current one; the Yes and No handlers branch on it.
        /// </summary>
        private bool _isShowResult;

        /// <summary>
        /// Wizard position. Steps 0 and 1 fill the list, steps 2 and 3 set a pattern index, and
        /// step 5 swaps the list for buttons; it advances by one per list tap or Next and stops at
        /// 5.
        /// </summary>
        private int _step = 0;
        private int _rowHeight;

        private ObservableCollection<Menu> _menuItems = new ObservableCollection<Menu>();
        private ObservableCollection<Menu> _gridItems = new ObservableCollection<Menu>();
        private int _selectedPatternIndex;
        private string _pattern2;
        private bool _isOptimized;


        public HeatingConditionsOptimizationViewModel() : base()
        {
            IsBluetoothConnectionVisible = true;
            // With _step still 0, this loads the ribbon-type list.
            InitByStep();
            InitGridView();
        }

        public override string BackButtonTitle
        {
            get { return AppResources.HEATING_CONDITION_OPTIMIZATION; }
        }

        private void InitGridView()
        {
            ObservableCollection<Menu> source = new ObservableCollection<Menu>();
            source.Add(new Menu() { Index = 0, Content = _language.OPTION_A, ContentAlignment = TextAlignment.Start });
            source.Add(new Menu() { Index = 1, Content = _language.OPTION_B, ContentAlignment = TextAlignment.Start });
            source.Add(new Menu() { Index = 2, Content = _language.OPTION_C, ContentAlignment = TextAlignment.Start });
            source.Add(new Menu() { Index = 3, Content = _language.OPTION_D, ContentAlignment = TextAlignment.Start });
            GridItems = source;
        }

        private void InitByStep()
        {
            if (_step == 0)
            {
                // Row height and image size are set together for the step-0 rows, which are the
                // only ones that carry images.
                ListRowHeight = 83; int imageWidth = 49; int imageHeight = 49;
                Thickness imageThickness = new Thickness(15, 0, 14, 0);

                // Pattern 0 is used for the list steps; steps 2 and 3 switch to patterns 1 and 2.
                SelectedPatternIndex = 0;
                // Cleared so each step replaces, rather than appends to, the MenuItems collection
                // the view is bound to.
                _menuItems.Clear();
                _menuItems.Add(new Menu()
                {
                    Index = 0,
                    Tag = MenuTag.RibbonType,
                    Content = _language.RIBBON_NORMAL_THICKNESS,
                    ContentAlignment = TextAlignment.Start,
                    Image = "img_fiber",
                    ImageWidth = imageWidth,
                    ImageHeight = imageHeight,
                    ImageMargin = imageThickness
                });

                _menuItems.Add(new Menu()
                {
                    Index = 1,
                    Tag = MenuTag.RibbonType,
                    Content = _language.RIBBON_THIN,
                    ContentAlignment = TextAlignment.Start,
                    Image = "img_fiber",
                    ImageWidth = imageWidth,
                    ImageHeight = imageHeight,
                    ImageMargin = imageThickness
                });
                _menuItems.Add(new Menu()
                {
                    Index = 2,
                    Tag = MenuTag.RibbonType,
                    Content = _language.RIBBON_SWR,
                    ContentAlignment = TextAlignment.Start,
                    Image = "img_fiber",
                    ImageWidth = imageWidth,
                    ImageHeight = imageHeight,
                    ImageMargin = imageThickness
                });
                // The last ribbon option has no image and is centred.
                _menuItems.Add(new Menu()
                {
                    Index = 3,
                    Tag = MenuTag.RibbonType,
                    Content = _language.ORTHER_NOT_SURE,
                    ContentAlignment = TextAlignment.Center
                });
            }
            else if (_step == 1)
            {
                ListRowHeight = 60;
                SelectedPatternIndex = 0;
                _menuItems.Clear();
                _menuItems.Add(new Menu()
                {
                    Index = 0,
                    Tag = MenuTag.FibberNumber,
                    Content = _language.FIBBER_ONE_TO_FOURE,
                    ContentAlignment = TextAlignment.Start
                });
                _menuItems.Add(new Menu()
                {
                    Index = 1,
                    Tag = MenuTag.FibberNumber,
                    Content = _language.FIBBER_FIVE_TO_EIGHT,
                    ContentAlignment = TextAlignment.Start
                });
                _menuItems.Add(new Menu()
                {
                    Index = 2,
                    Tag = MenuTag.FibberNumber,
                    Content = _language.FIBBER_NINE_TO_TWELVE,
                    ContentAlignment = TextAlignment.Start
                });
                _menuItems.Add(new Menu()
                {
                    Index = 3,
                    Tag = MenuTag.FibberNumber,
                    Content = _language.FIBBER_NOT_SURE,
                    ContentAlignment = TextAlignment.Start
                });
            }
            else if (_step == 2)
            {
                // Steps 2 and 3 leave the previous menu items in place and change only the pattern
                // index.
                SelectedPatternIndex = 1;
            }
            else if (_step == 3)
            {
                SelectedPatternIndex = 2;
            }
        }

        /// <summary>
        /// Centres an image vertically in a step-0 row: row 83 and image 49 give (83-49)/2 = 17 top
        /// and bottom. Other steps get zero margins, and integer division drops the remainder of
        /// odd gaps.
        /// </summary>
        private Thickness GetImageThickness(int step, int rowHeight, int imageSize)
        {
            Thickness ReturnValue = new Thickness(0, 0, 0, 0);
            if (step == 0)
            {
                ReturnValue = new Thickness(15, (double)((rowHeight - imageSize) / 2), 25, (double)((rowHeight - imageSize) / 2));
            }
            return ReturnValue;
        }

        #region Events

        public override void HandleEvents()
        {
            base.HandleEvents();

            ItemClicked = new Command(obj => { ItemClickedHandle(obj); });
            NextClick = new Command(() => { NextClickHandle(); });
            // The grid passes the tapped Menu as the command parameter.
            GridItemsClick = new Command(obj => { GridItemsClickHandle((Menu)obj); });
            ContinueOptimizationClick = new Command(() => { ButtonStopOptimizationHandle(); });
            StopOptimizationClick = new Command(() => { ButtonStopOptimizationHandle(); });
            YesCommand = new Command(() => { YesCommandHandle(); });
            NoCommand = new Command(() => { NoCommandHandle(); });
        }

        /// <summary>
        /// Rebuilds the list for the new step, then refreshes the properties derived from _step,
        /// which have no setters that could notify on their own. ListRowHeight is notified here
        /// because its setter raises nothing.
        /// </summary>
        private void BindingData()
        {
            InitByStep();

            PushPropertyChanged("Description");
            PushPropertyChanged("IsListButtonVisible");
            PushPropertyChanged("IsListMenuItemVisible");
            PushPropertyChanged("ListRowHeight");
        }

        #endregion

        #region Properties And Binding

        public ObservableCollection<Menu> MenuItems
        {
            get { return _menuItems; }
        }

        /// <summary>
        /// Step 5 is the last step, when buttons replace the menu list.
        /// </summary>
        public bool IsListButtonVisible
        {
            get { return _step == 5; }
        }

        public bool IsListMenuItemVisible
        {
            get { return !IsListButtonVisible; }
        }

        public override string HeaderTextSection1
        {
            get { return _language.HeaderTextSection1; }
        }

        public String Description
        {
            get
            {
                if (_step == 0)
                {
                    return _language.TYPE_OF_RIBBON;
                }
                if (_step == 1)
                {
                    return _language.HOW_MANY_FIBBER;
                }

                // Steps past 1 have no description.
                return null;
            }
        }


        public override ViewModels.Base.BaseViewModel LanguageVM
        {
            get { return _language; }
        }

        public override eNavigationMessage ScreenKey
        {
            get { return eNavigationMessage.HeatingConditionsOptimizationScreen; }
        }

        public int SelectedPatternIndex
        {
            get { return _selectedPatternIndex; }
            set
            {
                // An unchanged index returns early so no redundant notice is raised.
                if (_selectedPatternIndex == value)
                {
                    return;
                }

                _selectedPatternIndex = value;
                PushPropertyChanged("SelectedPatternIndex");
            }
        }

        public int ListRowHeight
        {
            get { return _rowHeight; }
            set { _rowHeight = value; }
        }

        public ICommand ItemClicked { get; set; }

        /// <summary>
        /// The step advances first, then the tapped item's answer is stored according to its tag.
        /// The tapped Menu object remains usable even though BindingData has just cleared and
        /// refilled MenuItems.
        /// </summary>
        private void ItemClickedHandle(Object sender)
        {
            if (_step < 5)
            {
                _step++;
                BindingData();
            }
            Models.Menu menu = (Models.Menu)sender;
            switch (menu.Tag)
            {
                case MenuTag.RibbonType:
                    _stepOneResult = menu;
                    break;
                case MenuTag.FibberNumber:
                    _stepTwoResult = menu; break;
                // Menus with any other tag, such as the grid options, which set none, are not
                // recorded here.
                default:
                    break;

            }
        }

        #region BuzzerCounterView

        public String Pattern2
        {
            get { return _pattern2; }
            set
            {               
                _pattern2 = value;
            }
        }

        public ObservableCollection<Menu> GridItems
        {
            get { return _gridItems; }
            set
            {
                _gridItems = value;
                PushPropertyChanged("GridItems");
            }
        }

        public ICommand GridItemsClick { get; set; }

        /// <summary>
        /// Picks A, B, B: the third pick repeats the previous Index and shows the preset popup as
        /// optimized. Picks A, B, C, D, A, B: the sixth pick exceeds five and shows the preset
        /// popup as not optimized. Every other pick shows the heating result.
        /// </summary>
        private void GridItemsClickHandle(Menu menu)
        {
            _selectCount = _selectCount + 1;
            _stepFourPreviousSeleced = _stepFourCurrentSelected;
            _stepFourCurrentSelected = menu;

            // This check comes before the repeat test, so a repeat on the sixth pick still counts
            // as not optimized.
            if (_selectCount > 5)
            {
                IsOptimized = false;
                ShowPreset();
                return;
            }

            if (_stepFourPreviousSeleced != null && _stepFourPreviousSeleced.Index == _stepFourCurrentSelected.Index)
            {
                IsOptimized = true;
                ShowPreset();
                return;
            }

            ShowHeatingResult();
        }

        private void ShowPreset()
        {
            // The preset popup receives IsOptimized as its parameter; the same flag chooses
            // PopupTitle.
            MessagingCenter.Send(new NavigationMessage() { Parameter = IsOptimized }, eNavigationMessage.ShowHeatingConditionPresetPopup.ToString());
            // Marks the preset popup as the current one for the Yes and No handlers.
            _isShowResult = false;
        }


        private void ShowHeatingResult()
        {
            // Defaults to 3. Ribbon options 0 and 1 lower it to 2, while options 2 and 3, or no
            // step-0 answer, keep 3.
            TemperatureLevel = 3;

            if (_stepOneResult != null)
            {
                if (_stepOneResult.Index == 0 || _stepOneResult.Index == 1)
                {
                    TemperatureLevel = 2;
                }
            }

            // Set before the message is sent so that Yes and No treat the result popup as the
            // current one.
            _isShowResult = true;
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowHeatingConditionResultPopup.ToString());
        }

        public ICommand NextClick { get; set; }

        private void NextClickHandle()
        {
            if (_step < 5)
            {
                _step++;
                BindingData();
            }
        }
        #endregion

        #region CofirmOptimization

        public ICommand ContinueOptimizationClick { get; set; }

        private void ButtonContinueOptimizationHandle()
        {

        }

        public ICommand StopOptimizationClick { get; set; }

        private void ButtonStopOptimizationHandle()
        {

        }
        #endregion

        public string YesButton
        {
            get
            {
                return _language.YES;
            }
        }

        public string NoButton
        {
            get
            {
                return _language.NO;
            }
        }

        /// <summary>
        /// Setting this raises no change notice, so PopupTitle reflects the flag only at the moment
        /// it is read.
        /// </summary>
        public bool IsOptimized
        {
            get
            {
                return _isOptimized;
            }

            set
            {
                _isOptimized = value;
            }
        }

        public string PopupTitle
        {
            get
            {
                if (IsOptimized)
                {
                    return _language.SAVE_CREATED_RECIPE;
                }
                else
                {
                    return _language.SAVE_CREATED_RECIPE_NOT_OPTIMIZED;
                }

            }
        }


        public string ResultPopupTitle
        {
            get
            {
                return _language.RESULT_TITLE;
            }
        }

        public string HeatTempTitle
        {
            get
            {
                return _language.HEAT_TEMP_TITLE;
            }
        }

        public string ShutdownTitle
        {
            get
            {
                return _language.SHUTDOWN_TITLE;
            }
        }

        /// <summary>
        /// Set by ShowHeatingResult and saved by YesCommandHandle as the heat level; as an
        /// auto-property, it raises no change notice.
        /// </summary>
        public uint TemperatureLevel
        {
            get;
            set;
        }

        public string TemperatureDeviance
        {
            get
            {
                return "(+1)";
            }
        }

        /// <summary>
        /// Fixed value, shown in the result popup and saved by YesCommandHandle as the regular
        /// completion time.
        /// </summary>
        public uint ShutdownValue
        {
            get
            {
                return 6;
            }
        }

        public string ShutdownDeviance
        {
            get
            {
                return "(+2)";
            }
        }


        public ICommand YesCommand { get; set; }

        /// <summary>
        /// Acts only while the preset popup is showing. It saves a heat condition built from
        /// TemperatureLevel and ShutdownValue with an empty title, then starts nickname editing on
        /// an item wrapping that condition, with UpdatedHeatCondition as the item's update
        /// callback.
        /// </summary>
        private void YesCommandHandle()
        {
            if (!_isShowResult)
            {
                IsOptimized = true;
                _isShowResult = false;

                var heatCondition = new HeatConditions()
                {
                    HeatLevel = TemperatureLevel,
                    RegularCompletionTime = ShutdownValue,
                    Title = String.Empty
                };

                // The condition is added before the nickname edit starts on it.
                ValviRa.Database.AddHeatCondition(heatCondition);

                HeatingConditionItem heatCondItem = new HeatingConditionItem(heatCondition) { UpdatedDataCallback = UpdatedHeatCondition };
                heatCondItem.EditNickNameTapped.Execute(this);
            }
        }

        private void UpdatedHeatCondition()
        {
            // DeviceSelected, from the base class, is sent as the message parameter.
            MessagingCenter.Send(new NavigationMessage() { Parameter = DeviceSelected }, eNavigationMessage.ShowSelectEditHeatCondition.ToString());
        }

        public ICommand NoCommand { get; set; }

        /// <summary>
        /// From the result popup, No moves on to the preset popup, marked as optimized; from the
        /// preset popup, it closes the optimization flow.
        /// </summary>
        private void NoCommandHandle()
        {
            if (_isShowResult)
            {
                IsOptimized = true;
                _isShowResult = false;
                MessagingCenter.Send(new NavigationMessage() { Parameter = IsOptimized }, eNavigationMessage.ShowHeatingConditionPresetPopup.ToString());
            }
            else
            {
                MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.CloseHeatingCondtionOptimize.ToString());
            }
        }
        #endregion
    }
}
