namespace Daldevik.Core.Graphics
{
    /// <summary>
    /// Bit values let several annotation intents be combined into one mask.
    /// </summary>
    public enum IT
    {
        None = 0x0001,
        Flag = 0x0002,
        LineDimension = 0x0004,
        LineArrow = 0x0008,
        CircleArc = 0x0010,
        CircleDimension = 0x0020,
        PolyLineDimension = 0x0040,
        FreeTextCallout = 0x0080,
        PolygonRadius = 0x0100,
        PolygonDimension = 0x0200,
        PolyLineAngle = 0x0400,
        StampSnapshot = 0x0800,
        SquareImage = 0x1000,
        FreeTextTypeWriter = 0x2000,
        PolygonCount = 0x4000,
        PolyText = 0x8000,
        PolygonCloud = 0x10000
    }
}
