/*
 * Backs the open-source license list screen, whose Geo button sends a MessagingCenter navigation
 * message to show the license detail screen.
 */
using System.Windows.Input;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    public class OpenSourceViewModel : ScreenViewModel
    {
        public override eNavigationMessage ScreenKey
        {
            get
            {
                return eNavigationMessage.OpenSourceScreen;
            }
        }
        public override bool IsShowSettingIcon
        {
            get
            {
                return false;
            }
        }
        public override string BackButtonTitle
        {

            get
            {
                return AppResources.SETTING_LICENSES;
            }
        }
        public ICommand GeoBtnClicked { get; set; }
        public override void HandleEvents()
        {
            base.HandleEvents();
            // Created in HandleEvents, so the command is null before that runs; the message is
            // sent only when IsEventValid returns true.
            GeoBtnClicked = new Command(() =>
            {
                if (IsEventValid())
                    MessagingCenter.Send<NavigationMessage>(new NavigationMessage(),
                    eNavigationMessage.ShowOpenSourceDetailScreen.ToString());
            });
        }
        /// <summary>
        /// Builds a new OpenSourceTextModel on every read.
        /// </summary>
        public override BaseViewModel LanguageVM { get { return new OpenSourceTextModel(); } }
    }
}
