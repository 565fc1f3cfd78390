/*
 * Shows one kind of tutorial as a full-screen pager, with an empty header in place of the usual
 * one. The constructor passes the chosen TutorialType to a lazily created TutorialDetailViewModel.
 * The pager that MainContent builds binds to that model's PageItems and PageChangedEvent. While
 * the screen is subscribed, one message channel pops the screen and another jumps the pager to a
 * page index carried in the message.
 */
using System;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.ViewModels;
using WelmeBex.Views.Customs;

using Xamarin.Forms;

namespace WelmeBex.Views
{
    public class TutorialDetailScreen : BaseScreen
    {
        public enum TutorialType
        {
            HowToOperate,
            Cleaning,
            BlaceReplacement,
            HeatTemperatureSetting,
            OperationModeSetting,
            BladeSpaceSetting,
            Battery,
            StrippingLengthChanging,
            BluetoothConnection,
        }

        private TutorialDetailViewModel _vm;
        private PagerView _pagerView;
        TutorialType _screenType;

        public TutorialDetailScreen(TutorialType type)
        {
            _screenType = type;
            // Reading ViewModel creates the TutorialDetailViewModel on first access, and the
            // getter only ever returns that type, so the cast holds.
            var vm = (TutorialDetailViewModel)ViewModel;
            vm.SetTutorialType(_screenType);
        }

        protected override View RenderHeaderView()
        {
            // An empty StackLayout stands in for the header, so no header content is drawn.
            return new StackLayout();
        }

        public override TemplateViewModel ViewModel
        {
            get
            {
                if (_vm == null)
                {
                    _vm = new TutorialDetailViewModel();
                }
                return _vm;
            }
        }

        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CloseTutorialDetailScreen.ToString(), (obj) => {
                this.CloseThis();
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.MoveTutorialDetailScreen.ToString(), (obj) => {
                // Parameter is unboxed straight to int, so a message carrying anything else throws
                // InvalidCastException inside the handler.
                MovePage((int)obj.Parameter);
            });
        }

        void MovePage(int position)
        {
            // _pagerView is only assigned in the MainContent getter, so that getter must have run
            // before a move message arrives.
            _pagerView.SetPageSelection(position);
        }

        async void CloseThis()
        {
            await Navigation.PopAsync();
        }

        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            // The keys match the ones used in SubscribeToMessages, so both handlers are removed.
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CloseTutorialDetailScreen.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.MoveTutorialDetailScreen.ToString());
        }

        public override ExtendedContentView MainContent
        {
            get
            {
                // Each read of MainContent builds a new PagerView and overwrites _pagerView, so
                // MovePage always targets the most recently built pager.
                _pagerView = new PagerView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // Both bindings name their source properties by string path, so renaming those
                // properties breaks the binding without a compile error.
                _pagerView.SetBinding(PagerView.ItemsSourceProperty, "PageItems");
                _pagerView.SetBinding(PagerView.PageSelecetedEventProperty, "PageChangedEvent");

                return new ExtendedContentView()
                {
                    Content = _pagerView,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
            }
        }
    }
}
