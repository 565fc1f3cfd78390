/*
 * A StackLayout subclass that stores click and long-click commands and a selected colour as
 * bindable properties, plus a selector flag as a plain field. It holds these values only; no code
 * in the class runs the commands or applies the colour.
 */
using Xamarin.Forms;
using System.Windows.Input;
using WelmeBex.ViewModels;

namespace WelmeBex.Views.Customs
{
    public class SelectedStackView : StackLayout
    {
        /// <summary>
        /// Defaults to null and is bound one way, so the view model supplies the command and
        /// changes made on the view do not flow back.
        /// </summary>
        public static readonly BindableProperty OnClickedProperty = BindableProperty.Create("OnClicked", typeof(ICommand), typeof(SelectedStackView), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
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
        /// <summary>
        /// Kept separate from OnClicked so a long press can carry its own command.
        /// </summary>
        public static readonly BindableProperty OnLongClickedProperty = BindableProperty.Create("OnLongClicked", typeof(ICommand), typeof(SelectedStackView), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public ICommand OnLongClicked
        {
            get
            {
                return (ICommand)GetValue(OnLongClickedProperty);
            }
            set
            {
                SetValue(OnLongClickedProperty, value);
            }
        }

        /// <summary>
        /// SelectedColorProperty
        /// </summary>
        public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create<SelectedStackView, Color>(p => p.SelectedColor, Color.Default);
        /// <summary>
        /// Color.Default here means no explicit colour has been chosen.
        /// </summary>
        public Color SelectedColor
        {
            get
            {
                return (Color)GetValue(SelectedColorProperty);
            }
            set
            {
                SetValue(SelectedColorProperty, value);
            }
        }

        /// <summary>
        /// Selecter = true
        /// </summary>
        public bool Selector = true;

        /// <summary>
        /// Selector defaults to true and, being a field rather than a BindableProperty, cannot be
        /// bound and raises no change notification.
        /// </summary>
        public SelectedStackView() : base()
        {

        }
    }
}
