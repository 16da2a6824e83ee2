namespace Daldevik.Utility.Mvvm.ViewModels
{
    /// <summary>
    /// Icon shown in a message dialog.
    /// </summary>
    public enum MessageIcon
    {
        Information,
        Question,
        Error,
        Warning,
        InternetConnectionError
    }
}
