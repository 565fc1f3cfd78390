/*
 * Holds a seek bar's state and draws nothing itself. It keeps an integer Value that binds two-way
 * by default, a MaxValue, and an AllowSeek flag that the only constructor fixes. Each change of
 * Value goes to the DidValueChange callback, and Dispose drops that callback.
 */
using System;
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    public class ExtendSeekBar : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(int), typeof(ExtendSeekBar), default(int), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            // Runs only when the stored value really changes; with no callback assigned, the new
            // value is just stored.
            if ((bindable as ExtendSeekBar).DidValueChange != null)
            {
                (bindable as ExtendSeekBar).DidValueChange((int)newValue);
            }
        });
        public int Value
        {
            get
            {
                return (int)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
        public bool AllowSeek;
        public Action<int> DidValueChange { get; set; }
        public ExtendSeekBar(bool allowSeek)
        {
            this.AllowSeek = allowSeek;
        }
        public int MaxValue { get; set; }
        private void SeekBar_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }
        /// <summary>
        /// A plain method rather than an IDisposable implementation, so it runs only when it is
        /// called directly.
        /// </summary>
        public void Dispose()
        {
            DidValueChange = null;
        }
    }
}
