using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    /// <summary>
    /// Fluent binding helper for views built in code.
    /// </summary>
    public static class BindingExtensions
    {
        /// <summary>
        /// Binds <paramref name="targetProperty"/> to <paramref name="path"/> and returns the object.
        /// </summary>
        public static T WithBinding<T>(this T bindable, BindableProperty targetProperty, string path) where T : BindableObject
        {
            bindable.SetBinding(targetProperty, path);
            return bindable;
        }
    }
}
