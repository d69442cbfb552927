/*
 * Converts between hex color text and WPF Color values. CreateColor drops one leading '#' and
 * picks the layout by length: the 3 and 4 digit forms use one digit per channel, the 6 and 8 digit
 * forms use two, and the 4 and 8 digit forms begin with alpha. ToHexColor writes only red, green
 * and blue, so alpha is lost on a round trip.
 */
using System.Text;
using System.Windows.Media;

namespace Q.Editor.Models
{
    public static class ColorModelEx
    {
        public static Color CreateColor(this string colorText)
        {
            // Null or empty text yields the default Color, with every channel, alpha included, at
            // zero.
            if (string.IsNullOrEmpty(colorText))
                return new Color();
            if (colorText[0] == '#')
            {
                colorText = colorText.Substring(1);
            }
            // Alpha starts opaque for the 3 and 6 digit forms; any other length skips the switch
            // and returns opaque black.
            byte a = 255;
            byte r = 0;
            byte g = 0;
            byte b = 0;
            switch(colorText.Length)
            {
                case 3:
                    r = CharToByte(colorText[0]);
                    g = CharToByte(colorText[1]);
                    b = CharToByte(colorText[2]);
                    break;
                case 4:
                    a = CharToByte(colorText[0]);
                    r = CharToByte(colorText[1]);
                    g = CharToByte(colorText[2]);
                    b = CharToByte(colorText[3]);
                    break;
                case 6:
                    r = CharToByte2(colorText.Substring(0, 2));
                    g = CharToByte2(colorText.Substring(2, 2));
                    b = CharToByte2(colorText.Substring(4, 2));                    
                    break;
                case 8:
                    a = CharToByte2(colorText.Substring(0, 2));
                    r = CharToByte2(colorText.Substring(2, 2));
                    g = CharToByte2(colorText.Substring(4, 2));
                    b = CharToByte2(colorText.Substring(6, 2));
                    break;
            }
            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// Multiplies one digit by 16, so 'F' gives 240 and "#FFF" becomes 240,240,240; a non-hex
        /// character gives 0.
        /// </summary>
        private static byte CharToByte(char c)
        {
            if (c >= '0' && c <= '9')
                return (byte)( (c - '0') * 16);
            if (c >= 'A' && c <= 'F')
                return (byte)((c-'A' + 10) * 16);
            if (c >= 'a' && c <= 'f')
                return (byte)((c - 'a' + 10) * 16);
            return 0;
        }

        /// <summary>
        /// Reads two digits as high*16+low, e.g. "7f" gives 7*16+15 = 127. A non-hex high digit
        /// counts as 0, and a non-hex low digit adds nothing.
        /// </summary>
        private static byte CharToByte2(string color)
        {
            int r = 0;
            if (color[0] >= '0' && color[0] <= '9')
                r = color[0] - '0';
            else if (color[0] >= 'A' && color[0] <= 'F')
                r = color[0] - 'A' + 10;
            else if (color[0] >= 'a' && color[0] <= 'f')
                r = color[0] - 'a' + 10;
            r *= 16;
            if (color[1] >= '0' && color[1] <= '9')
                return (byte)(color[1] - '0' + r);
            if (color[1] >= 'A' && color[1] <= 'F')
                return (byte)(color[1] - 'A' + 10 + r);
            if (color[1] >= 'a' && color[1] <= 'f')
                return (byte)(color[1] - 'a' + 10 + r);
            return (byte)r;
        }

        public static string ToHexColor(this Color color)
        {
            StringBuilder sb = new StringBuilder();
            // X2 pads each channel to two uppercase digits, e.g. 10 becomes "0A".
            sb.AppendFormat("{0:X2}", color.R);
            sb.AppendFormat("{0:X2}", color.G);
            sb.AppendFormat("{0:X2}", color.B);
            return "#" + sb.ToString();
        }
    }
}
