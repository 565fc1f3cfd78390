/*
 * An Image subclass that stores a click command as a bindable property defaulting to null; this
 * class itself attaches no tap handling that runs the command.
 */
using Xamarin.Forms;
using System.Windows.Input;

namespace WelmeBex.Views.Customs
{
    public class ImageButton : Image
    {
        public static readonly BindableProperty OnClickedProperty = BindableProperty.Create("OnClicked", typeof(ICommand), typeof(ImageButton), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public ICommand OnClicked
        {
            get
            {
                return (ICommand)GetValue(OnClickedProperty);
            }
            set
            {
                SetValue(OnClickedProperty, value);
            }
        }

        public ImageButton()
        {
          

        }


    }
}
