/*
 * Builds, in code, a buzzer settings popup as one white column sized to the screen width. It holds
 * a volume row with an icon and a seek bar, a notification header, five on/off rows and a Done
 * button. Each row takes its text, icons and actions from bindings on the view model, which
 * becomes the page BindingContext before any row is made. Row spacing comes from a margin computed
 * once from the screen height and cached in a field; the header's margin reads that cache, so the
 * volume row has to be built first. The close handler disposes the seek bar before the base page
 * handles the close.
 */
using WelmeBex.ViewModels;
using WelmeBex.Views.Base;
using Xamarin.Forms;
using WelmeBex.Converter;
using WelmeBex.Views.Customs;
using WelmeBex.Utils;
using ImageButton = WelmeBex.Views.Customs.ImageButton;

namespace WelmeBex
{
    public class BuzzerSettingPopupPage : BaseStackPopupPage
    {
		/// <summary>
		/// Computed on first read and then cached: (screen height - 400) / 20 in integer division,
		/// floored at 0. The height is element 1 of GetScreenSize. For a height of 800 this gives
		/// 20, for 410 it gives 0, and for 300 it gives -5, which is clamped to 0.
		/// </summary>
		private int _verticalMargin
		{ 
			get 
			{
				// -1 marks the margin as not yet computed. The field initializer sets it before
				// the constructor body runs, so the first read on the constructor path still sees
				// it.
				if(_instanceMargin == -1)
				{
					int [] screenSizeArray = DependencyService.Get<INativeApp>().GetScreenSize();
					_instanceMargin = (screenSizeArray[1] - 400) / 20;
					_instanceMargin = _instanceMargin < 0 ? 0 : _instanceMargin;
				}
				return _instanceMargin;
			} 
		}
		/// <summary>
		/// Reads _instanceMargin directly rather than _verticalMargin, so it only holds the right
		/// value once _verticalMargin has been read. Before that it gives -1 + 5 = 4.
		/// </summary>
		private int _headerVerticalMargin 
		{
			get { return _instanceMargin + 5; }
		}

		private int _instanceMargin = -1;
        private int _horizontalPadding = 20;
        private ExtendSeekBar _buzzView;

        public BuzzerSettingPopupPage(BuzzerSettingPopupViewModel vm)
        {
            SetViewContent(CreateBuzzerSettingView(vm), vm, eNavigationMessage.CloseBuzzerVolumePopup, false);
        }

        private View CreateBuzzerSettingView(BuzzerSettingPopupViewModel model)
        {
            BindingContext = model;
            // The column is the screen width minus 20 on each side, so a 360-wide screen gives
            // 320, used as both the minimum and the requested width.
            int view_width = DependencyService.Get<INativeApp>().GetScreenSize()[0] - (2 * _horizontalPadding);
            StackLayout page_stack = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                MinimumWidthRequest = view_width,
                WidthRequest = view_width
            };

            // The volume row has to come first: its margins trigger the lazy _verticalMargin
            // computation that the header row's _headerVerticalMargin depends on.
            View buzze_setting = RenderVolumeSettingRow(model);
            page_stack.Children.Add(buzze_setting);

            View Notification_section = RenderHeaderSection("LanguageVM.Notification");
            page_stack.Children.Add(Notification_section);

            View power_on_setting = RenderSettingRow("LanguageVM.PowerOn", "AtPowerOn", "PowerOnClick");
            page_stack.Children.Add(power_on_setting);

            View power_off_setting = RenderSettingRow("LanguageVM.PowerOff", "AtPowerOff", "PowerOffClick");
            page_stack.Children.Add(power_off_setting);

            View end_heating_setting = RenderSettingRow("LanguageVM.HeatCompleted", "AtEndOfHeating", "HeatCompletedClick");
            page_stack.Children.Add(end_heating_setting);

            View autoshutdown_setting = RenderSettingRow("LanguageVM.AutomaticShutdown", "WhenTheAutoShutdownFunction", "AutomaticShutdownClick");
            page_stack.Children.Add(autoshutdown_setting);

            View end_charging_setting = RenderSettingRow("LanguageVM.EndOfCharging", "WhenBatteryChargeFunctionEnd", "EndCharingClick");
            page_stack.Children.Add(end_charging_setting);

            View doneBtn = RenderDoneButton(model);
            page_stack.Children.Add(doneBtn);

            return page_stack;
        }

        /// <summary>
        /// The row is a label that fills the spare width, with a 30x30 image button at the right.
        /// The same state property feeds the label colour through ColorDisplayConverter and the
        /// button image through ImageDisplayConverter, both given "SwitchOn", so text and icon
        /// change together. The button's click behaviour is bound by property name to
        /// onClickProperty on the view model.
        /// </summary>
        private View RenderSettingRow(string titleProperty, string iconSourceProperty, string onClickProperty)
        {
            StackLayout sectionLayout = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Horizontal
            };

