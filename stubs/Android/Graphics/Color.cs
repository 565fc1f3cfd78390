// Stand-in for Mono.Android's Android.Graphics.Color: an ARGB value.
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        readonly uint _argb;

        public Color(int argb)
        {
            _argb = (uint)argb;
        }

        public Color(byte r, byte g, byte b) : this(r, g, b, 255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            _argb = (uint)(a << 24 | r << 16 | g << 8 | b);
        }

        public byte A => (byte)(_argb >> 24);

        public byte R => (byte)(_argb >> 16);

        public byte G => (byte)(_argb >> 8);

        public byte B => (byte)_argb;

        public static Color Argb(int alpha, int red, int green, int blue) => new Color((byte)red, (byte)green, (byte)blue, (byte)alpha);

        /// <summary>Parses "#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            // A missing # is accepted here and color names such as red throw; Android needs the #
            // for hex and also accepts names.
            var hex = colorString.TrimStart('#');
            if (hex.Length != 6 && hex.Length != 8)
            {
                throw new Java.Lang.IllegalArgumentException("Unknown color");
            }

            var value = uint.Parse(hex, NumberStyles.HexNumber);
            return new Color((int)(hex.Length == 6 ? 0xFF000000 | value : value));
        }

        public static Color Transparent => new Color(0);
        public static Color White => Argb(255, 255, 255, 255);
        public static Color Gray => Argb(255, 136, 136, 136);
        public static Color Blue => Argb(255, 0, 0, 255);

        public override string ToString() => "#" + _argb.ToString("X8");
    }
}
