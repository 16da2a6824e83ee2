namespace Daldevik.Core.Graphics
{
    /// <summary>
    /// Markup subtypes given as distinct single-bit values so they can be combined in a mask.
    /// </summary>
    public enum PDFSubType
    {
        Normal = 0x0001,
        Ink = 0x0002,
        PolyLine = 0x0004,
        Circle = 0x0008,
        FreeText = 0x0010,
        Square = 0x0020,
        Highlight = 0x0040,
        Popup = 0x0080,
        Link = 0x0100,
        Stamp = 0x0200,
        Line = 0x0400,
        Polygon = 0x0800,
        Text = 0x1000,
    }

}
