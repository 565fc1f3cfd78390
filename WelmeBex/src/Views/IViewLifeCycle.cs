/*
 * Declares IViewLifeCycle, whose single method PageRemoved takes no arguments and returns nothing.
 */
namespace WelmeBex.Views
{
    public interface IViewLifeCycle
    {
        void PageRemoved();
    }
}
