/*
 * Shows a popup with a title, a message, an optional red warning and a single text entry with an
 * optional unit label after it. Every edit to the entry is checked on a background task against
 * the rules in the view model's Range.CheckTypes. An invalid edit is undone by writing the
 * previous text back into the entry on the main thread. The constructor sets IsPassword and
 * IsShowWarning before building the view, because CreateView reads both. Cancel always runs
 * Finish_Clicked, while OK does so only when no warning is to be shown.
 */
using WelmeBex.Utils;
using WelmeBex.Views.Base;
using WelmeBex.ViewModels;
using System.Threading.Tasks;
using WelmeBex.Models;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using System;

namespace WelmeBex
{
    public class InputPopupPage : BaseStackPopupPage
    {
        /// <summary>
        /// The view model is kept so CreateView and the validation handler can read Range,
        /// Extension and the check rules directly rather than through BindingContext.
        /// </summary>
        InputPopupViewModel _viewModel;
        /// <summary>
        /// The entry is kept in a field so OnBackgroundClicked can detach the validation handler
        /// from it.
        /// </summary>
        Entry input;
        /// <summary>
        /// When true, OK does not run Finish_Clicked, so after OK the page leaves what follows
        /// entirely to the bound OkTapped command.
        /// </summary>
        public bool IsShowWarning;
        public bool IsPassword;
        /// <summary>
        /// vm becomes the binding context before the view is built, so the bindings below resolve
        /// against it. screenKey is passed straight through to SetViewContent.
        /// </summary>
        public InputPopupPage(InputPopupViewModel vm, eNavigationMessage screenKey, bool showWaring = false, bool isPassword = false)
        {
            _viewModel = vm;
            BindingContext = vm;
            IsPassword = isPassword;
            IsShowWarning = showWaring;
            SetViewContent(CreateView(), vm, screenKey, false);
        }

