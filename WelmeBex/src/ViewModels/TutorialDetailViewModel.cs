/*
 * Drives a paged tutorial screen: SetTutorialType picks one tutorial kind, builds its list of
 * pages (title, one or two localized texts, optional image key) and sets the back and move
 * buttons. A single step index is shared by the back, move and page-changed handlers and tracks
 * the current page. Back and move change the step and send a navigation message asking the view to
 * move its pager there. A swipe in the view reports the new position back without sending one. The
 * button state is recomputed after every change of step, and a language change rebuilds the pages
 * for the current type.
 */
using WelmeBex.Localize.Resource;
using static WelmeBex.Utils.Constants;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using static WelmeBex.Views.TutorialDetailScreen;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using WelmeBex.Database;

namespace WelmeBex.ViewModels
{
    public class TutorialDetailViewModel : BaseScreenViewModel
    {
        /// <summary>
        /// Selected tutorial kind; it chooses both the page builder in InitPageData and the
        /// last-step limit in IsMoveButton.
        /// </summary>
        private TutorialType _screenType;
        /// <summary>
        /// Zero-based index of the current page, starting at 0; SetTutorialType does not reset it.
        /// </summary>
        private int _step;

        /// <summary>
        /// Localized title of the selected tutorial, returned as the back button title and copied
        /// into every page's Title; an unknown type in InitPageData leaves it at its previous value
        /// (null at first).
        /// </summary>
        private string _screenTitle;

        /// <summary>
        /// Order matters: the type must be stored before InitPageData reads it, and ButtonByStep
        /// runs last so the button state matches the new type.
        /// </summary>
        public void SetTutorialType(TutorialType type)
        {
            _screenType = type;
            InitPageData();
            ButtonByStep();
        }

        /// <summary>
        /// Read-only; InitPageData raises BackButtonTitle by hand after changing _screenTitle so
        /// bindings pick up the new value.
        /// </summary>
        public override string BackButtonTitle
        {
            get
            {
                return _screenTitle;
            }
        }

        public System.Collections.Generic.List<PagerTabModel> PageItems
        {
            get {
                return _pageItems;
            }
            set
            {
                // Notifies only when a different list instance is assigned; every builder returns
                // a new list, so each InitPageData call with a known type notifies.
                if (_pageItems != value)
                {
                    _pageItems = value;
                    PushPropertyChanged("");
                }
            }
        }
        private List<PagerTabModel> _pageItems;

        public override string HeaderTextSection2
        {
            get
            {
                return "";
            }
        }

        public override string HeaderTextSection1
        {
            get
            {
                return AppResources.ALL_RS;
            }
        }

        private bool _isBackEnable;
        public override bool IsBackButtonEnable {
            get
            {
                return _isBackEnable;
            }

            set
            {
                // Change notice is raised only when the enabled state actually flips; the move
                // button setter below works the same way.
                if (_isBackEnable != value)
                {
                    _isBackEnable = value;
                    PushPropertyChanged("IsBackButtonEnable");
                }
            }
        }

        private bool _isMoveEnable;
        public override bool IsMoveButtonEnable {
            get
            {
                return _isMoveEnable;
            }

            set
            {
                if (_isMoveEnable != value)
                {
                    _isMoveEnable = value;
                    PushPropertyChanged("IsMoveButtonEnable");
                }
            }
        }

