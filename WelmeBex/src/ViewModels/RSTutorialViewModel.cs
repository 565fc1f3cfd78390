/*
 * Builds the tutorial topic list and sends a tapped topic's Index as the parameter of an
 * OpenTutorialDetailScreen navigation message. The constructor sets the row height, fills the list
 * and creates ItemClick, and UpdateUILanguage refills the same collection with fresh labels.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using Menu = WelmeBex.Models.Menu;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    class RSTutorialViewModel : BaseScreenViewModel
    {
        private ObservableCollection<Menu> _menuItems;
        RSTutorialTextViewModel _language = new RSTutorialTextViewModel();
        /// <summary>
        /// Backing field for ListRowHeight, set to 50 in the constructor to match each row's
        /// MenuHeight.
        /// </summary>
        private int _rowHeight;
        public RSTutorialViewModel()
        {
            ListRowHeight = 50;
            InitMenuItem();
            // ItemClick exists as soon as the view model is constructed. The parameter must be a
            // Menu, and a click goes through only when IsEventValid returns true.
            ItemClick = new Command(obj =>
            {
                if (IsEventValid())
                {
                    ItemOnClick((Menu)obj);
                }
            });
        }
        public override string BackButtonTitle
        {
            get { return AppResources.RS_TUTORIAL; }
        }

        public override void UpdateUILanguage()
        {
            base.UpdateUILanguage();
            InitMenuItem();
        }
        private void InitMenuItem()
        {
            // Reusing the collection keeps bindings to MenuItems attached across language changes.
            if (_menuItems == null)
            {
                _menuItems = new ObservableCollection<Menu>();
            }
            else
            {
                _menuItems.Clear();
            }
            // Indexes skip 2 and 5, so the value sent is not the row position: the Battery row is
            // fifth in the list but sends 6.
            _menuItems.Add(new Menu { Index = 0, Content = _language.HowToOperate, MenuHeight = 50 });
            _menuItems.Add(new Menu { Index = 1, Content = _language.Cleaning, MenuHeight = 50 });

            _menuItems.Add(new Menu { Index = 3, Content = _language.HeatTemperatureSetting, MenuHeight = 50 });
            _menuItems.Add(new Menu { Index = 4, Content = _language.OperationModeSetting, MenuHeight = 50 });

            _menuItems.Add(new Menu { Index = 6, Content = _language.Battery, MenuHeight = 50 });
            _menuItems.Add(new Menu { Index = 7, Content = _language.StrippingLengthChanging, MenuHeight = 50 });
            _menuItems.Add(new Menu { Index = 8, Content = _language.BluetoothConnection, MenuHeight = 50 });
        }
        public int ListRowHeight
        {
            get { return _rowHeight; }
            set { _rowHeight = value; }
        }
        public override string HeaderTextSection1
        {
            get { return _language.Title; }
        }
        public override string HeaderTextSection2
        {
            get { return ""; }
        }
        public override BaseViewModel LanguageVM
        {
            get { return _language; }
        }

        public ObservableCollection<Menu> MenuItems
        {
            get { return _menuItems; }
        }
        public ICommand ItemClick { get; set; }
        private void ItemOnClick(Menu menuSelected)
        {
            // The detail screen receives the topic's Index, not its row position.
            MessagingCenter.Send(new NavigationMessage {Parameter = menuSelected.Index}, eNavigationMessage.OpenTutorialDetailScreen.ToString());
        }

        public override eNavigationMessage ScreenKey
        {
            get { return eNavigationMessage.RSTutorial; }
        }

    }
}
