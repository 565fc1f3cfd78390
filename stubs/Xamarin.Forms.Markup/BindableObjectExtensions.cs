// Stand-in for Xamarin.Forms 4's C# markup (Xamarin.Forms.Markup), which Xamarin.Forms 5.0 no
// longer ships: only the Bind form that the shared code calls.
namespace Xamarin.Forms.Markup
{
    /// <summary>
    /// Fluent binding helpers.
    /// </summary>
    public static class BindableObjectExtensions
    {
        /// <summary>
        /// Binds <paramref name="targetProperty"/> to <paramref name="path"/> and returns the object.
        /// </summary>
        public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path = ".", BindingMode mode = BindingMode.Default, IValueConverter converter = null) where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path, mode, converter));
            return bindable;
        }
    }
}
