/*
 * Lets an ExtendedScrollView scroll a horizontal tab strip so that it follows page swipes. The
 * element receives HanldeScrollRequest as its scroll callback, and the renderer gets the native
 * HorizontalScrollView by reflection once the Renderer property changes. TabWidth is read once at
 * attach and used for all later scroll math.
 */
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using WelmeBex.Views.Customs;
using Xamarin.Forms;
using WelmeBex.Droid.Views.Customs;
using Android.Util;
using System.Reflection;
using Android.Widget;
using Android.Support.V4.Widget;

[assembly: ExportRenderer(typeof(ExtendedScrollView), typeof(ExtendedScrollViewRender_Android))]
namespace WelmeBex.Droid.Views.Customs
{
    public class ExtendedScrollViewRender_Android : ScrollViewRenderer
    {
        HorizontalScrollView _scrollView;
        ExtendedScrollView _extendedScrollView;
        float _tabWidth;

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                _extendedScrollView = (ExtendedScrollView)e.NewElement;
                _extendedScrollView.DidReceiveScrollRequest = HanldeScrollRequest;
                _extendedScrollView.PropertyChanged += ElementPropertyChanged;
                _tabWidth = _extendedScrollView.TabWidth;
            }
        }

        void ElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The private _hScrollView field of ScrollViewRenderer is read by reflection;
            // _scrollView is set only here, so scroll requests depend on this having run.
            if (e.PropertyName == "Renderer")
            {
                var type = typeof(ScrollViewRenderer);
                var field = type.GetField("_hScrollView", BindingFlags.Instance | BindingFlags.NonPublic);
                _scrollView = (HorizontalScrollView)field.GetValue(this);
                _scrollView.HorizontalScrollBarEnabled = false;
            }
        }

        private void HanldeScrollRequest(int currentTab, float offset, bool scrollToLeft)
        {
            DisplayMetrics displayMetrics = Xamarin.Forms.Forms.Context.Resources.DisplayMetrics;
            // TabWidth is in device-independent units, and multiplying by density gives pixels,
            // e.g. 100 at density 2 is 200 px.
            double tabWidthInPx = _tabWidth * displayMetrics.Density;
            double newXPosition = 0;

            if (currentTab > 0)
            {
                // Shifts back by half a tab: tab 2 at offset 0.5 with 200 px tabs gives 2.5 × 200
                // − 100 = 400.
                newXPosition = (currentTab + offset) * tabWidthInPx - (tabWidthInPx / 2);
            }
            else
            {
                // On the first tab the strip moves at half rate, e.g. offset 0.5 gives 0.5 × 200 /
                // 2 = 50 px, so it starts at 0.
                newXPosition = offset * tabWidthInPx / 2;
            }

            // The position is truncated to whole pixels, and the vertical position is always 0.
            _scrollView.SmoothScrollTo((int)newXPosition, 0);
        }
    }
}
