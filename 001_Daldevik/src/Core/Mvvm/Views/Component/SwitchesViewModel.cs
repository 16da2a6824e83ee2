namespace Daldevik.Core.Mvvm.Views.Component
{
  using Daldevik.Core.Mvvm.ModelViews;
  using Daldevik.Utility;
  using Daldevik.Utility.Extensions;
  using Daldevik.Utility.Mvvm.ViewModels;

  /// <summary>
  /// The static fields keep the most recent switch values for every instance, so other code can
  /// read them through the static getters without holding a view model.
  /// </summary>
  public class SwitchesViewModel : ViewModel
  {
    private static bool s_disply = true;
    private static bool s_blend = false;

    public static bool GetDisplayState()
    {
      return s_disply;
    }

    public static bool GetBlendState()
    {
      return s_blend;
    }

    public SwitchesViewModel()
    {
      DisplayMarkup = true;
      BlendMarkups = false;
    }

    public IssueModelView SelectedModel
    {
      get => GetValue<IssueModelView>(nameof(SelectedModel));
      set
      {
        // The value is stored first because the check below reads it back through SelectedModel.
        SetValue(value, nameof(SelectedModel), null);
        // A newly selected issue whose markups are hidden takes over the current display switch;
        // one that already shows markups is left as it is.
        if (value is IssueModelView m && !SelectedModel.DisplayMarkup)
        {
          SelectedModel.DisplayMarkup = DisplayMarkup;
        }
      }
    }


    public static void Reset()
    {
      s_disply = true;
      s_blend = false;
    }

    public bool DisplayMarkup
    {
      get => GetValue<bool>(nameof(DisplayMarkup));
      set
      {
        SetValue(value, nameof(DisplayMarkup), null);
        // set here
        s_disply = value;
        // Turning the switch on forces the issue's markups on; turning it off leaves that flag
        // alone and only refreshes the platform display.
        if (SelectedModel is IssueModelView m)
        {
          if (value)
          {
            SelectedModel.DisplayMarkup = true;
          }

          SelectedModel?.Platform_DisplayMarkup();
        }
      }
    }

    public bool BlendMarkups
    {
      get => GetValue<bool>(nameof(BlendMarkups));
      set
      {
        SetValue(value, nameof(BlendMarkups), null);
        // set here
        s_blend = value;
        SelectedModel?.Platform_BlendMarkup();
      }
    }
  }
}
