// Stand-in for Mono.Android's Android.Graphics: Canvas, Paint, Path, Rect, Bitmap, Typeface...
// shells that draw nothing; Rect/RectF/Point keep their numbers.
using System;
using Android.Content.Res;

namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// ClipPath and ClipRect change no clip and always return true here; Android returns
        /// whether the clip that is left is non-empty.
        /// </summary>
        public bool ClipPath(Path path) => true;

        public bool ClipRect(Rect rect, Region.Op op) => true;

        /// <summary>
        /// Every Draw method has an empty body and paints nothing, while Android's Canvas draws
        /// into its bitmap or view.
        /// </summary>
        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
        }

        public void DrawColor(Color color)
        {
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
        }

        public void DrawOval(float left, float top, float right, float bottom, Paint paint)
        {
        }

        public void DrawOval(RectF oval, Paint paint)
        {
        }

        public void DrawPath(Path path, Paint paint)
        {
        }

        public void DrawRect(RectF rect, Paint paint)
        {
        }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }

        public void DrawTextOnPath(string text, Path path, float hOffset, float vOffset, Paint paint)
        {
        }

    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            Flags = flags;
        }

        /// <summary>
        /// AntiAlias and Flags are separate here, so new Paint(PaintFlags.AntiAlias) still reads
        /// AntiAlias as false; on Android the property sets and reads that flag.
        /// </summary>
        public bool AntiAlias { get; set; }

        public Color Color { get; set; }

        public PaintFlags Flags { get; set; }

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; }

        /// <summary>A rough width: 0.55 of the text size per character.</summary>
        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize * 0.55f;

        public void GetTextBounds(string text, int start, int end, Rect bounds) => bounds.Set(0, -(int)TextSize, (int)MeasureText(text?.Substring(start, end - start)), 0);

        /// <summary>
        /// Color goes to zero (transparent) and Flags and AntiAlias are kept, while Android's reset
        /// restores every default, black color included.
        /// </summary>
        public void Reset()
        {
            Color = default(Color);
            StrokeWidth = 0;
            TextSize = 0;
        }

        public void SetStyle(Style style)
        {
        }

        public Typeface SetTypeface(Typeface typeface) => typeface;

        public sealed class Style : Java.Lang.Object
        {
            Style()
            {
            }

            public static Style Fill { get; } = new Style();
            public static Style Stroke { get; } = new Style();
        }
    }

    public class Path : Java.Lang.Object
    {
        public void AddArc(float left, float top, float right, float bottom, float startAngle, float sweepAngle)
        {
        }

        public void AddCircle(float x, float y, float radius, Direction dir)
        {
        }

        public void AddOval(float left, float top, float right, float bottom, Direction dir)
        {
        }

        public void LineTo(float x, float y)
        {
        }

        public void MoveTo(float x, float y)
        {
        }

        public void SetFillType(FillType ft)
        {
        }

        public sealed class Direction : Java.Lang.Object
        {
            Direction()
            {
            }

            public static Direction Cw { get; } = new Direction();
            public static Direction Ccw { get; } = new Direction();
        }

        public sealed class FillType : Java.Lang.Object
        {
            FillType()
            {
            }

            public static FillType InverseEvenOdd { get; } = new FillType();
        }
    }

    public class Point : Java.Lang.Object
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Set(left, top, right, bottom);
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }
    }

    public class Region : Java.Lang.Object
    {
        public sealed class Op : Java.Lang.Object
        {
            Op()
            {
            }

            public static Op Replace { get; } = new Op();
        }
    }

    public class Typeface : Java.Lang.Object
    {
        Typeface()
        {
        }

        /// <summary>Checks that the asset exists, as Android throws for a missing font.</summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            mgr.Open(path).Dispose();
            return new Typeface();
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public void Recycle()
        {
        }
    }

    public static class BitmapFactory
    {
        /// <summary>A blank bitmap; with InJustDecodeBounds only the size is given, as on Android.</summary>
        public static Bitmap DecodeResource(Resources res, int id, Options opts)
        {
            if (opts != null)
            {
                opts.OutWidth = 100;
                opts.OutHeight = 100;
                if (opts.InJustDecodeBounds)
                {
                    return null;
                }
            }

            // Any resource id gives a 100 by 100 image here; Android reports the size of the real
            // image.
            int sample = Math.Max(1, opts?.InSampleSize ?? 1);
            return new Bitmap(100 / sample, 100 / sample);
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutHeight { get; set; }

            public int OutWidth { get; set; }
        }
    }
}