            Label lblTitle = new Label()
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR"],
                FontSize = 16,
                HeightRequest = 20,
                Margin = new Thickness(_horizontalPadding, _verticalMargin, _horizontalPadding, _verticalMargin),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            lblTitle.SetBinding(Label.TextColorProperty, iconSourceProperty, converter: new ColorDisplayConverter("SwitchOn"));
            lblTitle.SetBinding(Label.TextProperty, titleProperty);
            sectionLayout.Children.Add(lblTitle);

			ImageButton imgButton = new ImageButton()
			{
				Aspect = Aspect.AspectFit,
				Margin = new Thickness(0, _verticalMargin, _horizontalPadding, _verticalMargin),
				HeightRequest = 30,
				WidthRequest = 30
			};
			imgButton.SetBinding(Image.SourceProperty, iconSourceProperty, converter: new ImageDisplayConverter("SwitchOn", null));
			imgButton.SetBinding(ImageButton.OnClickedProperty, onClickProperty);
			sectionLayout.Children.Add(imgButton);

			return sectionLayout;
        }

        /// <summary>
        /// The header's vertical margin is 5 more than a setting row's, for example 25 when the row
        /// margin is 20.
        /// </summary>
        private View RenderHeaderSection(string bindingProperty)
        {
            StackLayout sectionLayout = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Horizontal
            };

            Label lblTitle = new Label()
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_16_44"],
                HeightRequest = 20,
                Margin = new Thickness(_horizontalPadding, _headerVerticalMargin, _horizontalPadding, _headerVerticalMargin),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            lblTitle.SetBinding(Label.TextProperty, bindingProperty);
            sectionLayout.Children.Add(lblTitle);

			return sectionLayout;
        }

        private View RenderVolumeSettingRow(BuzzerSettingPopupViewModel model)
        {
            StackLayout sectionLayout = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Horizontal
            };

            Image imgVolume = new Image()
            {
                Source = ImageSource.FromFile("icon_volume.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = new Thickness(_horizontalPadding, _verticalMargin, _horizontalPadding, _verticalMargin)
            };
            // The fixed icon_volume.png is only the starting image; this binding sets the source
            // from BuzzerEnable through ImageDisplayConverter.
            imgVolume.SetBinding(Image.SourceProperty, "BuzzerEnable", converter: new ImageDisplayConverter("BuzzerEnable", null));
            sectionLayout.Children.Add(imgVolume);

            _buzzView = new ExtendSeekBar(true)
            {
                Margin = new Thickness(0, _verticalMargin, _horizontalPadding, _verticalMargin)
            };
            // The slider's top value is BUZZER_VOLUME_MAX from the Bluetooth write-setting IDs,
            // and its position is bound to BuzzerVolume.
            _buzzView.MaxValue = WelmeBex.Bluetooth.WriteSettingCommandID.BUZZER_VOLUME_MAX;
            _buzzView.BackgroundColor = Color.Transparent;
            _buzzView.HorizontalOptions = LayoutOptions.FillAndExpand;
            _buzzView.SetBinding(ExtendSeekBar.ValueProperty, "BuzzerVolume");
            sectionLayout.Children.Add(_buzzView);


            return sectionLayout;
        }

        /// <summary>
        /// Uses fixed margins (27 above, 20 below) rather than the screen-based ones. A tap runs
        /// the bound DoneBuzzerSettingClick command and also the Clicked handler, which closes the
        /// popup through OnBackGroundClickedHandle.
        /// </summary>
        private View RenderDoneButton(BuzzerSettingPopupViewModel model)
        {
            Button btn_Done = new Button()
            {
                FontFamily = "Roboto",
                FontSize = 15,
                BackgroundColor = Color.FromHex("#03AAD6"),
                TextColor = Color.White,
                HeightRequest = 60,
                Margin = new Thickness(_horizontalPadding, 27, _horizontalPadding, 20)
            };
            btn_Done.Clicked += (sender, e) =>
            {
                OnBackGroundClickedHandle();
            };
            btn_Done.SetBinding(Button.TextProperty, "LanguageVM.Done");
            btn_Done.SetBinding(Button.CommandProperty, "DoneBuzzerSettingClick");
            return btn_Done;
        }

        /// <summary>
        /// Closes through this override, including from the Done button, and disposes the seek bar
        /// first. The null check covers the case where the volume row was never built.
        /// </summary>
        public override void OnBackGroundClickedHandle()
        {
            if(_buzzView != null)
            {
                _buzzView.Dispose();
            }
            base.OnBackGroundClickedHandle();
        }
    }
}
