/*
 * A View whose bindable ExecuteRotation flag is passed on to a RequestNativeRotation callback,
 * letting platform code start or stop a spinning indicator.
 */
using System;
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    public class LoadingView : View
    {
        public static readonly BindableProperty ExecuteRotationProperty = BindableProperty.Create<LoadingView, bool>(p => p.ExecuteRotation, false, BindingMode.TwoWay, propertyChanged: (view, mOld, mNew) => {

            LoadingView _view =  view as LoadingView;
            // A change made while the view is hidden or before the callback is assigned is dropped
            // and not replayed later, so platform code sees only changes made after it has hooked
            // in.
            if( _view != null && _view.IsVisible && _view.RequestNativeRotation != null)
            {
                _view.RequestNativeRotation.Invoke(mNew);
            }

        });

        /// <summary>
        /// Plain field assigned by whatever code draws the view; it is invoked with true or false
        /// each time the flag changes.
        /// </summary>
        public Action<bool> RequestNativeRotation;

        public bool ExecuteRotation
        {
            get { return (bool)GetValue(ExecuteRotationProperty); }
            set { SetValue(ExecuteRotationProperty, value); }
        }

        public LoadingView()
        {

        }
    }
}
