namespace Daldevik.Utility
{
    /// <summary>
    /// Folder categories the files are sorted into.
    /// </summary>
    public enum Folders
    {
        Projects,
        PDF,
        Images,
        others
    }
}
