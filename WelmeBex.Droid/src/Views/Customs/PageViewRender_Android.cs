/*
 * Shows a TopPageView's items in an Android ViewPager and links page changes to the element and
 * its TopViewModel. Setting SelectedIndex on the element moves the pager, and selecting a page in
 * the pager writes SelectedIndex back and sets that page's ViewOffset to 1. Scroll progress goes
 * to the element's DidScrollHandle with a direction flag derived from the previous offset. The
 * pager is built once, and only if ItemsSource is set when the element attaches.
 */
using Android.Content;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using WelmeBex.ViewModels;
using WelmeBex.Views.Customs;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WelmeBex.Droid.Views.Customs;
using static WelmeBex.Views.Customs.TopPageView;

[assembly: ExportRenderer(typeof(TopPageView), typeof(PageViewRender_Android))]
namespace WelmeBex.Droid.Views.Customs
{
    public class PageViewRender_Android : ViewRenderer<TopPageView, Android.Views.View>
    {
        ViewPager _nativeView;
        ViewPager.PageScrollStateChangedEventArgs _lastState;
        TopPageView _pageView;
        float _previousOffset;

        protected override void OnElementChanged(ElementChangedEventArgs<TopPageView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                _pageView = e.NewElement;

                // Builds the pager only on an attach that has items and no control yet; the
                // adapter gets a list built from ItemsSource at this moment.
                if (Control == null && _pageView.ItemsSource != null)
                {
                    _previousOffset = 0;

                    _nativeView = new ViewPager(Android.App.Application.Context);
                    _nativeView.Adapter = new RSTabPagerAdapter(Android.App.Application.Context, _pageView.ItemsSource.ToList());
                    _nativeView.PageSelected += PageSelectedHandle;
                    _nativeView.PageScrolled += PageScrolledHandle;
                    _nativeView.PageScrollStateChanged += PageScrollStateChangedHandle;
                    // Starts the stored last state at 0, the idle scroll state.
                    _lastState = new ViewPager.PageScrollStateChangedEventArgs(0);

                    SetNativeControl(_nativeView);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == "SelectedIndex" && _nativeView != null && _pageView != null)
            {
                var index = _pageView.SelectedIndex;
                // Smooth-scrolls to the index; when the change came from PageSelectedHandle, the
                // pager is already on that page.
                _nativeView.SetCurrentItem(index, true);
            }
        }

        public void PageSelectedHandle(object sender, ViewPager.PageSelectedEventArgs e)
        {
            // Sets ViewOffset 1 on the newly selected page model before SelectedIndex is written
            // back, and that write raises the SelectedIndex change handled above.
            if (_pageView.BindingContext == null) return;
            (_pageView.BindingContext as TopViewModel).ListPages[e.Position].ViewOffset = 1;
            
            if (_pageView != null)
                _pageView.SelectedIndex = e.Position;
        }

        public void PageScrolledHandle(object sender, ViewPager.PageScrolledEventArgs e)
        {
            if (_pageView.DidScrollHandle != null)
            {
                // Direction comes from whether the offset grew since the last callback: 0.2 then
                // 0.3 gives true, 0.3 then 0.1 gives false, and equal offsets also count as true.
                var isScrollToLeft = e.PositionOffset -_previousOffset >= 0;
                _previousOffset = e.PositionOffset;
                _pageView.DidScrollHandle(e.Position, e.PositionOffset, isScrollToLeft);
            }
        }

        public void PageScrollStateChangedHandle(object sender, ViewPager.PageScrollStateChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Works out a new offset for the current tab, kept in the range 0.5 to 1, from how far the
        /// page has scrolled and in which direction.
        /// </summary>
        private void HandleOpacity(int currentTabIndex, float scrolledOffset, bool isScrollToLeft)
        {
            var currentTab = (_pageView.BindingContext as TopViewModel).ListPages[currentTabIndex];
            TopViewTabModel nextTab = null;

            if (currentTabIndex + 1 < (_pageView.BindingContext as TopViewModel).ListPages.Count())
            {
                nextTab = (_pageView.BindingContext as TopViewModel).ListPages[currentTabIndex + 1];
            }
            float newOffset = 0;

            // Example scrolling left from ViewOffset 1: a scrolledOffset of 0.3 gives 0.7, and 0.8
            // gives 1.2, which is clamped to 1.
            if (isScrollToLeft)
            {
                if (scrolledOffset < 0.5f)
                {
                    newOffset = currentTab.ViewOffset - scrolledOffset;
                }
                else
                {
                    newOffset = currentTab.ViewOffset + (1 - scrolledOffset);
                }
            }
            else
            {
                if (scrolledOffset < 0.5f)
                {
                    newOffset = currentTab.ViewOffset + scrolledOffset;
                }
                else
                {
                    newOffset = currentTab.ViewOffset - (1 - scrolledOffset);
                }
            }

            // The clamp keeps the result between 0.5 and 1; e.g. ViewOffset 0.6 scrolling left by
            // 0.2 gives 0.4, which becomes 0.5.
            if (newOffset < 0.5f)
            {
                newOffset = 0.5f;
            }

            if (newOffset > 1)
            {
                newOffset = 1;
            }

            System.Console.WriteLine("currentTab.ViewOffset == " + currentTab.ViewOffset);
        }
   }
}
