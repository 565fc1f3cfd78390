/*
 * Builds the popup for editing a heating condition: a name entry, a heat-level bar between minus
 * and plus buttons, a numeric completion-time entry, and Cancel/OK buttons, all bound by path to
 * the HeatingConditionItem given to the constructor. The constructor builds the view tree and
 * passes it, with the item, to SetViewContent. Entry handlers enforce input limits by putting back
 * the previous text: names over 128 bytes, and times that contain a dot or fall outside 1 to
 * COMPLETE_TIME_MAX. Cancel and OK run their bound commands and also close the popup through
 * OnBackGroundClickedHandle, which detaches the entry handlers first.
 */
using WelmeBex.Converter;
using WelmeBex.Localize.Resource;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.LanguagesModel;
using WelmeBex.Views.Base;
using WelmeBex.Views.Customs;
using System;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using ImageButton = WelmeBex.Views.Customs.ImageButton;

namespace WelmeBex
{
    public class CreatHeatingConditionPopupPage : BaseStackPopupPage
    {
        /// <summary>
        /// Kept as fields so the focus handlers can tell which entry fired and the close path can
        /// unsubscribe from both entries.
        /// </summary>
        private Entry _inputTime;
        private Entry _inputName;

        /// <summary>
        /// The view, item and close message are the same on every platform; only the last
        /// SetViewContent argument differs, true on iOS and false elsewhere.
        /// </summary>
        public CreatHeatingConditionPopupPage(HeatingConditionItem vm)
        {
            if (Xamarin.Forms.Device.RuntimePlatform.Equals("iOS"))
            {
                SetViewContent(CreateHeatingConditionView(vm), vm, eNavigationMessage.CloseShutdownTimePopup, true);
            }
            else
            {
                SetViewContent(CreateHeatingConditionView(vm), vm, eNavigationMessage.CloseShutdownTimePopup, false);
            }
        }

        private View CreateHeatingConditionView(HeatingConditionItem vm)
        {
            // Element 0 of the native screen size is used as the width; for example, a width of
            // 400 gives a viewWidth of 374, and every width below is derived from it.
            int[] screenSize = DependencyService.Get<INativeApp>().GetScreenSize();
            int margin = 20;
            int viewWidth = screenSize[0] - 26;

            var editTitleLb = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                Margin = new Thickness(margin, 10, margin, 0)
            };
            // Label texts use paths that start with LanguageVM, so they resolve against the
            // popup's binding context rather than against fixed strings.
            editTitleLb.SetBinding(Label.TextProperty, $"LanguageVM.{nameof(SelectHeatConditionItemTextViewModel.EditNickName)}");

            var editDescriptionLb = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"],
                Margin = new Thickness(margin, 10, margin, 0)
            };
            editDescriptionLb.SetBinding(Label.TextProperty, $"LanguageVM.{nameof(SelectHeatConditionItemTextViewModel.RuleNickName)}");

            _inputName = new Entry
            {
                TextColor = Color.FromHex("#888888"),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(margin, 20, margin, 0),

            };
            _inputName.TextChanged += Input_TextChanged;
            _inputName.Focused += Input_Focused;
            _inputName.SetBinding(Entry.TextProperty, $"{nameof(vm.HeatTitle)}");
            // The placeholder uses the same HeatTitle path as the text, but passes it through
            // StringDisplayConverter with "HeatTitle" as its argument.
            _inputName.SetBinding(Entry.PlaceholderProperty, $"{nameof(vm.HeatTitle)}", converter: new StringDisplayConverter("HeatTitle"));

