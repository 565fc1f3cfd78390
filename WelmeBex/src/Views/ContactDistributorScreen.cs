/*
 * Builds and caches the contact screen's view tree: a grey header with an icon, a caption and the
 * recipient name, a divider, an issue-type label, and three tappable rows for local phone,
 * long-distance phone and email. Every label text, row enablement, row colour and tap target is
 * set by a binding, so the visible state depends on the binding context the base page supplies.
 * The page also supplies a view model through an override. When the page appears, it broadcasts a
 * navigation message after the base handling has run.
 */
using WelmeBex.Converter;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views.Base;
using WelmeBex.Views.Customs;
using Xamarin.Forms;

namespace WelmeBex.Views
{
    public class ContactDistributorScreen : BaseContentPage
    {
        /// <summary>
        /// Cached root of the page; it stays null until PageContent is first read, and later reads
        /// return this same tree, so its bindings and converters are created only once.
        /// </summary>
        View _content;

        protected override View PageContent
        {
            get
            {
                // Only the first read builds the tree; after that the whole block is skipped and
                // the cached view is returned.
                if (_content == null)
                {
                    var image = new Image
                    {
                        Source = "icon_f.png",
                        WidthRequest = 67,
                        HeightRequest = 67,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(13,0,20,0)
                    };

                    var contactToLabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_12_88"],
                        VerticalOptions = LayoutOptions.Center,
                    };
                    // The dotted path is resolved in two steps: first LanguageVM on the binding
                    // context, then ContactTo on that object. The larger label below binds a plain
                    // ContactTo straight on the context instead.
                    contactToLabel.SetBinding(Label.TextProperty, "LanguageVM.ContactTo");
                   
                    // FontSize is set as a local value, and local values take precedence over
                    // style setters, so this label renders at 20 whatever size its style declares.
                    var label = new Label
                    {
                        Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                        FontSize = 20,
                        VerticalOptions = LayoutOptions.Center                    
                    };
                    label.SetBinding(Label.TextProperty, "ContactTo");

                    // Stacks the caption directly above the name with zero spacing. FillAndExpand
                    // lets it take the width left over after the 67-wide icon and its 13 + 20 side
                    // margins.
                    var stackLayout4 = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0,
                        Children = {
							contactToLabel,
                            label
                        }
                    };

                    // The header height is fixed at 83. With the 67-high icon centred, this leaves
                    // (83 - 67) / 2 = 8 units above and below it.
                    var stackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 83,
                        Spacing = 0,
                        BackgroundColor = Color.FromHex("#F2F2F2"),
                        Children = {
							image,
                            stackLayout4
                        }
                    };

                    // The 13-unit left margin lines the issue type up with the 13-unit left
                    // margins of the action rows below.
                    var labelIssueType = new Label
                    {
                        Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_88"],
                        Margin = new Thickness(13, 20, 0,0)
                        
                    };

                    labelIssueType.SetBinding(Label.TextProperty, "IssueType");
                 
                    var image1 = new Image()
                    {
                        Source = "icon_call.png",
                        HeightRequest = 20,
                        WidthRequest = 20,
                        Margin = new Thickness(13,0,11,0),
                        VerticalOptions = LayoutOptions.Center                        
                    };

                    var stackLayout1Label = new Label
                    {
                        Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_16_FF"],
                        VerticalOptions = LayoutOptions.Center,                        
                    };

                    stackLayout1Label.SetBinding(Label.TextProperty, "LanguageVM.ByPhoneLocal");

                    // This background colour is only the starting value; once a binding context is
                    // set, the converter binding below supplies the colour instead.
                    var localBySelectedStackView = new SelectedStackView()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HeightRequest = 50,
                        BackgroundColor = Color.FromHex("#03AAD6"),
                        Margin = new Thickness(13,20,13,0),
                        Children = {
							image1,
							stackLayout1Label
						}
                    };