        /// <summary>
        /// Move is enabled while the step is before the last page index, so each limit equals that
        /// type's page count minus one. Example: HowToOperate builds 5 pages (indices 0 to 4), so
        /// move is enabled on steps 0 to 3 and disabled on step 4. Cleaning and Battery build a
        /// single page and fall to the default, so move is never enabled for them.
        /// </summary>
        private bool IsMoveButton()
        {
            bool result = true;
            switch (_screenType)
            {
                case TutorialType.HowToOperate:
                    result = _step < 4;
                    break;
                case TutorialType.BlaceReplacement:
                    result = _step < 6;
                    break;
                case TutorialType.BladeSpaceSetting:
                case TutorialType.StrippingLengthChanging:
                    result = _step < 2;
                    break;
                case TutorialType.HeatTemperatureSetting:
                case TutorialType.OperationModeSetting:
                case TutorialType.BluetoothConnection:
                    result = _step < 1;
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Builds the back, exit and move commands and the page-changed callback after the base
        /// handlers are set up.
        /// </summary>
        public override void HandleEvents()
        {
            base.HandleEvents();

            // No lower bound check here; going below 0 is prevented only by ButtonByStep disabling
            // back at step 0.
            BackClick = new Command(() =>
            {
                _step--;
                ButtonByStep();
                MoveToPosition();
            });

            // Only exit is guarded by IsEventValid; the close request goes out as a
            // MessagingCenter message rather than a direct navigation call.
            ExitClick = new Command(() =>
            {
                if (IsEventValid())
                {
                    MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.CloseTutorialDetailScreen.ToString());
                }

            });

            // No upper bound check here; the last page is protected only by IsMoveButton disabling
            // move there.
            MoveClick = new Command(() =>
            {
                _step++;
                ButtonByStep();
                MoveToPosition();
            });

            // Receives the pager's new zero-based position after a swipe; only the step and
            // buttons update, and no move message is sent because the pager is already at that
            // position.
            PageChangedEvent = new Action<int>((position) =>
            {
                _step = position;
                ButtonByStep();
            });
        }

        /// <summary>
        /// Asks the view, through MessagingCenter, to scroll its pager to the current step, passed
        /// as the message Parameter.
        /// </summary>
        private void MoveToPosition()
        {
            MessagingCenter.Send<NavigationMessage>(new NavigationMessage() { Parameter = _step }, eNavigationMessage.MoveTutorialDetailScreen.ToString());
        }

        /// <summary>
        /// Assigned in HandleEvents; the view invokes it with the new page position.
        /// </summary>
        public Action<int> PageChangedEvent { get; set; }

        /// <summary>
        /// Title, TextSession1, TextSession2 and Image each raise a change notice only when the
        /// value differs; the page builders fill the PagerTabModel fields, not these.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    PushPropertyChanged("Title");
                }
            }
        }
        public string TextSession1
        {
            get { return _textSession1; }
            set
            {
                if (_textSession1 != value)
                {
                    _textSession1 = value;
                    PushPropertyChanged("TextSession1");
                }
            }
        }
        public string TextSession2
        {
            get { return _textSession2; }
            set
            {
                if (_textSession2 != value)
                {
                    _textSession2 = value;
                    PushPropertyChanged("TextSession2");
                }
            }
        }
        public string Image
        {
            get { return _image; }
            set
            {
                if (_image != value)
                {
                    _image = value;
                    PushPropertyChanged("Image");
                }
            }
        }

        private string _title;
        private string _textSession1;
        private string _textSession2;
        private string _image;

        /// <summary>
        /// Back is enabled on every step except 0; move follows IsMoveButton. Example:
        /// BluetoothConnection on step 1 gives back enabled and move disabled, since 1 &lt; 1 is
        /// false.
        /// </summary>
        private void ButtonByStep()
        {
            IsBackButtonEnable = _step == 0 ? false : true;
            IsMoveButtonEnable = IsMoveButton();
        }

        /// <summary>
        /// Init Page data by type
        /// </summary>
        private void InitPageData()
        {
            // Each case sets _screenTitle before calling its builder because every builder copies
            // _screenTitle into each page's Title. An unknown type changes neither the title nor
            // the pages, leaving the previous ones in place.
            switch (_screenType)
            {
                case TutorialType.HowToOperate:
                    _screenTitle = AppResources.TUTORIAL_HOW_TO_OPERATE;
                    PageItems = HowToOperate();

                    break;
                case TutorialType.Cleaning:
                    _screenTitle = AppResources.TUTORIAL_CLEANING;
                    PageItems = Cleaning();
                    break;
                case TutorialType.BlaceReplacement:
                    _screenTitle = AppResources.TUTORIAL_BLADE_REPLACEMENT;
                    PageItems = BlaceReplacement();

                    break;
                case TutorialType.HeatTemperatureSetting:
                    _screenTitle = AppResources.TUTORIAL_HEAT_TEMPERATURE_SETTING;
                    PageItems = HeatTemperatureSetting();

                    break;
                case TutorialType.OperationModeSetting:
                    _screenTitle = AppResources.TUTORIAL_OPERATION_MODE_SETTING;
                    PageItems = OperationModeSetting();

                    break;
                case TutorialType.BladeSpaceSetting:
                    _screenTitle = AppResources.TUTORIAL_BLADE_SPACE_SETTING;
                    PageItems = BladeSpaceSetting();

                    break;
                case TutorialType.Battery:
                    _screenTitle = AppResources.TUTORIAL_BATTERY;
                    PageItems = Battery();
                    break;
                case TutorialType.StrippingLengthChanging:
                    _screenTitle = AppResources.TUTORIAL_STRIPPING_LENGTH_CHANGING;
                    PageItems = StrippingLengthChanging();

                    break;
                case TutorialType.BluetoothConnection:
                    _screenTitle = AppResources.TUTORIAL_BLUETOOTH_CONNECTION;
                    PageItems = BluetoothConnection();

                    break;
                default:
                    break;
            }

            // BackButtonTitle has no setter, so it is raised here after _screenTitle changes; this
            // also covers language changes through UpdateUILanguage.
            PushPropertyChanged("BackButtonTitle");
        }

        /// <summary>
        /// Two pages; only the second carries an image key and a second text, matching the move
        /// limit of 1.
        /// </summary>
        private List<PagerTabModel> BluetoothConnection()
        {
            List<PagerTabModel> list = new List<PagerTabModel>();

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                TextSession1 = AppResources.TUTORIAL_BLUETOOTH_CONNECTION_1_TEXT_SESSION_1
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                TextSession1 = AppResources.TUTORIAL_BLUETOOTH_CONNECTION_2_TEXT_SESSION_1,
                TextSession2 = AppResources.TUTORIAL_BLUETOOTH_CONNECTION_2_TEXT_SESSION_2,
                Image = "T92"
            });

            return list;
        }

        /// <summary>
        /// Three pages whose last two share the same image key; the move limit of 2 is the last
        /// index.
        /// </summary>
        private List<PagerTabModel> StrippingLengthChanging()
        {
            List<PagerTabModel> list = new List<PagerTabModel>();

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T81",
                TextSession1 = AppResources.TUTORIAL_STRIPPING_LENGTH_CHANGING_1_TEXT_SESSION_1
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T82",
                TextSession1 = AppResources.TUTORIAL_STRIPPING_LENGTH_CHANGING_2_TEXT_SESSION_1
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T82",
                TextSession1 = AppResources.TUTORIAL_STRIPPING_LENGTH_CHANGING_3_TEXT_SESSION_1
            });

            return list;
        }

        private List<PagerTabModel> Battery()
        {
            List<PagerTabModel> list = new List<PagerTabModel>();

            // Image key depends on the stored language preference. A value equal to the Japan enum
            // name picks "T71_jp", the Chinese name picks "T71_cn", and anything else, including
            // no stored value, keeps "T71".
            var lang = DependencyService.Get<ISharePreference>().GetValue("language", null);
            string img = "T71";
            if (lang != null && lang.Equals(WelmeBex.Utils.Constants.Language.Japan.ToString()))
                img = "T71_jp";
            if (lang != null && lang.Equals(WelmeBex.Utils.Constants.Language.Chinese.ToString()))
                img = "T71_cn";

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = img,
                TextSession1 = AppResources.TUTORIAL_BATTERY_1_TEXT_SESSION_1,
                TextSession2 = AppResources.TUTORIAL_BATTERY_1_TEXT_SESSION_2,
            });

            return list;
        }

        /// <summary>
        /// Three pages; only the last has a second text, and the move limit of 2 is its index.
        /// </summary>
        private List<PagerTabModel> BladeSpaceSetting()
        {
            List<PagerTabModel> list = new List<PagerTabModel>();

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T61",
                TextSession1 = AppResources.TUTORIAL_BLADE_SPACE_SETTING_1_TEXT_SESSION_1
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T62",
                TextSession1 = AppResources.TUTORIAL_BLADE_SPACE_SETTING_2_TEXT_SESSION_1
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T63",
                TextSession1 = AppResources.TUTORIAL_BLADE_SPACE_SETTING_3_TEXT_SESSION_1,
                TextSession2 = AppResources.TUTORIAL_BLADE_SPACE_SETTING_3_TEXT_SESSION_2,
            });

            return list;
        }

        /// <summary>
        /// Two pages; the second has text only and no image, so the move limit is 1.
        /// </summary>
        private List<PagerTabModel> OperationModeSetting()
        {
            List<PagerTabModel> list = new List<PagerTabModel>();

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T51",
                TextSession1 = AppResources.TUTORIAL_OPERATION_MODE_SETTING_1_TEXT_SESSION_1
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                TextSession1 = AppResources.TUTORIAL_OPERATION_MODE_SETTING_2_TEXT_SESSION_1,
            });


            return list;
        }

        /// <summary>
        /// Two pages; the first has two texts and an image, the second text only.
        /// </summary>
        private List<PagerTabModel> HeatTemperatureSetting()
        {

            List<PagerTabModel> list = new List<PagerTabModel>();

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T41",
                TextSession1 = AppResources.TUTORIAL_HEAT_TEMPERATURE_SETTING_1_TEXT_SESSION_1,
                TextSession2 = AppResources.TUTORIAL_HEAT_TEMPERATURE_SETTING_1_TEXT_SESSION_2
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                TextSession1 = AppResources.TUTORIAL_HEAT_TEMPERATURE_SETTING_2_TEXT_SESSION_1,
            });

            return list;
        }

        /// <summary>
        /// Seven pages with keys T31 to T37, so IsMoveButton's limit of 6 is the last index.
        /// </summary>
        private List<PagerTabModel> BlaceReplacement()
        {
            List<PagerTabModel> list = new List<PagerTabModel>();

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                TextSession1 = AppResources.TUTORIAL_BLADE_REPLACEMENT_1_TEXT_SESSION_1,
                Image = "T31"
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                TextSession1 = AppResources.TUTORIAL_BLADE_REPLACEMENT_2_TEXT_SESSION_1,
                Image = "T32"
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                TextSession1 = AppResources.TUTORIAL_BLADE_REPLACEMENT_3_TEXT_SESSION_1,
                Image = "T33"
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                TextSession1 = AppResources.TUTORIAL_BLADE_REPLACEMENT_4_TEXT_SESSION_1,
                Image = "T34"
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                TextSession1 = AppResources.TUTORIAL_BLADE_REPLACEMENT_5_TEXT_SESSION_1,
                Image = "T35"
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                TextSession1 = AppResources.TUTORIAL_BLADE_REPLACEMENT_6_TEXT_SESSION_1,
                Image = "T36"
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                TextSession1 = AppResources.TUTORIAL_BLADE_REPLACEMENT_7_TEXT_SESSION_1,
                Image = "T37"
            });

            return list;
        }

        /// <summary>
        /// Single page, so back and move both stay disabled on it.
        /// </summary>
        private List<PagerTabModel> Cleaning()
        {
            List<PagerTabModel> list = new List<PagerTabModel>();
            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T21",
                TextSession1 = AppResources.TUTORIAL_CLEANING_TEXT_SESSION1,
                TextSession2 = null
            });

            return list;
        }

        /// <summary>
        /// Five pages; the third and fifth leave TextSession2 null, and the move limit of 4 is the
        /// last index.
        /// </summary>
        private List<PagerTabModel> HowToOperate()
        {
            List<PagerTabModel> list = new List<PagerTabModel>();
            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T11",
                TextSession1 = AppResources.TUTORIAL_HOW_TO_OPERATE_1_TEXT_SESSION_1,
                TextSession2 = AppResources.TUTORIAL_HOW_TO_OPERATE_1_TEXT_SESSION_2
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T12",
                TextSession1 = AppResources.TUTORIAL_HOW_TO_OPERATE_2_TEXT_SESSION_1,
                TextSession2 = AppResources.TUTORIAL_HOW_TO_OPERATE_2_TEXT_SESSION_2
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T13",
                TextSession1 = AppResources.TUTORIAL_HOW_TO_OPERATE_3_TEXT_SESSION_1,
                TextSession2 = null
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T14",
                TextSession1 = AppResources.TUTORIAL_HOW_TO_OPERATE_4_TEXT_SESSION_1,
                TextSession2 = AppResources.TUTORIAL_HOW_TO_OPERATE_4_TEXT_SESSION_2
            });

            list.Add(new PagerTabModel()
            {
                Title = _screenTitle,
                Image = "T15",
                TextSession1 = AppResources.TUTORIAL_HOW_TO_OPERATE_5_TEXT_SESSION_1,
                TextSession2 = null
            });

            return list;
        }

        /// <summary>
        /// Rebuilds the pages so their texts come from AppResources in the new language. The step
        /// and buttons are left as they are, which holds because each type's page count stays the
        /// same.
        /// </summary>
        public override void UpdateUILanguage()
        {
            base.UpdateUILanguage();
            InitPageData();
            // Raises change notices for BackButton, MoveButton and ExitButton so bound views
            // re-read them under the new language.
            PushPropertyChanged("BackButton");
            PushPropertyChanged("MoveButton");
            PushPropertyChanged("ExitButton");
        }
        public override eNavigationMessage ScreenKey
        {
            get
            {
                return eNavigationMessage.TutorialDetailScreen;
            }
        }
    }
}
