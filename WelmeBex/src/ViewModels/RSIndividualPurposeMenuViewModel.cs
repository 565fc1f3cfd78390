/*
 * Builds the individual-purpose menu as a list of Menu rows and turns a tapped row into a
 * navigation request sent through MessagingCenter. InitMenuItems fills the collection with
 * localized labels and shared icon sizing, and UpdateUILanguage refills that same collection after
 * a language change. ItemClick, created in HandleEvents, passes the tapped Menu to ItemOnClick,
 * which picks the target screen from the row's Index rather than its position in the list.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using Menu = WelmeBex.Models.Menu;
using System.Collections.ObjectModel;
using System.Windows.Input;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;
using System;
namespace WelmeBex.ViewModels
{
    class RSIndividualPurposeMenuViewModel : BaseScreenViewModel
    {
        private ObservableCollection<Menu> _menuItems;
        RSIndividualPurposeMenuTextViewModel _language = new RSIndividualPurposeMenuTextViewModel();

        public RSIndividualPurposeMenuViewModel()
        {
            InitMenuItems();
        }

        public override string BackButtonTitle
        {
            get
            {
                return AppResources.RS_INDIVIDUAL_PURPOSE_MENU;
            }
        }
        public override void HandleEvents()
        {
            base.HandleEvents();
            // ItemClick is assigned only here, after the base implementation runs, so it stays
            // null until HandleEvents has been called. The command parameter must be a Menu, and
            // the click is forwarded only when IsEventValid returns true.
            ItemClick = new Command(obj =>
            {
                if (IsEventValid())
                {
                    ItemOnClick((Menu)obj);
                }
            });
        }

        private void InitMenuItems()
        {
            // Clearing instead of replacing keeps the same ObservableCollection instance, so a
            // view bound to MenuItems receives the new rows through collection-change events
            // without rebinding.
            if (_menuItems != null)
            {
                _menuItems.Clear();
            }
            else
            {
                _menuItems = new ObservableCollection<Menu>();
            }

           
            // Every row shares a 16 by 20 icon with 12 units of left margin and 2 of right margin.
            int imageWidth = 16;
            int imageHeight = 20;
            var imageMargin = new Thickness(12, 0, 2, 0);

            _menuItems.Add(new Menu
            {
                Index = 0,
                Content = _language.CreateAHeat,
                Image = "icon_create_new",
                ImageWidth = imageWidth,
                ImageHeight = imageHeight,
                ImageMargin = imageMargin
            });

            _menuItems.Add(new Menu
            {
                Index = 1,
                Content = _language.ApplyAPreset,
                Image = "icon_preset",
                ImageWidth = imageWidth,
                ImageHeight = imageHeight,
                ImageMargin = imageMargin
            });

            _menuItems.Add(new Menu
            {
                Index = 2,
                Content = _language.CleanTheHeater,
                Image = "icon_clean",
                ImageWidth = imageWidth,
                ImageHeight = imageHeight,
                ImageMargin = imageMargin
            });

            // Index jumps from 2 to 5 here; ItemOnClick switches on Index, so this fourth row
            // still opens the contact-distributor screen.
            _menuItems.Add(new Menu
            {
                Index = 5,
                Content = _language.ContactDistributor,
                Image = "icon_contact",
                ImageWidth = imageWidth,
                ImageHeight = imageHeight,
                ImageMargin = imageMargin
            });

            _menuItems.Add(new Menu
            {
                Index = 6,
                Content = _language.RestoreSetting,
                Image = "icon_initialization",
                ImageWidth = imageWidth,
                ImageHeight = imageHeight,
                ImageMargin = imageMargin
            });
        }

        public override string HeaderTextSection1
        {
            get { return _language.Title; }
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
            // Cases 2, 3 and 4 all send ShowRSTutorial, while InitMenuItems adds rows only with
            // Index 0, 1, 2, 5 and 6. An Index with no case sends nothing. None of the messages
            // carries a parameter.
            switch (menuSelected.Index)
            {
                case 0:
                    MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowCreateHeatingCondition.ToString());
                    break;
                case 1:
                    MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowSelectEditHeatCondition.ToString());
                    break;
                case 2:
                    MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowRSTutorial.ToString());
                    break;
                case 3:
                    MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowRSTutorial.ToString());
                    break;
                case 4:
                    MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowRSTutorial.ToString());
                    break;
                case 5:
                    MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowContactDistributor.ToString());
                    break;
                case 6:
                    MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowRestoreSetting.ToString());
                    break;
            }
        }

        /// <summary>
        /// Constant row height of 60 for the menu list.
        /// </summary>
        public int ListRowHeight
        {
            get { return 60; }
        }

        public override eNavigationMessage ScreenKey
        {
            get { return eNavigationMessage.RSIndividualPurposeMenu; }
        }
        /// <summary>
        /// The base update runs first, and then the rows are rebuilt from the current values of
        /// _language's properties.
        /// </summary>
        public override void UpdateUILanguage()
        {
            base.UpdateUILanguage();
            InitMenuItems();
        }
    }
}
