/*
 * Holds plain data for one menu row: its text and alignment, an image with its size and margin,
 * the row height, an index and a MenuTag.
 */
using System;
using Xamarin.Forms;

namespace WelmeBex.Models
{
    public class Menu
    {

        public int Index { get; set; }
        public string Content { get; set; }
        public string Image { get; set; }
        public float ImageWidth { get; set; }
        public float ImageHeight { get; set; }
        public Thickness ImageMargin { get; set; }
        public int MenuHeight { get; set; }
        public TextAlignment ContentAlignment { get; set; }
        public MenuTag Tag { get; set; }

    }
}
