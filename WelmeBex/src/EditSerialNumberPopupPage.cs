/*
 * Builds, in code, a popup for editing an entry value, with optional model and CT-model choices
 * and inspection buttons. Every label, button, picker and the entry bind by property path to
 * EditSerialNumberViewModel, with texts taken from its LanguageVM. The constructor sets the view
 * model as BindingContext, builds the view, and hands it to the base SetViewContent. Each text
 * change is checked on a background task against the view model's Range rules, and a failing value
 * is replaced by the previous text on the main thread. Cancel closes through the base background
 * handler, which first detaches the text handler.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WelmeBex.Converter;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.LanguagesModel;
using WelmeBex.Views.Base;
using WelmeBex.Views.Customs;
using Xamarin.Forms;
using Xamarin.Forms.Markup;
using ImageButton = WelmeBex.Views.Customs.ImageButton;

namespace WelmeBex
{
	public class EditSerialNumberPopupPage : BaseStackPopupPage
	{
		/// <summary>
		/// Kept as a field so TextChangedHandle can read Range rules without casting
		/// BindingContext.
		/// </summary>
		private EditSerialNumberViewModel _viewModel;
		/// <summary>
		/// Kept as a field so OnBackgroundClicked can detach the TextChanged handler from it.
		/// </summary>
		private Entry input;

		public bool IsShowWarning;

		public bool IsPassword;

		public EditSerialNumberPopupPage(EditSerialNumberViewModel vm, eNavigationMessage screenKey)
		{
			_viewModel = vm;
			this.BindingContext = vm;
			SetViewContent(CreateView(), vm, screenKey, false);
		}

		View CreateView()
		{
			this.BindingContext = _viewModel;
			// Only the first element of the returned array is used, as the screen width for sizing
			// the popup.
			int[] SCREENSIZE = DependencyService.Get<INativeApp>().GetScreenSize();
			var margin = 20;
			var popupSideMargin = 10;
			// Worked example: a screen width of 375 gives 375 - (10 * 2 + 6) = 349.
			var popupWidth = SCREENSIZE[0] - (popupSideMargin * 2 + 6);

			// The three inspection buttons are shown only while IsShowModelCT is true, and each is
			// disabled while IsActive is false.
			var ledLayout = new StackLayout
			{
				Spacing = 0,
				Children =
				{
					new Label{
						Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_44"],
						Margin = new Thickness(margin,margin,margin,margin),
					}.Bind(Label.TextProperty, nameof(_viewModel.LanguageVM)+"."+nameof(EditSerialNumberTextViewModel.Electrical)
					),
					new Button {
						Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_FF"],
						Margin = new Thickness(14, 0, 14, 7),
					}.Bind(Button.TextProperty, nameof(_viewModel.LanguageVM)+"."+nameof(EditSerialNumberTextViewModel.LedInspect))
					 .Bind(Button.CommandProperty, nameof(_viewModel.LEDTapped))
					.Bind(Button.IsEnabledProperty, nameof(_viewModel.IsActive)),

					new Button {
						Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_FF"],
						Margin = new Thickness(14, 0, 14, 7),
					}.Bind(Button.TextProperty, nameof(_viewModel.LanguageVM)+"."+nameof(EditSerialNumberTextViewModel.MotorInspect))
					 .Bind(Button.CommandProperty, nameof(_viewModel.MotorTapped))
					.Bind(Button.IsEnabledProperty, nameof(_viewModel.IsActive)),

					new Button {
						Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_FF"],
						Margin = new Thickness(14, 0, 14, 0),
					}.Bind(Button.TextProperty, nameof(_viewModel.LanguageVM)+"."+nameof(EditSerialNumberTextViewModel.BladeAdjust))
					 .Bind(Button.CommandProperty, nameof(_viewModel.BladeAdjustTapped))
					.Bind(Button.IsEnabledProperty, nameof(_viewModel.IsActive)),

				}
			}.Bind(IsVisibleProperty, nameof(_viewModel.IsShowModelCT));
			var popupTitleLabel = new Label
			{
				Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_44"],
				Margin = new Thickness(margin, margin, margin, 0),
			}.Bind(Label.TextProperty, nameof(_viewModel.LanguageVM) + "." + nameof(EditSerialNumberTextViewModel.PopupTitle));

			var popupMessage = new Label
			{
				Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"],
				Margin = new Thickness(margin, 10, margin, 0),
			}.Bind(Label.TextProperty, nameof(_viewModel.LanguageVM) + "." + nameof(EditSerialNumberTextViewModel.PopupMessage));

			// Shown in red only while WarningVisible is true.
			var popupWarningLabel = new Label
			{
				Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"],
				Margin = new Thickness(margin, 10, margin, 0),
				TextColor = Color.Red
			}.Bind(Label.TextProperty, nameof(_viewModel.LanguageVM) + "." + nameof(EditSerialNumberTextViewModel.WarningMessage)).Bind(Label.IsVisibleProperty, nameof(_viewModel.WarningVisible));

			// The numeric keyboard only changes the on-screen keys; pasted or otherwise invalid
			// text is rejected in TextChangedHandle.
			this.input = new Entry
			{
				TextColor = Color.FromHex("#888888"),
				FontSize=20,
				Keyboard = Keyboard.Numeric,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(margin, 20, margin, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// Removing before adding keeps a single subscription even if CreateView runs more than
			// once.
			input.TextChanged -= TextChangedHandle;
			input.TextChanged += TextChangedHandle;
			// Entry.Text binds two-way by default, so InputText also receives a rejected value
			// until the handler puts back the old text.
			input.Bind(Entry.TextProperty, nameof(_viewModel.InputText)).Bind(Entry.IsEnabledProperty, nameof(_viewModel.IsActive));
			if (Utils.Utils.IsIOS)
			{
				input.HeightRequest = 40;
			}

			var RS03Label = new Label
			{
				Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"],
				Margin = new Thickness(margin, 10, margin, 0),
			}.Bind(Label.TextProperty, nameof(_viewModel.LanguageVM) + "." + nameof(EditSerialNumberTextViewModel.MachineModel))
			.Bind(Label.IsVisibleProperty, nameof(_viewModel.IsShowModel));

			// Both images bind to the same IsRS03 flag and differ only in the converter argument,
			// so ImageDisplayConverter decides which of the pair is drawn as chosen.
			var RS03Img = new ImageButton
			{
				Aspect = Aspect.AspectFit,
				WidthRequest = 30
			}.Bind(Image.SourceProperty, nameof(_viewModel.IsRS03), converter: new ImageDisplayConverter(nameof(_viewModel.IsRS03)))
			.Bind(ImageButton.OnClickedProperty, nameof(_viewModel.RS03Tapped));

			var RS0380Img = new ImageButton
			{
				Aspect = Aspect.AspectFit,
				WidthRequest = 30
			}.Bind(Image.SourceProperty, nameof(_viewModel.IsRS03), converter: new ImageDisplayConverter(ImageDisplayConverter.IsRS0380))
			.Bind(ImageButton.OnClickedProperty, nameof(_viewModel.RS0380Tapped));

			var RS03Text = new Label
			{
				Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_44"],
				Margin = new Thickness(0, 0, 30, 0),
				VerticalOptions = LayoutOptions.Center,
			}.Bind(Label.TextProperty, nameof(_viewModel.LanguageVM) + "." + nameof(EditSerialNumberTextViewModel.RS03));

			var RS0380Text = new Label
			{
				Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_44"],
				Margin = new Thickness(0, 0, 0, 0),
				VerticalOptions = LayoutOptions.Center,
			}.Bind(Label.TextProperty, nameof(_viewModel.LanguageVM) + "." + nameof(EditSerialNumberTextViewModel.RS0380));

			var RS0301And0380Layout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Fill,
				Orientation = StackOrientation.Horizontal,
				Children = { RS03Img, RS03Text, RS0380Img, RS0380Text },
				Margin = new Thickness(margin, 10, margin, 0),
			}.Bind(Label.IsVisibleProperty, nameof(_viewModel.IsShowModel));

			var changeCTModelTitle = new Label
			{
				Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_44"],
				Margin = new Thickness(margin, margin, margin, 0),
			}.Bind(Label.TextProperty, nameof(_viewModel.LanguageVM) + "." + nameof(EditSerialNumberTextViewModel.TapChange));

			// SelectedItem binds two-way by default, so picking an entry from ListModelNameCT
			// writes ModelNameCTCurrent, and the NotSelected text shows as the title while nothing
			// is picked.
			var changeCTModelPicker = new Picker
			{
				TextColor = Color.FromHex("#888888"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(margin, 20, margin, 0),
			}.Bind(Picker.ItemsSourceProperty, nameof(_viewModel.ListModelNameCT))
			.Bind(Picker.SelectedItemProperty, nameof(_viewModel.ModelNameCTCurrent))
			.Bind(Picker.IsEnabledProperty, nameof(_viewModel.IsActive)).Bind(Picker.TitleProperty, nameof(_viewModel.LanguageVM) + "." + nameof(EditSerialNumberTextViewModel.NotSelected));

			var changeCTModelLayout = new StackLayout
			{
				Spacing = 0,
				Children =
				{
					changeCTModelTitle,
					changeCTModelPicker,
				}
			}.Bind(Label.IsVisibleProperty, nameof(_viewModel.IsShowModelCT));

			// Worked example: with popupWidth 349, (349 - 40 - 14) / 2 = 147 by integer division;
			// the 14 covers the 7-unit inner margin on each button.
			int buttonWidth = (popupWidth - margin * 2 - 14) / 2;
			var cancelButton = new Button
			{
				Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_88"],
				Margin = new Thickness(0, 0, 7, 0),
				WidthRequest = buttonWidth,
				HorizontalOptions = LayoutOptions.Start,
			}.Bind(Button.TextProperty, nameof(_viewModel.LanguageVM) + "." + nameof(EditSerialNumberTextViewModel.CancelButtonName));
			// Cancel uses a Clicked event rather than a command so it closes through the same path
			// as a tap outside the popup.
			cancelButton.Clicked += Finish_Clicked;

			var okButton = new Button
			{
				Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_FF"],
				Margin = new Thickness(7, 0, 0, 0),
				WidthRequest = buttonWidth,
				HorizontalOptions = LayoutOptions.End,
			}
				.Bind(Button.TextProperty, nameof(_viewModel.LanguageVM) + "." + nameof(EditSerialNumberTextViewModel.SaveButtonName))
			 .Bind(Button.CommandProperty, nameof(_viewModel.OkTapped))
			 .Bind(Button.IsEnabledProperty, nameof(_viewModel.IsActive));

			var buttonLayout = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.Fill,
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(margin, 20, margin, 20),
				Children = { cancelButton, okButton },
			};



			// Children are stacked top to bottom in this order, and the hidden sections take no
			// space.
			return new StackLayout
			{
				WidthRequest = popupWidth,
				BackgroundColor = Color.White,
				Spacing = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children =
				{
					ledLayout,
					popupTitleLabel,
					popupMessage,
					popupWarningLabel,
					input,
					RS03Label,
					RS0301And0380Layout,
					changeCTModelLayout,
					buttonLayout
				}
			};
		}

		void Finish_Clicked(object sender, EventArgs e)
		{
			// Cancel closes through the base handler for a background tap.
			this.OnBackGroundClickedHandle();
		}

		protected override bool OnBackgroundClicked()
		{
			// Detaching first means text changes made while or after the popup closes no longer
			// trigger validation.
			input.TextChanged -= TextChangedHandle;

			return base.OnBackgroundClicked();
		}

		void TextChangedHandle(object sender, TextChangedEventArgs e)
		{
			// No validation runs while the page has no BindingContext.
			if (BindingContext == null)
			{
				return;
			}

			// The checks run on a thread-pool task, so any change to the entry has to be
			// marshalled back to the main thread below.
			Task.Run(async () =>
			  {
				  var newValue = e.NewTextValue;
				  bool shouldChange = false;
				  // Checks run in the listed order, and the first failure ends the loop on the
				  // next pass; an empty CheckTypes list accepts every input.
				  foreach (InputCheckType checkType in _viewModel.Range.CheckTypes)
				  {
					  if (shouldChange)
					  {
						  break;
					  }
					  switch (checkType)
					  {
						  // Encoded byte length is checked: "12" is 2 UTF-8 bytes compared with
						  // MaxValue and 4 UTF-16 bytes compared with MinValue.
						  case InputCheckType.BYTES:
							  if (!string.IsNullOrEmpty(newValue))
							  {
								  if ((System.Text.Encoding.UTF8.GetBytes(newValue).Length > _viewModel.Range.MaxValue || System.Text.Encoding.Unicode.GetBytes(newValue).Length < _viewModel.Range.MinValue))
								  {
									  shouldChange = true;
								  }
							  }
							  break;
						  // Parsed with the current culture; with MinValue 0 and MaxValue 100,
						  // "150" and "1e" are both rejected, while empty text passes.
						  case InputCheckType.NUMBER:
							  if (!string.IsNullOrEmpty(newValue))
							  {
								  float number;
								  bool validNumber = float.TryParse(newValue, out number);
								  if (!validNumber || number > _viewModel.Range.MaxValue || number < _viewModel.Range.MinValue)
								  {
									  shouldChange = true;
								  }
							  }
							  break;
						  // Only the character count is compared with MaxValue, so shorter text
						  // always passes this check.
						  case InputCheckType.TEXT:
							  {
								  if (e.NewTextValue.Length > _viewModel.Range.MaxValue)
								  {
									  shouldChange = true;
								  }
							  }
							  break;
						  // Empty text passes; otherwise IsMatch succeeds if the pattern matches
						  // anywhere in the text, unless the pattern is anchored.
						  case InputCheckType.REGEX:
							  if (!(string.IsNullOrEmpty(e.NewTextValue) || new Regex(_viewModel.Range.Regex).IsMatch(e.NewTextValue)))
							  {
								  shouldChange = true;
							  }
							  break;
						  // Only parseability as an int is checked, with no range check, so "3.5"
						  // or a value beyond int limits is rejected.
						  case InputCheckType.INTEGER:
							  if (!string.IsNullOrEmpty(newValue))
							  {
								  int temp;
								  bool valid = int.TryParse(newValue, out temp);
								  if (!valid)
								  {
									  shouldChange = true;
								  }
							  }
							  break;
					  }
				  }
				  // replaces the new text value with the old text value for invalid new inputs
				  if (shouldChange)
				  {
					  // Setting Text raises TextChanged again, and that new event validates the
					  // restored old value.
					  Device.BeginInvokeOnMainThread(() =>
					  {
						  ((Entry)sender).Text = e.OldTextValue;
					  });
				  }
			  });

		}
	}
}
