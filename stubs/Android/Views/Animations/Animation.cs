// Stand-in for Mono.Android's Android.Views.Animations: shells that animate nothing.
namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
    }
}
