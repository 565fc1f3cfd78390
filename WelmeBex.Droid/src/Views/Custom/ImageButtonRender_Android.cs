/*
 * Android renderer for the shared ImageButton element. When a new element is attached and the
 * native image control exists, it installs a click listener that keeps its own reference to that
 * element and forwards each tap to the element's OnClicked command.
 */
using System;
using Android.Views;
using WelmeBex.Droid.Views.Custom;
using WelmeBex.Views.Customs;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ImageButton = WelmeBex.Views.Customs.ImageButton;

[assembly: ExportRenderer(typeof(ImageButton), typeof(ImageButtonRender_Android))]
namespace WelmeBex.Droid.Views.Custom
{
    public class ImageButtonRender_Android : ImageRenderer
    {
        /// <summary>
        /// The element most recently attached. The listener gets its own copy of this reference
        /// when it is created.
        /// </summary>
        ImageButton view;
        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                this.view = (ImageButton)e.NewElement;
                if (Control != null)
                {
                    // A tap runs OnClicked with a null parameter. A null command means the tap is
                    // ignored.
                    Control.SetOnClickListener(new OnClick(view));
                }
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object so that an instance can be handed to Android as a
        /// View.IOnClickListener.
        /// </summary>
        class OnClick : Java.Lang.Object, Android.Views.View.IOnClickListener
        {
            ImageButton view;
           
            public OnClick(ImageButton control)
            {
                view = control;
            }

            /// <summary>
            /// The command is read at tap time, so a command assigned after the element was
            /// attached is still run.
            /// </summary>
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