                    // The same HavePhoneLocal flag drives two things: IsEnabled stops taps when
                    // the flag is false, and the converter, built with the parameter "Enable",
                    // turns the flag into the row's background colour. The row's look and its
                    // input therefore stay in step.
                    localBySelectedStackView.SetBinding(VisualElement.IsEnabledProperty, "HavePhoneLocal");
                    localBySelectedStackView.SetBinding(VisualElement.BackgroundColorProperty, "HavePhoneLocal", converter: new ColorDisplayConverter("Enable"));
                    // The tap target comes from PhoneLocalClick on the binding context, so what a
                    // tap does is decided by the view model and not by this page.
                    localBySelectedStackView.SetBinding(SelectedStackView.OnClickedProperty, "PhoneLocalClick");

                    var image2 = new Image()
                    {
                        Source = "icon_call.png",
                        HeightRequest = 20,
                        WidthRequest = 20,
                        Margin = new Thickness(13, 0, 11, 0),
                        VerticalOptions = LayoutOptions.Center
                    };

                    var stackLayout2Label = new Label
                    {
                        Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_16_FF"],
                        VerticalOptions = LayoutOptions.Center,
                    };

                    stackLayout2Label.SetBinding(Label.TextProperty, "LanguageVM.ByPhoneLongDistance");

                    // It is built like the local row, but with a 30-unit top gap instead of 20, so
                    // the two lower rows sit further apart than the first row sits from the issue
                    // label.
                    var longDistanceBySelectedStackView = new SelectedStackView()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HeightRequest = 50,
                        BackgroundColor = Color.FromHex("#03AAD6"),
                        Margin = new Thickness(13, 30, 13, 0),
                        Children = {
							image2,
							stackLayout2Label
						}
                    };

                    // Same three-binding pattern as the local row, keyed on HavePhoneLongDistance
                    // and PhoneLongDistanceClick.
                    longDistanceBySelectedStackView.SetBinding(VisualElement.IsEnabledProperty, "HavePhoneLongDistance");
                    longDistanceBySelectedStackView.SetBinding(VisualElement.BackgroundColorProperty, "HavePhoneLongDistance", converter: new ColorDisplayConverter("Enable"));
                    longDistanceBySelectedStackView.SetBinding(SelectedStackView.OnClickedProperty, "PhoneLongDistanceClick");

                    var image3 = new Image()
                    {
                        Source = "icon_email.png",
                        HeightRequest = 20,
                        WidthRequest = 20,
                        Margin = new Thickness(13, 0, 11, 0),
                        VerticalOptions = LayoutOptions.Center
                    };

                    var stackLayout3Label = new Label
                    {
                        Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_16_FF"],
                        VerticalOptions = LayoutOptions.Center,
                    };

                    stackLayout3Label.SetBinding(Label.TextProperty, "LanguageVM.ByEmail");

                    var emailBySelectedStackView = new SelectedStackView()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HeightRequest = 50,
                        BackgroundColor = Color.FromHex("#03AAD6"),
                        Margin = new Thickness(13, 30, 13, 0),
                        Children = {
							image3,
							stackLayout3Label
						}
                    };

                    // Same three-binding pattern, keyed on HaveEmail and EmailClick.
                    emailBySelectedStackView.SetBinding(VisualElement.IsEnabledProperty, "HaveEmail");
                    emailBySelectedStackView.SetBinding(VisualElement.BackgroundColorProperty, "HaveEmail", converter: new ColorDisplayConverter("Enable"));
                    emailBySelectedStackView.SetBinding(SelectedStackView.OnClickedProperty, "EmailClick");

                    // Spacing is zero, so only each child's own margins separate the blocks; a
                    // LineHorizontal divider separates the header from the issue-type label.
                    _content = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0,
                        Children =
                        {
							stackLayout,
							new LineHorizontal(),
                            labelIssueType,
                            localBySelectedStackView,
                            longDistanceBySelectedStackView,
                            emailBySelectedStackView

						}
                    };
                }

                return _content;
            }
        }

        /// <summary>
        /// Each read constructs a new ContactDistributorViewModel, so any state that should persist
        /// depends on how the base page uses this value.
        /// </summary>
        protected override ScreenViewModel ContentViewModel
        {
            get
            {
                return new ContactDistributorViewModel();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The message key is the enum member's name as a string, so only subscribers
            // registered under that exact name receive it. This call sets no parameter on the
            // message.
            MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.ContactDistributorAppear.ToString());
        }
    }
}
