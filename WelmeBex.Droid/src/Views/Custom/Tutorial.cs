/*
 * Dims the whole view except a circular hole over one tutorial target at a time; Next moves to the
 * following target and redraws, stopping at the last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using WelmeBex.Models;
using WelmeBex.Utils;
using Forms = Xamarin.Forms.Forms;
using Rect = Android.Graphics.Rect;

namespace WelmeBex.Droid.Views.Custom
{
    public class Tutorial : View
    {
        List<TutorialInformation> _informations;

        Paint _paint = new Paint();
        int _count = 0;
        public Tutorial(Context context, List<TutorialInformation> informations) : base(context)
        {
            _informations = informations;
            SetBackgroundColor(Color.Transparent);
            _paint.Flags = PaintFlags.AntiAlias;
            _paint.Color = Color.Transparent;
            _paint.SetStyle(Paint.Style.Fill);
        }

        protected override void OnDraw(Canvas canvas)
        {
            // A null list or an index past its end draws nothing, leaving the view transparent.
            if (_informations == null || _informations.Count <= _count)
                return;

            var density = Forms.Context.Resources.DisplayMetrics.Density;

            var x = (float)_informations[_count].X;
            var y = (float)_informations[_count].Y;
            var width = (float)_informations[_count].Width;
            var height = (float)_informations[_count].Height;

            Path path = new Path();
            // Targets are in dp scaled by density; the radius is half the longer side, centred at
            // the top-left plus the radius: x 10, y 20, width 40, height 20 at density 2 give
            // radius 40 centred at (60, 80).
            float radius = width > height ? width * density / 2f : (height) * density / 2f;
            path.AddCircle(x * density + radius, y * density + radius, radius, Path.Direction.Cw);
            path.SetFillType(Path.FillType.InverseEvenOdd);
            canvas.DrawPath(path, _paint);
            // The inverse fill covers everything outside the circle, so clipping to it keeps the
            // dark fill out of the hole.
            canvas.ClipPath(path);
            canvas.DrawColor(Color.ParseColor("#A6000000"));
        }

        public void Next()
        {
            if (_informations == null || _informations.Count - 1 <= _count)
                return;

            _count += 1;
            Invalidate();
        }
    }
}
