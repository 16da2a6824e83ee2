/*
 * Converts WPF and System.Drawing colors to "#AARRGGBB" text in uppercase hex, and parses color
 * strings back into WPF colors.
 */
namespace Daldevik.Utility.Extensions
{
    public static class ColorEx
    {
        public static string ToHex(this System.Windows.Media.Color c)
        {
            // Opaque red gives "#FFFF0000"; alpha always comes first, then red, green and blue,
            // two digits each.
            return "#" + c.A.ToString("X2") + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        public static System.Windows.Media.Color FromHexMedia(this string c)
        {
            // ColorConverter also accepts named colors such as "Red"; text it cannot parse throws.
            return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(c);
        }
        public static string ToHex(this System.Drawing.Color c)
        {
            return "#" + c.A.ToString("X2") + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }
    }
}
