/*
 * Annotation subtypes as distinct single bits from 0x01 to 0x10000; with Normal at 1, a zero value
 * matches no member.
 */
namespace Daldevik.Core.Graphics
{
    public enum PDFSubType
    {
        #region Binding
        Normal = 0x01,
        Ink = 0x02,
        PolyLine = 0x04,
        Circle = 0x08,
        FreeText = 0x10,
        Square = 0x20,
        Highlight = 0x40,
        Popup = 0x80,
        Link = 0x100,
        Stamp = 0x200,
        Line = 0x0400,
        Polygon = 0x0800,
        Text = 0x1000,
        StrikeOut = 0x2000,
        Underline = 0x4000,
        Squiggly = 0x8000,
        Widget = 0x10000

        #endregion
    }
}
