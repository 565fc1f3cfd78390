/*
 * Shows the license text for the open-source entry chosen through LicenseNumber. Setting a new
 * value notifies and then calls updateUI, which fills the back-button title and Content.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.ViewModels.Base;
using Xamarin.Forms;
using WelmeBex.Utils;

namespace WelmeBex.ViewModels
{
    public class OpenSourceDetailViewModel : ScreenViewModel
    {
        private Constants.License _licenseNumber;
        public override eNavigationMessage ScreenKey
        {
            get
            {
                return eNavigationMessage.OpenSourceDetailScreen;
            }
        }
        public override bool IsShowSettingIcon
        {
            get
            {
                return false;
            }
        }
        public Constants.License LicenseNumber
        {
            get
            {
                return _licenseNumber;
            }
            set
            {
                // Assigning a value equal to the current one, including the enum default on a
                // fresh instance, skips updateUI.
                if (_licenseNumber != value)
                {
                    _licenseNumber = value;
                    PushPropertyChanged("LicenseNumber");
                    updateUI();
                }
            }
        }
        private string _content;
        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                if (_content != value)
                {
                    _content = value;
                    PushPropertyChanged("Content");
                }
            }
        }
        private void updateUI()
        {
            // Only Geo is handled; any other value leaves the title and content as they were.
            if (LicenseNumber == Constants.License.Geo)
            {
                BackButtonTitle = AppResources.OPEN_SOURCE_GEO;
                Content = AppResources.OPEN_SOURCE_LICEMSE_MIT;
            }
        }
    }
}
