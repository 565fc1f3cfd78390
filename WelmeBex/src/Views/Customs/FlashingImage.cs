/*
 * An Image that starts or stops a flashing animation whenever its bindable ExecuteFlashing flag
 * changes. The property-changed callback passes the new flag to CustomAnimation.ExecuteFlashing,
 * which does the actual animating.
 */
using Xamarin.Forms;
using WelmeBex.Utils;

namespace WelmeBex.Views.Customs
{
    public class FlashingImage : Image
    {
        /// <summary>
        /// ExecuteFlashingProperty
        /// </summary>
        public static readonly BindableProperty ExecuteFlashingProperty = BindableProperty.Create<FlashingImage, bool>(p => p.ExecuteFlashing, false, BindingMode.TwoWay, propertyChanged: (view, mOld, mNew) => {
            // The callback fires only when the stored value actually changes, so setting the same
            // flag twice does not restart or stop the animation again.
            FlashingImage image = view as FlashingImage;
            // Read after the change, so this is the new value, the same as mNew.
            bool state = image.ExecuteFlashing;
            CustomAnimation.ExecuteFlashing(image,state);
        });

       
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

        public FlashingImage()
        {

        }


    }
}
