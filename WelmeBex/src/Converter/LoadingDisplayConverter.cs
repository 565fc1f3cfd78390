/*
 * Starts the spin of a given LoadingView whenever the bound bool converts to true, and passes the
 * bool through unchanged.
 */
using System;
using System.Globalization;
using WelmeBex.Utils;
using WelmeBex.Views.Customs;
using Xamarin.Forms;

namespace WelmeBex.Converter
{
    class LoadingDisplayConverter : IValueConverter
    {
        private LoadingView loading;

        public LoadingDisplayConverter(LoadingView loadingView)
        {
            loading = loadingView;
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // False does nothing here; each true conversion calls RotateElement again.
            if ((bool) value)
                Utils.Utils.RotateElement(loading);
            return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
           throw new NotImplementedException();
        }
    }
}
