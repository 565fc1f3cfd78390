/*
 * A Label subclass that holds a click command as a bindable, one-way property defaulting to null;
 * this class wires no gesture that executes it.
 */
using Xamarin.Forms;
using System.Windows;
using System.Windows.Input;

namespace WelmeBex.Views.Customs
{
    public class LabelButton : Label
    {
        public static readonly BindableProperty OnClickedProperty = BindableProperty.Create("OnClicked", typeof(ICommand), typeof(LabelButton), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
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

      
        public LabelButton()
        {
            
        }

       
    }
}
