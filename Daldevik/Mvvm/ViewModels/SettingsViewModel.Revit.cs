using Daldevik.Core.Mvvm.Models;
using Daldevik.Utility.Mvvm.ViewModels;

namespace Daldevik.Mvvm.ViewModels;

public partial class SettingsViewModel
{
    /// <summary>
    /// Revit matches a PDF page to its sheet by the title block's box (SheetBlock), so its import
    /// settings say what the box leaves out. Platform_UpdateSettings_Revit reads them back in this
    /// order.
    /// </summary>
    private void Platform_LoadImportSettings_Revit()
    {
        AddSetting("Skip outer border", Settings.Instance.SkipOuterBorder,
            "Measure the title block without the lines of its outer border.");
        AddSetting("Skip labels", Settings.Instance.SkipLabels,
            "Measure the title block without its labels.");
        AddSetting("Skip text notes", Settings.Instance.SkipTextNotes,
            "Measure the title block without its text notes.");
    }

    private void AddSetting(string title, bool selected, string hint)
    {
        DisplaySettings.Add(new ViewModel { Title = title, Selected = selected, Hint = hint });
    }

    private void Platform_UpdateSettings_Revit()
    {
        Settings.Instance.SkipOuterBorder = DisplaySettings[0].Selected;
        Settings.Instance.SkipLabels = DisplaySettings[1].Selected;
        Settings.Instance.SkipTextNotes = DisplaySettings[2].Selected;
    }
}
