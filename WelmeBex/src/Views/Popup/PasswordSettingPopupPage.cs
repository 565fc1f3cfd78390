/*
 * Builds, entirely in code, a popup form for changing a password and choosing when a lock takes
 * effect and for how long. Every label, entry, picker and the dropdown is bound by property path
 * to the PasswordSettingViewModel passed to the constructor. The constructor runs CreateView first
 * and hands the resulting scrolling white column and the view model to SetViewContent. Which
 * groups of controls appear is decided by the view model's IsEditPassword, IsShowNewPassword and
 * IsShowLockTime flags, not by this page. OK runs the view model's OkClicked command, while Cancel
 * and background taps restore the status bar before the base popup handling runs.
 */
using WelmeBex.Converter;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.Views.Base;
using WelmeBex.Views.Customs;
using System;
using Xamarin.Forms;

namespace WelmeBex.Views.Popup
{
    public class PasswordSettingPopupPage : BaseStackPopupPage
    {
        private const int SUBJECT_MAXIMUM_LENGTH = 128;
        /// <summary>
        /// Set once by the constructor; the controls below do not read it directly and reach the
        /// view model only through their binding paths.
        /// </summary>
        private PasswordSettingViewModel _viewModel;
        /// <summary>
        /// Kept as a field rather than a local because the SetDropdownMenu handler in the
        /// constructor needs it after CreateView has returned; it is assigned before that
        /// subscription is made, so the handler never sees it null.
        /// </summary>
        DropDownMenuView lockTimeOptions;

        public View CreateView()
        {
            // Element 0 of the returned size is treated as the screen width.
            var screenSize = DependencyService.Get<INativeApp>().GetScreenSize();

            // padding is the 20-unit outer margin, strokeWidth serves as the 5-unit vertical gap
            // between rows, and paddingDouble is 10, used inside the picker frames and between the
            // two buttons.
            var padding = 20;
            var strokeWidth = 5;
            var paddingDouble = 10;
            // Card width leaves 26 units of screen around the popup, so a 375-wide screen gives a
            // 349-wide card.
            var widthRequest = screenSize[0] - 26;
            //===========================PASSWORD SETTING ITEMS==================================

            // Password Setting title
            var lblPasswordSetting = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                Margin = new Thickness(padding, padding, padding, padding),
            };
            // Text comes from the view model's LanguageVM, so every caption follows whatever
            // language object it holds.
            lblPasswordSetting.SetBinding(Label.TextProperty, "LanguageVM.Title");

            // Warning Message
            var lblWarningMessage = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_88"],
                Margin = new Thickness(padding, 0, padding, strokeWidth),
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Red
            };
            // Warning text and its visibility are bound separately, so the view model can keep a
            // message while hiding it.
            lblWarningMessage.SetBinding(Label.TextProperty, "WarningMessage");
            lblWarningMessage.SetBinding(Label.IsVisibleProperty, "IsShowWarning");

            // Current Password
            var lblCurrentPassword = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_88"],
                Margin = new Thickness(padding, 0, padding, strokeWidth),
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            lblCurrentPassword.SetBinding(Label.TextProperty, "LanguageVM.CurrentPassword");
            // The current-password label and entry appear only while IsEditPassword is true.
            lblCurrentPassword.SetBinding(Label.IsVisibleProperty, "IsEditPassword");

            // New Password
            var lblNewPassword = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_88"],
                Margin = new Thickness(padding, 0, padding, strokeWidth),
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            lblNewPassword.SetBinding(Label.TextProperty, "LanguageVM.NewPassword");
            // New password, confirm password and the effective date row all share
            // IsShowNewPassword, so they appear and disappear together.
            lblNewPassword.SetBinding(Label.IsVisibleProperty, "IsShowNewPassword");

            // Confirm New Password
            var lblConfirmPassword = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_88"],
                Margin = new Thickness(padding, 0, padding, strokeWidth),
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            lblConfirmPassword.SetBinding(Label.TextProperty, "LanguageVM.ConfirmPassword");
            lblConfirmPassword.SetBinding(Label.IsVisibleProperty, "IsShowNewPassword");

            // Lock Effective Date
            var lblLockEffectiveDate = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_88"],
                Margin = new Thickness(padding, 0, padding, strokeWidth),
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            lblLockEffectiveDate.SetBinding(Label.TextProperty, "LanguageVM.LockEffectiveDate");
            lblLockEffectiveDate.SetBinding(Label.IsVisibleProperty, "IsShowNewPassword");

            // Lock Time
            var lblLockTime = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_88"],
                Margin = new Thickness(padding, 0, padding, strokeWidth),
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            lblLockTime.SetBinding(Label.TextProperty, "LanguageVM.LockTime");
            // The lock time caption and the dropdown below share IsShowLockTime, independent of
            // the password flags.
            lblLockTime.SetBinding(Label.IsVisibleProperty, "IsShowLockTime");

