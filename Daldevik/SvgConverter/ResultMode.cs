/*
 * Chooses between two result kinds: DrawingGroup or DrawingImage.
 */
using System.Xml.XPath;

namespace SvgConverter
{
    public enum ResultMode
    {
        DrawingGroup,
        DrawingImage,
    }
}
