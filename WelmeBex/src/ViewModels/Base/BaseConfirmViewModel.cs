/*
 * Holds the icon, texts and commands that a confirm popup binds to, and reports ConfirmPopup as
 * its screen key for the base class message subscriptions.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace WelmeBex.ViewModels.Base
{
    public class BaseConfirmViewModel : ScreenViewModel
    {
        /// <summary>
        /// The ScreenViewModel constructor has already subscribed by the time these assignments
        /// run. That works because ScreenKey here is a constant.
        /// </summary>
        public BaseConfirmViewModel (string icon, string title, string message, string ok, string cancel = null, ICommand okClick = null, ICommand cancelClick = null)
        {
            ImageIcon = icon;
            Title = title;
            Message = message;
            Ok = ok;
            Cancel = cancel;
            OkClick = okClick;
            CancelClick = cancelClick;
        }

        public string ImageIcon { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Ok { get; set; }
        public string Cancel { get; set; }
        public ICommand OkClick { get; set; }
        public ICommand CancelClick { get; set; }

        /// <summary>
        /// Check show cancel button (for pre connection do not have cancel button)
        /// </summary>
        public bool IsShowCancelButton
        {
            get
            {
                // A null or empty cancel text hides the cancel button. None of these properties
                // raises a change notification, so a change after binding is not shown.
                return !string.IsNullOrEmpty(Cancel);
            }
        }

        public override eNavigationMessage ScreenKey => eNavigationMessage.ConfirmPopup;
    }
}