            // Enter Current password
            var txtCurrentPassword = RenderTextView(true, padding, strokeWidth, false, 1);
            // Arguments map positionally to isPassword true, padding 20, session 5 (the vertical
            // margin) and numberOnly false, with the final 1 going to RenderTextView's strokeWidth
            // border parameter, not to the local strokeWidth.
            txtCurrentPassword.SetBinding(Entry.TextProperty, "CurrentPassword");
            txtCurrentPassword.SetBinding(Entry.IsVisibleProperty, "IsEditPassword");

            // Enter new password
            var txtNewPassword = RenderTextView(true, padding, strokeWidth, false, 1);
            txtNewPassword.SetBinding(Entry.TextProperty, "NewPassword");
            txtNewPassword.SetBinding(Entry.IsVisibleProperty, "IsShowNewPassword");

            // Enter confirm new password
            var txtConfirmNewPassword = RenderTextView(true, padding, strokeWidth, false, 1);
            txtConfirmNewPassword.SetBinding(Entry.TextProperty, "ConfirmPassword");
            txtConfirmNewPassword.SetBinding(Entry.IsVisibleProperty, "IsShowNewPassword");

            // Horizontal row holding the date frame, which fills the space, and the time frame,
            // which sits at the end.
            StackLayout slDateTime = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            //Date Picker
            var dpDate = new BorderlessDatePicker
            {
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = Color.Black,
                Format = "yyyy/MM/dd"
            };
            // Label.IsVisibleProperty is the inherited VisualElement property, so it works on the
            // picker and on the frames and dropdown below.
            dpDate.SetBinding(Label.IsVisibleProperty, "IsShowNewPassword");
            // EffectiveDate passes through DateDisplayConverter created with "ConvertDate"; the
            // time picker uses the same converter type with "Time".
            dpDate.SetBinding(BorderlessDatePicker.DateProperty, "EffectiveDate", converter: new DateDisplayConverter("ConvertDate"));

            // The frame supplies the grey outline the borderless picker lacks; its 5-unit right
            // margin plus the time frame's 5-unit left margin leave a 10-unit gap between them.
            var frmDatePicker = new Frame()
            {
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(padding, strokeWidth, strokeWidth, strokeWidth),
                OutlineColor = Color.FromHex("#D6D6D6"),
                CornerRadius = 0,
                Padding = new Thickness(paddingDouble, 1f, paddingDouble, 0),
                HasShadow = false,
                Content = dpDate
            };
            // The frame is hidden along with its picker so no empty outline stays on screen.
            frmDatePicker.SetBinding(Label.IsVisibleProperty, "IsShowNewPassword");
            slDateTime.Children.Add(frmDatePicker);

            var timePicker = new BorderlessTimePicker
            {
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.Black,
                Format = "HH:mm"
            };
            timePicker.SetBinding(Label.IsVisibleProperty, "IsShowNewPassword");
            // EffectiveTime is shown in 24-hour HH:mm form.
            timePicker.SetBinding(BorderlessTimePicker.TimeProperty, "EffectiveTime", converter: new DateDisplayConverter("Time"));

            // Margins mirror the date frame: 5 toward the middle and 20 at the card's right edge.
            var frmTimePicker = new Frame()
            {
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(strokeWidth, strokeWidth, padding, strokeWidth),
                OutlineColor = Color.FromHex("#D6D6D6"),
                CornerRadius = 0,
                Padding = new Thickness(paddingDouble, 1f, paddingDouble, 1f),
                HasShadow = false,
                Content = timePicker
            };
            frmTimePicker.SetBinding(Label.IsVisibleProperty, "IsShowNewPassword");
            slDateTime.Children.Add(frmTimePicker);

            // LockTimeOptions
            lockTimeOptions = new DropDownMenuView
            {
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(padding, strokeWidth, padding, strokeWidth),
            };
            // Items come from LockTimeOptions; the chosen item is reported back through the
            // LockTimeSelected binding on ItemSelecetedEventProperty.
            lockTimeOptions.SetBinding(DropDownMenuView.ItemsSourceProperty, "LockTimeOptions");
            lockTimeOptions.SetBinding(DropDownMenuView.ItemSelecetedEventProperty, "LockTimeSelected");
            lockTimeOptions.SetBinding(Label.IsVisibleProperty, "IsShowLockTime");

