namespace SvgConverter
{
    /// <summary>
    /// Type of XAML object produced by the SVG conversion.
    /// </summary>
    public enum ResultMode
    {
        DrawingGroup = 0,
        DrawingImage
    }
}
