namespace SvgConverter
{
    /// <summary>
    /// Tells whether a path refers to a folder or a file.
    /// </summary>
    public enum PathIs
    {
        Folder,
        File
    }
}
