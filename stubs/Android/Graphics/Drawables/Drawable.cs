// Stand-in for Mono.Android's Android.Graphics.Drawables (and .Shapes): shells.
namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    public class ShapeDrawable : Drawable
    {
        /// <summary>
        /// The shape is dropped here; Android keeps it and draws it with Paint.
        /// </summary>
        public ShapeDrawable(Shapes.Shape shape)
        {
        }

        public Paint Paint { get; } = new Paint();
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public class Shape : Java.Lang.Object
    {
    }

    public class RectShape : Shape
    {
    }
}
