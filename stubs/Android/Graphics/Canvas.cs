// Stand-in for Mono.Android's Android.Graphics.Canvas: a shell that draws nothing.
namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }
}
