/*
 * Label whose bindable ExecuteFlashing flag hands each change to CustomAnimation.ExecuteFlashing,
 * passing the label, the new flag value and 1.
 */
using WelmeBex.Utils;
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    public class FlashingLabel : Label
    {
        public bool ExecuteFlashing
        {
            get
            {
                return (bool)GetValue(ExecuteFlashingProperty);
            }
            set
            {
                SetValue(ExecuteFlashingProperty, value);
            }
        }
        /// <summary>
        /// The default is false and the handler fires only on a real change, so nothing runs until
        /// the flag is first set to true.
        /// </summary>
        public static readonly BindableProperty ExecuteFlashingProperty = BindableProperty.Create<FlashingLabel, bool>(p => p.ExecuteFlashing, false, propertyChanged: (view, mOld, mNew) =>
        {
            var label = view as FlashingLabel;
            bool value = label.ExecuteFlashing;
            CustomAnimation.ExecuteFlashing(label, value, 1);
        });
    }
}
