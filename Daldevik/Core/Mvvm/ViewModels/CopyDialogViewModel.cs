/*
 * Copies the chosen filter item's title to the clipboard whenever the selection changes, and
 * exposes a confirmation message the view can show.
 */
using System.Windows;
using Daldevik.Utility.Mvvm.ViewModels;

namespace Daldevik.Core.Mvvm.ViewModels;

public class CopyDialogViewModel : ViewModel
{
    public FilterItemModelView SelectedModel
    {
        get => GetValue<FilterItemModelView>();
        set
        {
            SetValue(value);
            // A null selection or an empty title is still stored, but the clipboard and the
            // message stay unchanged.
            if (value == null || string.IsNullOrEmpty(value.Title))
            {
                return;
            }
            Clipboard.SetText(value.Title);
            CopyNotification = "Copied: " + value.Title;
        }
    }

    public string CopyNotification
    {
        get => GetValue<string>();
        set => SetValue(value);
    }
    public CopyDialogViewModel() { }
}
