/*
 * Builds a Xamarin.Forms screen for editing a distributor's local phone, name, long-distance phone
 * and email, plus Apply and Choose-from-list buttons. Each field is bound two-way to a
 * DistributorInformationModel, and each button's command and text are bound to it as well.
 * PageContent and ContentViewModel each create their object on first read and return the same
 * instance afterwards. The constructor subscribes to DistributorSelected, which PageRemoved
 * removes; SubscribeToMessages adds close, show-list and alert handlers, which
 * UnsubscribeFromMessages removes. Both phone entries share one TextChanged filter that rejects
 * decimal separators and over-long input.
 */
using System;
using Xamarin.Forms;
using WelmeBex.ViewModels;
using WelmeBex.Models;
using WelmeBex.Views.Customs;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views.Base;

namespace WelmeBex.Views
{
    public class DistributorInformationScreen : BaseContentPage
    {
        /// <summary>
        /// Cached root view, built once by CreateDistributorSettingView so the bindings are set up
        /// only one time.
        /// </summary>
        View _content;
        /// <summary>
        /// Created lazily by ContentViewModel; also used directly by the DistributorSelected
        /// handler.
        /// </summary>
        DistributorInformationModel _model;

        public DistributorInformationScreen()
        {
            // This subscription lasts from construction until PageRemoved. It relies on _model
            // having been created through ContentViewModel before a DistributorSelected message
            // arrives, and the message Parameter must be a Distributor.
            MessagingCenter.Subscribe<NavigationMessage>(this,eNavigationMessage.DistributorSelected.ToString(),(obj)=>
            {
                _model.DistributorSelected((Distributor)obj.Parameter);
            });
        }

        protected override View PageContent
        {
            get
            {
                if (this._content == null)
                {
                    this._content = CreateDistributorSettingView();
                }

                return this._content;
            }
        }

        protected override ScreenViewModel ContentViewModel
        {
            get
            {
                if (this._model == null)
                    _model = new DistributorInformationModel();

                return this._model;
            }
        }

        public View CreateDistributorSettingView()
        {
            // Screen width from the base page. For example, with a width of 400 the local entry
            // requests 288 and the long-distance entry requests 330.
            int Width = ScreenSize[0];
            int strokeWidth = 3;

            // Device.OnPlatform's first action runs only on iOS, so the stroke width is 1 there
            // and stays 3 on every other platform.
            Device.OnPlatform(() =>
            {
                strokeWidth = 1;
            });

            var LocalizedText = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_12_88"], Margin = new Thickness(13, 15, 0, 15) };
            LocalizedText.SetBinding(Label.TextProperty, "LanguageVM.DistributorInformation");

            var lclnumber = RenderDistributorTitle();
            lclnumber.SetBinding(Label.TextProperty, "LanguageVM.PhoneLocal");

            var entrylcl = RenderTextView(true, strokeWidth);
            entrylcl.BorderEntryColorHex = "#03AAD6";
            entrylcl.WidthRequest = Width - 112;
            entrylcl.SetBinding(Entry.TextProperty, "PhoneNumberLocal", BindingMode.TwoWay);

            // Detaching before attaching means the filter handler is never registered twice on
            // this entry.
            entrylcl.TextChanged -= PhoneNumberLocal_TextChanged;
            entrylcl.TextChanged += PhoneNumberLocal_TextChanged;

            var DistributorNameTitle = RenderDistributorTitle();
            DistributorNameTitle.SetBinding(Label.TextProperty, "LanguageVM.Name");
            var entryName = RenderTextView(false, strokeWidth);
            entryName.SetBinding(Entry.TextProperty, "DistributorName", BindingMode.TwoWay);

            var lng = RenderDistributorTitle();
            lng.SetBinding(Label.TextProperty, "LanguageVM.PhoneDistance");

            Label lng_title = new Label { Text = "+", Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_16_44"], Margin = new Thickness(11, 0, 23, 0), VerticalOptions = LayoutOptions.Center };

            // Passes a stroke of 0 and then replaces the style; this entry sits inside LngFrame
            // beside the "+" label instead of standing alone.
            var entrylng = RenderTextView(true,0);
            entrylng.Style = (Style)Xamarin.Forms.Application.Current.Resources["ENTRY_REGULAR_16_44"];
            entrylng.WidthRequest = Width - 70;
            entrylng.VerticalOptions = LayoutOptions.Center;
            entrylng.SetBinding(Entry.TextProperty, "PhoneNumberLongDistance", BindingMode.TwoWay);

            // The long-distance entry reuses the same filter as the local one, so both phone
            // fields follow one rule.
            entrylng.TextChanged -= PhoneNumberLocal_TextChanged;
            entrylng.TextChanged += PhoneNumberLocal_TextChanged;

            var LngFrame = new BorderStackView
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Children = { lng_title, entrylng },
                Margin = new Thickness(13, 0, 13, 0)
            };

            var EmailTitle = RenderDistributorTitle();
            EmailTitle.SetBinding(Label.TextProperty, "LanguageVM.Email");

            var entryEmail = RenderTextView(false, strokeWidth);
            entryEmail.SetBinding(Entry.TextProperty, "EmailSender", BindingMode.TwoWay);

            // The order of these children is the top-to-bottom order of the form.
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions=LayoutOptions.FillAndExpand,
                HorizontalOptions=LayoutOptions.FillAndExpand,
                Spacing=0,
                Children = {
                    LocalizedText,
                    RenderSeparator(),
                    lclnumber,
                    entrylcl,
                    DistributorNameTitle,
                    entryName,
                    lng,
                    LngFrame,
                    EmailTitle,
                    entryEmail
                }
            };

