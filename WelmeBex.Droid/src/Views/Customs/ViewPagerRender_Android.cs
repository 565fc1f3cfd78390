/*
 * Renders PagerView as an Android ViewPager backed by a TutorialPagerAdapter. The first time
 * ItemsSource is set, the renderer creates the adapter and subscribes to page changes. It also
 * gives the shared element a SetPageSelection action that scrolls the pager to an index with
 * animation. Later calls, including one after every element property change, only pass the current
 * ItemsSource to the existing adapter. Page selections go back to the element through
 * PageSelecetedEvent with the zero-based position.
 */
using System;
using Xamarin.Forms;
using Android.Views;
using Android.Support.V4.View;
using Xamarin.Forms.Platform.Android;
using WelmeBex.Droid.Views.Customs;
using WelmeBex.Views.Customs;

[assembly: ExportRenderer(typeof(PagerView), typeof(ViewPagerRender_Android))]
namespace WelmeBex.Droid.Views.Customs
{
    public class ViewPagerRender_Android : ViewRenderer<PagerView, global::Android.Views.View>
    {
        private ViewPager _nativeView;

        private ViewPager.PageScrollStateChangedEventArgs _lastState;

        private PagerView _pageView;

        private TutorialPagerAdapter _tutorialAdapter;

        protected override void OnElementChanged(ElementChangedEventArgs<PagerView> e)
        {
            base.OnElementChanged(e);

            if(e.NewElement != null)
            {
                _pageView = e.NewElement;

                // Control is null only the first time, so a reused renderer keeps its existing
                // ViewPager.
                if(Control == null)
                {
                    _nativeView = new ViewPager(global::Android.App.Application.Context);
                    SetNativeControl(_nativeView);
                }

                if(_pageView.ItemsSource != null)
                {
                    SetApdater();
                }

            }
        }

        private void SetApdater()
        {
            // While ItemsSource is null nothing happens, so the adapter is created only once items
            // exist.
            if(_pageView.ItemsSource != null)
            {
                if (_tutorialAdapter == null)
                {
                    _tutorialAdapter = new TutorialPagerAdapter(global::Android.App.Application.Context, _pageView.ItemsSource);
                    _nativeView.Adapter = _tutorialAdapter;
                    // Subscribed only when the adapter is created, so the handler is attached once
                    // per renderer.
                    _nativeView.PageSelected += PageSelectedHandle;

                    // The element calls this action to change page; true makes the pager animate
                    // the scroll.
                    _pageView.SetPageSelection = new Action<int>(i =>
                        {
                            _nativeView.SetCurrentItem(i, true);
                        });
                }
                else
                {
                    _tutorialAdapter.SetPageDatas(_pageView.ItemsSource);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Runs for any property change, not only ItemsSource, so the adapter is handed the
            // data again each time.
            SetApdater();

        }

        private void PageSelectedHandle(object sender, ViewPager.PageSelectedEventArgs e)
        {
            // The element's callback is optional; when none is set, page changes are ignored.
            if(_pageView.PageSelecetedEvent != null)
            {
                _pageView.PageSelecetedEvent(e.Position);
            }
        }
    }
}