            var tempuratureLabel = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                Margin = new Thickness(margin, 10, margin, 0)
            };
            tempuratureLabel.SetBinding(Label.TextProperty, $"LanguageVM.{nameof(SelectHeatConditionItemTextViewModel.HeatTempuratureLevel)}");

            var heatingConditionLabel = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"],
                Margin = new Thickness(margin, 10, margin, 0)
            };
            heatingConditionLabel.SetBinding(Label.TextProperty, $"LanguageVM.{nameof(SelectHeatConditionItemTextViewModel.RangeHeatTempuratureLevel)}");

            var minusButton = new ImageButton
            {
                WidthRequest = 30,
                HeightRequest = 30,
                Source = "down_btn.png",
                VerticalOptions = LayoutOptions.Center
            };
            // These command paths are string literals rather than nameof, so renaming the
            // view-model members will not produce a compile error here.
            minusButton.SetBinding(ImageButton.OnClickedProperty, "MinusHeatLevelTapped");

            // The bar width leaves room for its own 20+20 margin and the row's 20+20 margin (80),
            // plus the two 30-wide buttons (60); with viewWidth 374 the bar gets 234.
            var heatLevelBar = new LevelBar(4, Xamarin.Forms.Color.FromHex("#F5A623"), viewWidth - 80 - 60, LevelBarOrder.LeftToRight, 20)
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 20, 0),
            };
            heatLevelBar.SetBinding(LevelBar.LevelValueProperty, $"{nameof(vm.HeatLevel)}");
            heatLevelBar.SetBinding(LevelBar.ItemClickProperty, $"{nameof(vm.HeatBarItemClick)}");

            var plusButton = new ImageButton
            {
                WidthRequest = 30,
                HeightRequest = 30,
                Source = "up_btn.png",
                VerticalOptions = LayoutOptions.Center
            };
            plusButton.SetBinding(ImageButton.OnClickedProperty, "PlusHeatLevelTapped");

            var heatLevelLayout = new StackLayout
            {
                HeightRequest = 30,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(margin, 25, margin, 30),
                Children = { minusButton, heatLevelBar, plusButton }
            };


            var timeTitleLb = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                Margin = new Thickness(margin, 10, margin, 0)
            };
            timeTitleLb.SetBinding(Label.TextProperty, $"LanguageVM.{nameof(SelectHeatConditionItemTextViewModel.RegularCompleteTime)}");

            var rangeTimeLb = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"],
                Margin = new Thickness(margin, 10, margin, 0)
            };
            rangeTimeLb.SetBinding(Label.TextProperty, $"LanguageVM.{nameof(SelectHeatConditionItemTextViewModel.RangeCompleteTime)}");

            _inputTime = new Entry
            {
                TextColor = Color.FromHex("#888888"),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(margin, 20, margin, 0),
                Keyboard = Keyboard.Numeric
            };

            // On iOS both entries get a fixed 40 height, and the time entry also gets a bottom
            // margin of 20.
            if (Utils.Utils.IsIOS)
            {
                _inputName.HeightRequest = 40;
                _inputTime.HeightRequest = 40;
                _inputTime.Margin = new Thickness(margin, 20, margin, 20);
            }

            _inputTime.TextChanged += Time_TextChanged;
            _inputTime.Focused += Time_Focused;
            // The handlers are attached before the binding, but they return early while
            // BindingContext is null.
            _inputTime.SetBinding(Entry.TextProperty, $"{nameof(vm.RegularTimeComplete)}");

            // Two buttons share the inner width after the outer margins and the 7+7 gap between
            // them; with viewWidth 374 each is (374 - 40 - 14) / 2 = 160.
            var buttonWidth = (viewWidth - margin * 2 - 14) / 2;
            var cancelTimeButton = new Button
            {
                Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_88"],
                Margin = new Thickness(0, 0, 7, 0),
                WidthRequest = buttonWidth,
                HorizontalOptions = LayoutOptions.Start,
            };
            cancelTimeButton.SetBinding(Button.TextProperty, $"LanguageVM.{nameof(SelectHeatConditionItemTextViewModel.Cancel)}");
            cancelTimeButton.SetBinding(Button.CommandProperty, $"{nameof(vm.CancelTapped)}");
            // Cancel does two things: it runs CancelTapped through the command binding and closes
            // the popup through Finish_Clicked.
            cancelTimeButton.Clicked += Finish_Clicked;

            var okTimeButton = new Button
            {
                Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_FF"],
                Margin = new Thickness(7, 0, 0, 0),
                WidthRequest = buttonWidth,
                HorizontalOptions = LayoutOptions.End
            };
            okTimeButton.SetBinding(Button.TextProperty, $"LanguageVM.{nameof(SelectHeatConditionItemTextViewModel.Ok)}");
            okTimeButton.SetBinding(Button.CommandProperty, $"{nameof(vm.OkTapped)}");

            // OK does the same: it runs OkTapped through the binding, and OkClick closes the
            // popup.
            okTimeButton.Clicked += OkClick;

            var buttonGroup = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children = { cancelTimeButton, okTimeButton },
                Margin = new Thickness(margin, 0, margin, margin),
            };

            // The root stack is as wide as viewWidth and is centred, so the white card keeps a
            // 13-unit side gap on each side of the screen.
            return new StackLayout
            {
                WidthRequest = viewWidth,
                BackgroundColor = Color.White,
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    editTitleLb,
                    editDescriptionLb,
                    _inputName,

                    tempuratureLabel,
                    heatingConditionLabel,
                    heatLevelLayout,

                    timeTitleLb,
                    rangeTimeLb,
                    _inputTime,

                    buttonGroup
                }
            };
        }

        /// <summary>
        /// Clears an empty name's placeholder while the name entry has focus; Input_TextChanged
        /// restores "No Title" once the text changes to empty.
        /// </summary>
        private void Input_Focused(object sender, FocusEventArgs e)
        {
            if (base.BindingContext == null)
                return;

            // Hidden status bar
            HiddenStatusBar();

            Entry input = (Entry)sender;
            if (input == null)
                return;

            if (input.Equals(_inputName))
            {
                if (string.IsNullOrEmpty(input.Text))
                {
                    input.Placeholder = string.Empty;
                }
            }
        }

        /// <summary>
        /// Unlike the name entry, focusing the time entry also scrolls the popup to the bottom.
        /// </summary>
        private void Time_Focused(object sender, FocusEventArgs e)
        {
            if (base.BindingContext == null)
                return;

			// Hidden status bar
			HiddenStatusBar();

			// scroll to bottom
			scrollToBottom();
        }


        /// <summary>
        /// Adds nothing beyond the base behaviour.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        /// <summary>
        /// Empty text is accepted so the user can clear the field; any other invalid text is
        /// replaced with the previous value. Assigning input.Text raises this handler again, this
        /// time with the old value.
        /// </summary>
        private void Time_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (base.BindingContext == null)
                return;

            // input region
            Entry input = (Entry)sender;
            if (input == null)
                return;

            if (string.IsNullOrEmpty(input.Text))
                return;

            // Only "." is checked here; any other non-digit text fails the parse below.
            if (input.Text.Contains("."))
            {
                input.Text = e.OldTextValue;
                return;
            }
            int interval;
            // A failed parse leaves interval at 0, which the range check rejects; for example
            // "abc", "-" and "0" are all reverted, while "1" up to COMPLETE_TIME_MAX is kept.
            Int32.TryParse(e.NewTextValue, out interval);
            if (interval < 1 || interval > WelmeBex.Bluetooth.WriteSettingCommandID.COMPLETE_TIME_MAX)
            {
                input.Text = e.OldTextValue;
            }
        }

        private void Input_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (base.BindingContext == null)
                return;

            // input region
            Entry input = (Entry)sender;
            if (input == null)
                return;
            
            // The limit counts the bytes returned by Utils.GetBytes, not characters, so characters
            // that encode to several bytes use up more of the 128.
            int countChar = e.NewTextValue != null ? Utils.Utils.GetBytes(e.NewTextValue).Length : 0;
            if (countChar > 128)
            {
                // Revert input longer than 128 bytes
                input.Text = e.OldTextValue;
            }

            // This reads input.Text after any revert above, so the placeholder reflects the text
            // that stays in the entry.
            if (string.IsNullOrEmpty(input.Text))
            {
                input.Placeholder = "No Title";
            }
        }

        /// <summary>
        /// Restores the status bar hidden by the focus handlers, then closes the popup the same way
        /// Cancel does.
        /// </summary>
        private void OkClick(object sender, EventArgs e)
        {
            // Show status_bar
            ShowStatusBar();

            // Close popup
            OnBackGroundClickedHandle();
        }

        private void Finish_Clicked(object sender, EventArgs e)
        {
            // Show status_bar
            ShowStatusBar();

            // Close popup
            OnBackGroundClickedHandle();
        }
        /// <summary>
        /// Both Cancel and OK end here, so this is where the handlers on both entries are removed
        /// and the status bar is shown again.
        /// </summary>
        public override void OnBackGroundClickedHandle()
        {
			// Show status_bar
			ShowStatusBar();

            // The handlers are detached before the base closes the popup, so text or focus changes
            // during teardown no longer reach the validation code.
            _inputName.TextChanged -= Input_TextChanged;
            _inputTime.TextChanged -= Time_TextChanged;
            _inputName.Focused -= Input_Focused;
            _inputTime.Focused -= Time_Focused;

            // Close popup
            base.OnBackGroundClickedHandle();
        }
    }
}
