/*
 * Shows the RS tutorial screen: a header with its navigation buttons and extra text sections
 * hidden, over a Pattern1 body whose description and menu list are bound to an
 * RSTutorialViewModel. A tutorial pick arrives as an OpenTutorialDetailScreen navigation message,
 * which pushes a TutorialDetailScreen for the type it carries.
 */
using WelmeBex.Views.Customs;
using Xamarin.Forms;
using WelmeBex.Models;
using WelmeBex.ViewModels;

namespace WelmeBex.Views
{
    public class RSTutorialScreen : BaseScreen
    {
        private Pattern1 _pattern1;
        private RSTutorialViewModel _viewModel;

        public RSTutorialScreen()
        {
            btnBack.IsVisible = false;
            btnExit.IsVisible = false;
            btnMove.IsVisible = false;
            headerTextSection2.IsVisible = false;
            headerTextSection3.IsVisible = false;

            // These lines read the _pattern1 field directly, so it must already have been created
            // through the Pattern getter, the only place that assigns it.
            _pattern1.textSection2.IsVisible = false;
            _pattern1.textSection1.SetBinding(Label.TextProperty, "LanguageVM.Description");

            // The list takes its items, click handler and row height from the MenuItems, ItemClick
            // and ListRowHeight properties of the binding context.
            _pattern1.listMenuItem.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "MenuItems");
            _pattern1.listMenuItem.SetBinding(ExtendedListView.ItemClickedProperty, "ItemClick");
            _pattern1.listMenuItem.SetBinding(ListView.RowHeightProperty, "ListRowHeight");
        }

        public override ExtendedContentView MainContent
        {
            get
            {
                return new ExtendedContentView()
                {
                    Content = Pattern.PatternView
                };
            }
        }

        /// <summary>
        /// Creates the Pattern1 on first access and returns that same instance afterwards, so
        /// MainContent and the constructor work on one view.
        /// </summary>
        public Pattern Pattern
        {
            get
            {
                if (_pattern1 == null)
                {
                    _pattern1 = new Pattern1();
                }

                return _pattern1;
            }
        }

        public override TemplateViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                {
                    _viewModel = new RSTutorialViewModel();
                }

                return _viewModel;
            }
        }

		#region Messages
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();

            // The handler uses a direct cast, so the message's Parameter must hold a
            // TutorialDetailScreen.TutorialType.
            MessagingCenter.Subscribe<NavigationMessage>(
                this,
                eNavigationMessage.OpenTutorialDetailScreen.ToString(),
                obj =>
                {
                    OpenTutorialDetailScreen((TutorialDetailScreen.TutorialType)obj.Parameter);
                }, null);


        }

        async void OpenTutorialDetailScreen(TutorialDetailScreen.TutorialType type)
        {
            await Navigation.PushAsync(new TutorialDetailScreen(type));
        }

        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();

            // Uses the same message name as the subscription, so the handler registered in
            // SubscribeToMessages is the one removed.
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.OpenTutorialDetailScreen.ToString());

        }
		#endregion
    }
}