            var ApplyButton = new Button { Style = (Style)Xamarin.Forms.Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_FF"], HeightRequest = 50, BorderWidth = 0,BorderRadius =0 ,HorizontalOptions=LayoutOptions.FillAndExpand};
            ApplyButton.SetBinding(Button.CommandProperty, "ApplyClicked");
            ApplyButton.SetBinding(Button.TextProperty, "LanguageVM.Apply");

            var ChoosFromListButton = new Button { Style = (Style)Xamarin.Forms.Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_FF"], HeightRequest = 50, BorderWidth = 0,BorderRadius=0,HorizontalOptions=LayoutOptions.FillAndExpand};
            ChoosFromListButton.SetBinding(Button.CommandProperty, "ChooseFromListClicked");
            ChoosFromListButton.SetBinding(Button.TextProperty, "LanguageVM.ChooseFromList");

            // VerticalOptions End keeps the button row at the bottom, and FillAndExpand on both
            // buttons makes them share its width.
            var bottomlayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions=LayoutOptions.End,
                Spacing =0,
                Children = { ApplyButton,ChoosFromListButton }
            };

            // Wraps the form and the button row; this is the view PageContent caches and returns.
            var fullLayout = new StackLayout
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { layout, bottomlayout }
            };

            return fullLayout;
        }

        /// <summary>
        /// Reverts any edit whose new text contains '.' or ',' or is longer than 15 characters. For
        /// example, a 15-digit number is kept, but typing a 16th digit restores the previous text.
        /// Setting Text raises TextChanged again with the old value, which passes the check and
        /// ends the cycle.
        /// </summary>
        void PhoneNumberLocal_TextChanged(object sender, TextChangedEventArgs e)
        {
            // With no BindingContext the filter does nothing, so any text is accepted until a
            // context is set.
            if (BindingContext == null)
                return;

            if(e.NewTextValue.Contains(".")||e.NewTextValue.Contains(",")|| e.NewTextValue.Length>15)
            {
                Entry entry = (Entry)sender;
                entry.Text = e.OldTextValue;
            }
        }

        /// <summary>
        /// Builds a bordered entry with the gray border color by default. When numberOnly is true
        /// it gets the numeric keyboard; the caller may later override the color, style or width.
        /// </summary>
        BorderEntry RenderTextView(bool numberOnly=false,int strokeWidth=3)
        {
            BorderEntry entry = new BorderEntry
            {
                BorderEntryColorHex = "#D6D6D6",
                StrokekWidth = strokeWidth,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["ENTRY_REGULAR_16_44"],
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin= new Thickness(13, 0, 13, 0)
            };

            entry.Keyboard = numberOnly ? Keyboard.Numeric : Keyboard.Default;

            return entry;
        }

        /// <summary>
        /// Shared styling for the field caption labels; callers bind their text afterwards.
        /// </summary>
        private Label RenderDistributorTitle()
        {
            return new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_44"],
                Margin = new Thickness(13, 10, 0, 10)
            };
        }

        /// <summary>
        /// Each of the three subscriptions added here is removed in UnsubscribeFromMessages, so the
        /// two overrides must be changed together.
        /// </summary>
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CloseDistributorPopup.ToString(), (obj) =>
            {
                Finish();
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowDistributorListScreen.ToString(), (obj) =>
            {
                // The message Parameter must be a Distributor; its fields seed the list screen.
                OpenChooseFromList((Distributor)obj.Parameter);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowAlertDialog.ToString(), (navigationMessage) => {
                ShowAlert(navigationMessage.Title,navigationMessage.Message);
            });
        }

        /// <summary>
        /// Marshals the alert onto the UI thread so it can be shown no matter which thread
        /// published the message. The returned task is not awaited.
        /// </summary>
        private void ShowAlert(string title,string msg)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(title,msg ,WelmeBex.Localize.Resource.AppResources.CLOSE);
            });
        }

        /// <summary>
        /// Removes only the constructor's DistributorSelected subscription; the other three are
        /// handled by UnsubscribeFromMessages.
        /// </summary>
        public override void PageRemoved()
        {
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.DistributorSelected.ToString());
            base.PageRemoved();
        }

        /// <summary>
        /// Pushes a new list screen built from the given distributor's locale, phones, name and
        /// email; obj must be non-null.
        /// </summary>
        private void OpenChooseFromList(Distributor obj)
        {
            DistributorListScreen d_popup = new DistributorListScreen(obj.Locale,obj.phone,obj.phone_long,obj.name,obj.e_mail);
            Navigation.PushAsync(d_popup);
        }

        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CloseDistributorPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowDistributorListScreen.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowAlertDialog.ToString());
        }

        /// <summary>
        /// async void so the CloseDistributorPopup handler can call it directly; it pops the top
        /// page off this page's navigation stack.
        /// </summary>
        async void Finish()
        {
            await Navigation.PopAsync();
        }
    }
}
