/*
 * Annotation intent kinds as distinct single bits from 0x01 to 0x10000. None is 1 rather than 0,
 * so a zero value matches no member.
 */
namespace Daldevik.Core.Graphics
{
    public enum IT
    {
        #region Binding
        None = 0x01,
        Flag = 0x02,
        LineDimension = 0x04,
        LineArrow = 0x08,
        CircleArc = 0x10,
        CircleDimension = 0x20,
        PolyLineDimension = 0x40,
        FreeTextCallout = 0x80,
        PolygonRadius = 0x100,
        PolygonDimension = 0x200,
        PolyLineAngle = 0x0400,
        StampSnapshot = 0x0800,
        SquareImage = 0x1000,
        FreeTextTypeWriter = 0x2000,
        PolygonCount = 0x4000,
        PolyText = 0x8000,
        PolygonCloud = 0x00010000
        #endregion
    }
}
