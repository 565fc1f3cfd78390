/*
 * Builds a popup for entering a mail recipient address and subject, with a save button, in code
 * rather than markup. The constructor builds the view first and then hands it and the view model
 * to the base page, so the binding paths used here are read from that view model. Focusing either
 * input hides the status bar, and it is shown again on the iOS save click or on a background tap.
 * The background-tap paths also detach the subject entry's handlers before the base class closes
 * the popup.
 */
using System;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.Views.Base;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace WelmeBex.Views.Popup
{
	public class MailSettingPopupPage: BaseStackPopupPage
	{
        private const int SUBJECT_MAXIMUM_LENGTH = 128;
        private Entry inputSubject;
        private Entry inputAddress;

        /// <summary>
        /// Lays out title, address row, subject row and save button top to bottom, and stores both
        /// entries in fields for the event handlers.
        /// </summary>
        public View CreateView()
        {
            var screenSize = DependencyService.Get<INativeApp>().GetScreenSize();
            var medium = 20;
            // Popup width is the screen width minus 26, so a 375-wide screen gives 349.
            var width = screenSize[0] - 26;

            //下記viewの順にに表示
            //「メールの登録」
            var title = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                Margin = new Thickness(medium, medium, medium, 0)
            };
            title.SetBinding(Label.TextProperty, "LanguageVM.MailTitle");

            //「送信先」
            var labelReceiver = new Label
            {
                WidthRequest = 66,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_88"],
            };
            labelReceiver.SetBinding(Label.TextProperty, "LanguageVM.MailReceiver");

            //「件名」
            var labelSubject = new Label
            {
                WidthRequest = 66,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_88"],
            };
            labelSubject.SetBinding(Label.TextProperty, "LanguageVM.MailSubject");

			//入力欄
			inputAddress = new Entry
			{
				Style = (Style)Application.Current.Resources ["ENTRY_REGULAR_14_44"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = width - 106
			};
			inputAddress.SetBinding (Entry.TextProperty, "MailAddress");
            // Removing before adding keeps the handler attached at most once if this method runs
            // again.
            inputAddress.Focused -= Input_Focused;
            inputAddress.Focused += Input_Focused;

            inputSubject = new Entry
            {
                Style = (Style)Application.Current.Resources["ENTRY_REGULAR_14_44"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = width - 106
            };
            inputSubject.TextChanged -= InputSubject_TextChanged;
            // The handler is attached before the binding, so any text the binding pushes in also
            // passes the length check once a binding context exists.
            inputSubject.TextChanged += InputSubject_TextChanged;
            inputSubject.Focused -= Input_Focused;
            inputSubject.Focused += Input_Focused;
            inputSubject.SetBinding(Entry.TextProperty, "MailSubject");

			// On iOS both entries get a fixed height of 35; other platforms keep the style's
			// height.
			if (Utils.Utils.IsIOS) {
				inputSubject.HeightRequest = 35;
				inputAddress.HeightRequest = 35;
			}

			//入力欄
			var stackLayoutAddress = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness (medium, 40, medium, 40),
				Spacing = 0
			};
			stackLayoutAddress.Children.Add (labelReceiver);
			stackLayoutAddress.Children.Add (inputAddress);
					
			//入力欄
			var stackLayoutContent = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness (medium, 0, medium, 0),
				Spacing = 0
			};
			stackLayoutContent.Children.Add (labelSubject);
			stackLayoutContent.Children.Add (inputSubject);

			//保存ボタン
			var buttonSave = new Button {
				Style = (Style)Application.Current.Resources ["BUTTON_ROBOTO_REGULAR_16_FF"],
				Margin = new Thickness (medium, 40, medium, medium),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			buttonSave.SetBinding (Button.TextProperty, "LanguageVM.Save");
			// Saving goes through the bound SaveClick command; this page does not read the entries
			// itself.
			buttonSave.SetBinding (Button.CommandProperty, "SaveClick");

			// Only on iOS does pressing save also restore the status bar that focusing an input
			// hid.
			if(Utils.Utils.IsIOS)
			{
				buttonSave.Clicked -= Finish_Clicked;
				buttonSave.Clicked += Finish_Clicked;
			}

			//ポップアップ全体
			var popupRoot = new StackLayout {
				WidthRequest = width,
				BackgroundColor = Color.White,
				Spacing = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
			};
			popupRoot.Children.Add (title);
			popupRoot.Children.Add (stackLayoutAddress);
			popupRoot.Children.Add (stackLayoutContent);
			popupRoot.Children.Add (buttonSave);

            return popupRoot;
        }

        /// <summary>
        /// ボタン押す
        /// </summary>
        private void Finish_Clicked(object sender, System.EventArgs e)
        {
            this.ShowStatusBar();
        }

        /// <summary>
        /// 入力ボックスにタッチ
        /// </summary>
		private void Input_Focused(object sender, FocusEventArgs e)
		{
			// 画面戻った時に、このイベントがまだトリガーされる（改善）
			if (BindingContext == null)
			{
				return;
			}
			// Hides the status bar while the user types; it is shown again by the save click on
			// iOS or a background tap.
			HiddenStatusBar();
		}

        /// <summary>
        /// 件名が128文字まで入ってきます
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputSubject_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 画面戻った時に、このイベントがまだトリガーされる（改善
            if (BindingContext == null)
            {
                return;
            }

            // Any change that would exceed 128 characters is undone as a whole, so typing a 129th
            // character restores the previous 128, and a long paste is dropped entirely.
            if (e.NewTextValue.Length > SUBJECT_MAXIMUM_LENGTH)
            {
                ((Entry)sender).Text = e.OldTextValue;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MailSettingPopupPage (MailSettingModel vm)
		{
            // CreateView must run first, because the background-tap overrides use the entry fields
            // it assigns.
            SetViewContent(CreateView(), vm, eNavigationMessage.CloseMailPopup, false);
        }

        /// <summary>
        /// Restores the status bar and detaches the subject entry's handlers before the base class
        /// closes the popup.
        /// </summary>
        public override void OnBackGroundClickedHandle()
        {
            this.ShowStatusBar();
            inputSubject.TextChanged -= InputSubject_TextChanged;
            inputSubject.Focused -= Input_Focused;
            base.OnBackGroundClickedHandle();
        }

        /// <summary>
        /// Does the same cleanup as OnBackGroundClickedHandle and then returns whatever the base
        /// class decides.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            this.ShowStatusBar();
            inputSubject.TextChanged -= InputSubject_TextChanged;
            inputSubject.Focused -= Input_Focused;
            return base.OnBackgroundClicked();
        }
    }
}
