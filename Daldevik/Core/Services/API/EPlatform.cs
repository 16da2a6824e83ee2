namespace Daldevik.Core.Services.API
{
    /// <summary>
    /// The host a page is shown in.
    /// </summary>
    public enum EPlatform
    {
        eAutoCAD
    }
}
