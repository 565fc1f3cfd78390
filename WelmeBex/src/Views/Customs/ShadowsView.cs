/*
 * AbsoluteLayout subclass with an empty constructor that adds no behavior of its own.
 */
using Xamarin.Forms;
namespace WelmeBex.Views.Customs
{
    public class ShadowsView : AbsoluteLayout
    {
        public ShadowsView()
        {
        }
    }
}