        View CreateView()
        {
            this.BindingContext = _viewModel;
            var screenSize = DependencyService.Get<INativeApp>().GetScreenSize();
            const int fillMargin = 20;
            int maxContentWIdth = screenSize[0] - 26;

            var lblTitle = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                Margin = new Thickness(fillMargin, 10, fillMargin, 0)
            };
            lblTitle.SetBinding(Label.TextProperty, "InputLanguageVM.PopupTitle");
            var lblMessage = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"],
                Margin = new Thickness(fillMargin, 10, fillMargin, 0)
            };
            lblMessage.SetBinding(Label.TextProperty, "InputLanguageVM.PopupMessage");
            var lWarning = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"],
                Margin = new Thickness(fillMargin, 10, fillMargin, 0),
                TextColor = Color.Red
            };
            lWarning.SetBinding(Label.TextProperty, "InputLanguageVM.WarningMessage");
            lWarning.SetBinding(Label.IsVisibleProperty, "WarningVisible");

            input = new Entry
            {
                TextColor = Color.FromHex("#888888"),
                FontSize = 20,
                HorizontalTextAlignment = String.IsNullOrEmpty(_viewModel.Extension) ? TextAlignment.Center : TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsPassword = this.IsPassword
            };
            // Removing the handler before adding it keeps exactly one validator subscription on
            // this entry.
            input.TextChanged -= TextChangedHandle;
            input.TextChanged += TextChangedHandle;

            input.SetBinding(Entry.TextProperty, "InputText");
            // The keyboard type comes from the same Range that supplies the validation rules.
            input.Keyboard = _viewModel.Range.KeyboardType;

            // The entry gets an explicit 40-unit height on iOS only.
            if(Utils.Utils.IsIOS) {
                input.HeightRequest = 40;
            }

            var buttonWidth = (maxContentWIdth - fillMargin * 2 - 14) / 2;
            var lblExtension = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_44"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            lblExtension.SetBinding(Label.TextProperty, "Extension");
            var stackInput = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(fillMargin, 20, fillMargin, 0),
                Orientation = StackOrientation.Horizontal,
                Children = {
                    input,
                    lblExtension
                }
            };
            var btnCancel = new Button
            {
                Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_88"],
                Margin = new Thickness(0, 0, 7, 0),
                WidthRequest = buttonWidth,
                HorizontalOptions = LayoutOptions.Start,
            };
            btnCancel.SetBinding(Button.TextProperty, "InputLanguageVM.CancelButtonName");
            btnCancel.SetBinding(Button.CommandProperty, "CancelTapped");
            btnCancel.Clicked += Finish_Clicked;

            var btnOk = new Button
            {
                Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_FF"],
                Margin = new Thickness(7, 0, 0, 0),
                WidthRequest = buttonWidth,
                HorizontalOptions = LayoutOptions.End
            };
            btnOk.SetBinding(Button.TextProperty, "InputLanguageVM.SaveButtonName");
            btnOk.SetBinding(Button.CommandProperty, "OkTapped");
            
            if(!IsShowWarning) {
                btnOk.Clicked += Finish_Clicked;
            }
            
            var stackBtns = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children = { btnCancel, btnOk },
                Margin = new Thickness(fillMargin, 20, fillMargin, fillMargin),
            };
            var stackContent = new StackLayout
            {
                WidthRequest = maxContentWIdth,
                BackgroundColor = Color.White,
                Spacing = 0,
                VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                Children = { lblTitle, lblMessage, lWarning, stackInput, stackBtns }
            };
            return stackContent;
        }

        void Finish_Clicked(object sender, EventArgs e)
        {
            OnBackGroundClickedHandle();
        }

        /// <summary>
        /// Detaches the validator before the base handling runs, so text changes during or after
        /// closing no longer start validation tasks.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            input.TextChanged -= TextChangedHandle;
            return base.OnBackgroundClicked();
        }

        /// <summary>
        /// Validates the new text without blocking the UI and reverts the entry if any rule fails.
        /// The reverting assignment raises TextChanged again, and the restored text is then checked
        /// the same way.
        /// </summary>
        void TextChangedHandle(object sender, TextChangedEventArgs e)
        {
            if (BindingContext == null)
            {
                return;
            }
            // The view model and the new text are captured before Task.Run, so the task checks the
            // values from this particular event.
            var viewModel = this._viewModel;
            var compareData = e.NewTextValue;

            Task.Run(async () => {
                var isValid = true;
                // Rules run in the order of CheckTypes, and the loop stops at the first rule that
                // marks the text invalid. Check types not listed in the switch pass.
                foreach (var inputCheckType in viewModel.Range.CheckTypes)
                {
                    if (!isValid) break;
                    switch (inputCheckType)
                    {
                        case InputCheckType.BYTES:
                            // Empty text passes. Otherwise the UTF-8 byte count must not exceed
                            // MaxValue and the UTF-16 byte count must reach MinValue; for example,
                            // "ab" counts 2 and 4 bytes respectively.
                            if (!(string.IsNullOrEmpty(compareData) || (System.Text.Encoding.UTF8.GetBytes(compareData).Length <= viewModel.Range.MaxValue && System.Text.Encoding.Unicode.GetBytes(compareData).Length >= viewModel.Range.MinValue)))
                            {
                                isValid = false;
                            }
                            break;
                        case InputCheckType.NUMBER:
                            float f;
                            // Empty text passes. Otherwise the text must parse as a float between
                            // MinValue and MaxValue inclusive, so with a range of 0 to 100, typing
                            // "150" after "15" fails and restores "15".
                            if (!(string.IsNullOrEmpty(compareData) || (float.TryParse(compareData, out f) && f <= viewModel.Range.MaxValue && f >= viewModel.Range.MinValue)))
                            {
                                isValid = false;
                            }
                            break;
                        case InputCheckType.TEXT:
                            // Only the upper limit applies here, compared against the character
                            // count.
                            if (!(e.NewTextValue.Length <= viewModel.Range.MaxValue))
                            {
                                isValid = false;
                            }
                            break;

                        case InputCheckType.REGEX:
                            // Empty text passes. Otherwise the Range.Regex pattern must match
                            // somewhere in the text, because IsMatch is not anchored unless the
                            // pattern itself is.
                            if (!(string.IsNullOrEmpty(e.NewTextValue) || new Regex(viewModel.Range.Regex).IsMatch(e.NewTextValue)))
                            {
                                isValid = false;
                            }
                            break;
                        case InputCheckType.INTEGER:
                            // Empty text passes. Otherwise a value that int.TryParse rejects, such
                            // as "12.5" or a number outside the int range, marks the edit invalid.
                            if (!string.IsNullOrEmpty(compareData))
                            {
                                int i;
                                isValid = int.TryParse(compareData, out i);
                            }
                            break;
                        default:
                            break;
                    }
                }

                if (!isValid)
                {
                    // The revert has to run on the main thread because it changes the Entry from
                    // inside the background task.
                    Device.BeginInvokeOnMainThread(() =>
                                               {
                                                   ((Entry)sender).Text = e.OldTextValue;
                                               });
                }
            });
        }
    }

}
