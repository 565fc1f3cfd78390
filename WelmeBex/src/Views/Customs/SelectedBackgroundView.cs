/*
 * AbsoluteLayout that ExtendedScrollView wraps around each templated item view, holding a click
 * command and a selection color as bindable properties; ExtendedScrollView assigns OnClicked on
 * each wrapper it creates.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    public class SelectedBackgroundView : AbsoluteLayout
    {
        public static readonly BindableProperty OnClickedProperty = BindableProperty.Create("OnClicked", typeof(ICommand), typeof(SelectedBackgroundView), null, BindingMode.OneWay);
        /// <summary>
        /// Defaults to Color.Default and binds one way.
        /// </summary>
        public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create<SelectedBackgroundView, Color>(p => p.SelectedColor, Color.Default, BindingMode.OneWay);

        public ICommand OnClicked
        {
            get { return (ICommand)GetValue(OnClickedProperty); }

            set { SetValue(OnClickedProperty, value); }
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }

            set { SetValue(SelectedColorProperty, value); }
        }


    }
}
