/*
 * Gives each screen's view model its navigation bar state and its MessagingCenter wiring. The
 * constructor subscribes to the language-change message and to a message named after ScreenKey. A
 * message on that key with DestroyFlag set removes both subscriptions and forces a garbage
 * collection. Subscribe and unsubscribe both read ScreenKey when they run, so the key must match
 * in both; SubscribeAgain keeps it matching when a subclass sets the key late. It also writes a
 * device nickname over Bluetooth and reports the outcome through a callback.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using WelmeBex.Bluetooth;
using WelmeBex.Localize;
using WelmeBex.Utils;
using Xamarin.Forms;

namespace WelmeBex.ViewModels.Base
{
    public abstract class ScreenViewModel : BaseViewModel
    {
        private string _backButtonTitle;

        private bool _isShowShareIcon;
        private bool _isShowDeleteIcon;
        private int[] _screenSize;

        /// <summary>
        /// Both calls are virtual and run before any subclass constructor body, so overrides see
        /// unset subclass fields, and ScreenKey is read at this point.
        /// </summary>
        public ScreenViewModel()
        {
            //Auto subscribe to messages
            SubscribeToMessages();
            HandleEvents();
        }

        public abstract eNavigationMessage ScreenKey { get; }

        /// <summary>
        /// For a subclass whose constructor sets the state that ScreenKey reads: the base
        /// constructor subscribed under the key it saw then, so the subscriptions move to the new
        /// key.
        /// </summary>
        protected void SubscribeAgain(Action setScreenKey)
        {
            // The old subscriptions must be removed while ScreenKey still returns the old key;
            // otherwise the unsubscribe would miss them.
            UnSubscribeToMessages();
            setScreenKey();
            SubscribeToMessages();
        }

        public ICommand BackButtonClick { get; set; }

        /// <summary>
        /// On back button click
        /// </summary>
        public virtual void BackButtonClickHandle()
        {
            // Back navigation is a POP message for whoever listens; this view model does not pop
            // anything itself.
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.POP.ToString());
        }

        public virtual string BackButtonTitle
        {
            get { return _backButtonTitle; }
            set
            {
                // Only a real change raises PropertyChanged, which avoids needless binding
                // refreshes.
                if (_backButtonTitle != value)
                {
                    _backButtonTitle = value;

                    PushPropertyChanged("BackButtonTitle");
                }
            }
        }

        public virtual bool IsShowBackButton { get { return true; } }
        public virtual bool IsShowSettingIcon { get { return true; } }
        public virtual bool IsShowCallIcon { get { return true; } }
        public virtual bool IsShowShareIcon
        {
            get { return _isShowShareIcon; }
            set
            {
                if (_isShowShareIcon != value)
                {
                    _isShowShareIcon = value;
                    PushPropertyChanged("IsShowShareIcon");
                }
            }
        }

        public virtual bool IsShowDeleteIcon
        {
            get { return _isShowDeleteIcon; }
            set
            {
                if (_isShowDeleteIcon != value)
                {
                    _isShowDeleteIcon = value; PushPropertyChanged("IsShowDeleteIcon");
                    // IsShowSeparator reads IsShowDeleteIcon, so its binding must be told to
                    // refresh too.
                    PushPropertyChanged("IsShowSeparator");
                }
            }
        }

        /// <summary>
        /// Check show separator (full screen width)
        /// </summary>
        /// <returns></returns>
        public virtual bool IsShowSeparator
        {
            // Hides the separator only on narrow screens. At width 320, a title of 18 characters
            // or a visible delete icon gives false; at width 400 it is always true.
            get
            {
                //Wrost case
                if (!IsShowBackButton || string.IsNullOrEmpty(BackButtonTitle)) return true;

                //If screen width < 360, custom
                if (ScreenSize[0] < 360)
                {
                    if (BackButtonTitle.Length > 17 || IsShowDeleteIcon) return false;
                }

                return true;
            }
        }
    
        private int[] ScreenSize
        {
            get
            {
                // Asks the platform service once and caches the array; index 0 is compared against
                // 360 as the width.
                if (_screenSize == null)
                    _screenSize = DependencyService.Get<INativeApp>().GetScreenSize();

                return _screenSize;
            }
        }

        /// <summary>
        /// The generation passed to the forced collection; 0 collects only the youngest generation.
        /// </summary>
        public virtual int GCGenerator { get { return 0; } }

        public virtual BaseViewModel LanguageVM => null;

        public virtual void SubscribeToMessages()
        {
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.LanguageChanged.ToString(), (NavigationMessage navigationMessage) =>
            {
                // Every screen alive on a language change refreshes its texts through
                // UpdateUILanguage.
                UpdateUILanguage();
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, ScreenKey.ToString(), (NavigationMessage navigationMessage) =>
            {
                // A destroy message removes both subscriptions, so later messages no longer reach
                // this instance, and then forces a collection on a pool thread.
                if (navigationMessage.DestroyFlag)
                {
                    UnSubscribeToMessages();

                    Task.Run(async () => {
                        //Async release memory
                        GC.Collect(GCGenerator, GCCollectionMode.Forced);
                    });
                }    
            });
        }

        public virtual void UnSubscribeToMessages()
        {
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.LanguageChanged.ToString());
            // Uses the ScreenKey current now, which must equal the one used when subscribing.
            MessagingCenter.Unsubscribe<NavigationMessage>(this, ScreenKey.ToString());
        }
        /// <summary>
        /// Raising PropertyChanged with an empty name tells bindings that every property of
        /// LanguageVM changed, so they reread all localized texts.
        /// </summary>
        public virtual void UpdateUILanguage()
        {
            /* Need to update back button title too */
            if(LanguageVM != null) LanguageVM.PushPropertyChanged(string.Empty);

            PushPropertyChanged("BackButtonTitle");
        }

        //Handle events default
        public virtual void HandleEvents()
        {
            // The command calls the virtual handler, so a subclass override of
            // BackButtonClickHandle takes effect without replacing the command.
            BackButtonClick = new Command(() => BackButtonClickHandle());
        }

        protected void ExecuteUpdateNickname(String newNickname, TopItemsModel rs, Action<bool> callback)
        {
            // An empty nickname becomes one space. A name longer than NICK_NAME_MAX_LENGTH in
            // UTF-8 bytes returns silently without calling callback; a two-byte character counts
            // twice.
            if (string.IsNullOrEmpty(newNickname))
                newNickname = new String(' ', 1);

            //Check valid max 8 bytes for nickname
            if (Encoding.UTF8.GetBytes(newNickname).Length > RibbonModel.NICK_NAME_MAX_LENGTH) return;

            RibbonModel model = rs.GetRibbonModel();

            // Without a ribbon model the write is skipped and callback is never called.
            if (model == null) return;
            RsCommandApi.ShareInstance.WriteDeviceNickName(model, newNickname, (BLEResult res) =>
            {
                bool write_ok = false;

                if (res.Status == BLEResponseStatus.Timeout)
                {
                    // A timeout shows the timeout popup for this device; the callback still gets
                    // false.
                    MessagingCenter.Send(new NavigationMessage() { Parameter = rs }, eNavigationMessage.ShowTimeoutPopup.ToString());
                }
                else if (res.Status == BLEResponseStatus.Success)
                {
                    // Only on success is the device info saved and the data updated; any other
                    // status reports false without a popup.
                    rs.SaveDeviceInfo();
                    rs.UpdateData(false);

                    write_ok = true;
                }

                if (callback != null) callback(write_ok);
            });
        }
    }
}
