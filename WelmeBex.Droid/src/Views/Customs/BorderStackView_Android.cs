/*
 * Android renderer for the shared BorderStackView. On each element change it attaches click and
 * long-click listeners that run the element's OnClicked and OnLongClicked commands with a null
 * parameter. It also gives the native view a border drawable when IsBorder is set. Each listener
 * holds only the element and checks it and the command for null before running it.
 */
using System;
using Xamarin.Forms.Platform.Android;
using Android.Support.V4.Graphics.Drawable;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(WelmeBex.Views.Customs.BorderStackView), typeof(WelmeBex.Droid.Views.Customs.BorderStackView_Android))]
namespace WelmeBex.Droid.Views.Customs
{
    public class BorderStackView_Android : VisualElementRenderer<StackLayout>
    {
        WelmeBex.Views.Customs.BorderStackView _mView;

        Android.Views.View nativeView;
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<StackLayout> e)
        {
            base.OnElementChanged(e);

            _mView = (WelmeBex.Views.Customs.BorderStackView)e.NewElement;
            // A view holds one click listener and one long-click listener, so these replace any
            // set by an earlier element change.
            this.SetOnClickListener(new OnClick(_mView));
            this.SetOnLongClickListener(new ILongClick(_mView));

            // IsBorder is read only here, so changing it later does not add or remove the border.
            // When it is false the background is left as it was.
            if (_mView.IsBorder)
            {
                this.SetBackgroundResource(Resource.Drawable.layout_border);
            }
        }

        private class ILongClick :
            Java.Lang.Object,
            Android.Views.View.IOnLongClickListener
        {
            WelmeBex.Views.Customs.BorderStackView view;
            public ILongClick(WelmeBex.Views.Customs.BorderStackView control)
            {
                view = control;
            }

            public bool OnLongClick(Android.Views.View v)
            {
                if (view != null && view.OnLongClicked != null)
                {
                    view.OnLongClicked.Execute(null);
                }
                // Returning true consumes the long press, so a normal click is not also delivered
                // after it.
                return true;
            }
        }

        private class OnClick :
            Java.Lang.Object,
            Android.Views.View.IOnClickListener
        {
            WelmeBex.Views.Customs.BorderStackView view;
            public OnClick(WelmeBex.Views.Customs.BorderStackView control)
            {
                view = control;
            }

            void Android.Views.View.IOnClickListener.OnClick(Android.Views.View v)
            {
                if (view != null && view.OnClicked != null)
                {
                    view.OnClicked.Execute(null);
                }
            }
        }
    }
}