            // BUTTONS
            //Finish Button
            var btnCancel = new Button
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_88"],
                Margin = new Thickness(0, 0, paddingDouble, 0),
                WidthRequest = ((widthRequest - 40 - 20) / 2),
                HorizontalOptions = LayoutOptions.Start,
            };
            // Cancel is wired with a Clicked handler in code instead of a command, so it closes
            // the popup through Finish_Clicked without involving the view model.
            btnCancel.SetBinding(Button.TextProperty, "LanguageVM.Cancel");
            btnCancel.Clicked += Finish_Clicked;


            var btnOk = new Button
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_FF"],
                Margin = new Thickness(paddingDouble, 0, 0, 0),
                WidthRequest = ((widthRequest - 40 - 20) / 2),
                HorizontalOptions = LayoutOptions.End,
            };
            btnOk.SetBinding(Button.TextProperty, "LanguageVM.OK");
            // OK only runs the bound command; nothing on this page closes the popup after OK.
            btnOk.SetBinding(Button.CommandProperty, "OkClicked");

            StackLayout spStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
            };
            // Cancel is added first, so it sits on the left and OK on the right.
            spStackLayout.Children.Add(btnCancel);
            spStackLayout.Children.Add(btnOk);
            spStackLayout.Margin = new Thickness(padding, padding, padding, padding);

            // IOS-SPECIFIC 
            if (Utils.Utils.IsIOS)
            {
                // On iOS only, the date picker gets its own height and margin; apart from this
                // both branches build the same content.
                dpDate.HeightRequest = 50;
                dpDate.Margin = new Thickness(padding, strokeWidth, padding, strokeWidth);

                // Child order sets the vertical order of the form; Spacing 0 leaves the gaps to
                // each control's margin, and the ScrollView lets the card scroll when it does not
                // fit.
                var slContent_IOS = new StackLayout
                {
                    WidthRequest = widthRequest,
                    BackgroundColor = Color.White,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children = {
                        lblPasswordSetting,
                        lblWarningMessage,
                        lblCurrentPassword,
                        txtCurrentPassword,
                        lblNewPassword,
                        txtNewPassword,
                        lblConfirmPassword,
                        txtConfirmNewPassword,
                        lblLockEffectiveDate,
                        slDateTime,
                        lblLockTime,
                        lockTimeOptions,
                        spStackLayout,
                    }
                };
                return new ScrollView()
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Content = slContent_IOS
                };
            }
            else
            {
                var slContent = new StackLayout
                {
                    WidthRequest = widthRequest,
                    BackgroundColor = Color.White,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children = {
                        lblPasswordSetting,
                        lblWarningMessage,
                        lblCurrentPassword,
                        txtCurrentPassword,
                        lblNewPassword,
                        txtNewPassword,
                        lblConfirmPassword,
                        txtConfirmNewPassword,
                        lblLockEffectiveDate,
                        slDateTime,
                        lblLockTime,
                        lockTimeOptions,
                        spStackLayout,
                    }
                };
                return new ScrollView()
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Content = slContent
                };
            }
        }

        /// <summary>
        /// Builds one bordered entry: session is the top and bottom margin, padding the left and
        /// right margin, and numberOnly switches to the numeric keyboard. The border is strokeWidth
        /// on iOS and two wider elsewhere, so the default 1 becomes 3.
        /// </summary>
        private BorderEntry RenderTextView(bool isPassword = false, int padding = 20, int session = 5, bool numberOnly = false, int strokeWidth = 1)
        {
            BorderEntry txtBorderEntry = new BorderEntry
            {
                BorderEntryColorHex = "#D6D6D6",
            };

            txtBorderEntry.StrokekWidth = Utils.Utils.IsIOS ? strokeWidth : (strokeWidth + 2);
            txtBorderEntry.Style = (Style)Xamarin.Forms.Application.Current.Resources["ENTRY_REGULAR_16_44"];
            txtBorderEntry.HeightRequest = 50;
            txtBorderEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            txtBorderEntry.Margin = new Thickness(padding, session, padding, session);
            txtBorderEntry.IsPassword = isPassword;
            txtBorderEntry.Keyboard = numberOnly ? Keyboard.Numeric : Keyboard.Default;

            return txtBorderEntry;
        }

        /// <summary>
        /// Calls the overridden OnBackGroundClickedHandle, which shows the status bar again and
        /// then runs the base handling, so Cancel behaves like a background tap.
        /// </summary>
        void Finish_Clicked(object sender, EventArgs e)
        {
            ShowStatusBar();
            OnBackGroundClickedHandle();
        }

        public PasswordSettingPopupPage(PasswordSettingViewModel vm)
        {
            _viewModel = vm;
            // CreateView runs here, before the message subscription, which is what guarantees
            // lockTimeOptions exists when a SetDropdownMenu message arrives.
            SetViewContent(CreateView(), vm, eNavigationMessage.CloseMailPopup, false);

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.SetDropdownMenu.ToString(), (obj) =>
            {
                // Unsubscribes on the first delivery, so only one SetDropdownMenu message is ever
                // applied; later ones are ignored.
                MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.SetDropdownMenu.ToString());
                // A null Parameter leaves the selection untouched, but the subscription has
                // already been removed, so such a message still uses up the one delivery.
                if (obj.Parameter != null)
                {
                    // The Parameter is unboxed to int as the item position; a boxed value of any
                    // other type throws InvalidCastException here.
                    lockTimeOptions.SetItemSelection((int)obj.Parameter);

                }
            });
        }

        /// <summary>
        /// Showing the status bar before the base handling means it is restored whether the popup
        /// closes through Cancel or through this handler.
        /// </summary>
        public override void OnBackGroundClickedHandle()
        {
            ShowStatusBar();
            base.OnBackGroundClickedHandle();
        }

        /// <summary>
        /// A tap outside the popup also restores the status bar before the base class decides
        /// whether the tap dismisses it.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            ShowStatusBar();
            return base.OnBackgroundClicked();
        }
    }
}
