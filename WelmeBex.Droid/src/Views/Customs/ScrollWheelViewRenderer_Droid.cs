using System;
using System.Linq;
using WelmeBex.Droid.Views.Custom;
using WelmeBex.Droid.Views.Customs;
using WelmeBex.Views.Customs;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly:ExportRenderer(typeof(WelmeBex.Views.Customs.ScrollWheelView), typeof(ScrollWheelViewRenderer_Droid))]
namespace WelmeBex.Droid.Views.Customs
{
    
    public class ScrollWheelViewRenderer_Droid: ViewRenderer<ScrollWheelView, ScrollWheelLayout>
    {
        private ScrollWheelLayout _scrollWheel;
        private ScrollWheelView _view;

        public ScrollWheelViewRenderer_Droid(){}

        protected override void OnElementChanged(ElementChangedEventArgs<ScrollWheelView> e)
        {
            base.OnElementChanged(e);

            // The wheel is built once. A reused renderer, or one with no element, keeps its
            // existing wheel.
            if (e.OldElement != null || this.Element == null) {
                return;
            } else {
                _view = e.NewElement;
                _scrollWheel = new ScrollWheelLayout(
                    Xamarin.Forms.Forms.Context,
                    this.Resources.DisplayMetrics.HeightPixels/3,
                    this.Resources.DisplayMetrics.HeightPixels/3,
                    _view.ItemsSource?.ToList(),
                    _view.HeightState
                    );

                _scrollWheel.OnRotateNotify += (res) => {
                    _view.OnRotateNotify(res);
                };

                // The initial position is applied before the control is attached.
                _scrollWheel.OnRotateByPosition(_view.RotateNofityByPosition);
                this.SetNativeControl(_scrollWheel);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if(e.PropertyName.Equals("RotateNofity"))
            {
                _scrollWheel.OnRotate(((ScrollWheelView)sender).RotateNofity);
                // RotateNofity works as a one-shot trigger. It is reset to None right after the
                // rotation so that the same status can fire again. The reset raises this handler
                // once more with None.
                _view.RotateNofity = WelmeBex.Utils.Constants.RotateStatus.None;
            }
            
            if(e.PropertyName.Equals("RotateNofityByPosition"))
            {
                _scrollWheel.OnRotateByPosition(((ScrollWheelView)sender).RotateNofityByPosition);
            }

            if(e.PropertyName.Equals("HeightState"))
            {
                _scrollWheel.UpdateBlaleHeight(((ScrollWheelView)sender).HeightState);
            }

            if(e.PropertyName.Equals("NotifyChange"))
            {
                _scrollWheel.NotifyDataSetChanged();
                // NotifyChange is reset to None after the refresh so that the next request is seen
                // as a change, and that reset re-enters this handler as well.
                _view.NotifyChange = WelmeBex.Utils.Constants.NotifyScrollWheelChange.None;
            }

            if(e.PropertyName.Equals("ItemsSource"))
            {
                _scrollWheel.UpdateItemSoure(((ScrollWheelView)sender).ItemsSource);
            }
        }
    }
}
