/*
 * Makes a LabelButton's native text view clickable: on attach a click listener is set on the
 * control, and each click runs the element's OnClicked command with a null parameter.
 */
using System;
using Android.Graphics;
using Android.Views;
using WelmeBex.Views.Customs;
using WelmeBex.Droid.Views.Custom;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(LabelButton), typeof(LabelButtonRender_Android) )]
namespace WelmeBex.Droid.Views.Custom
{
    public class LabelButtonRender_Android: LabelRenderer
    {
        LabelButton view;
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if(e.NewElement != null)
            {
                view = (LabelButton)e.NewElement;
                // The listener is set only when the native control exists; without it, taps do
                // nothing.
                if(Control != null)
                {
                    Control.SetOnClickListener(new OnClick(view));
                }
            }
        }

        /// <summary>
        /// Holds the element it was built with, so a renderer given a new element sets a new
        /// listener.
        /// </summary>
        private class OnClick: Java.Lang.Object, Android.Views.View.IOnClickListener
        {
            LabelButton view;
            public OnClick(LabelButton control)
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
