/*
 * Holds two markup toggles and mirrors each one into a static field, so other code can read the
 * latest value through the static getters without an instance. Setting a toggle also pushes the
 * change to the selected issue item. Creating an instance resets both static fields through the
 * property setters. Reset restores the static defaults but leaves existing instances' properties
 * unchanged.
 */
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Utility.Mvvm.ViewModels;

namespace Daldevik.Core.Mvvm.Views.Component;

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
        get => GetValue<IssueModelView>();
        set
        {
            SetValue(value);
            // A newly selected item that hides its markup takes the current DisplayMarkup setting,
            // while one already showing markup keeps it.
            if (value != null && !SelectedModel.DisplayMarkup)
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
        get => GetValue<bool>();
        set
        {
            SetValue<bool>(value);
            s_disply = value;
            
            if (SelectedModel != null) 
            {
                // Turning display off leaves the item's own flag as it is, so only the platform
                // refresh runs.
                if (value) {
                    SelectedModel.DisplayMarkup = true;
                }
                SelectedModel?.Platform_DisplayMarkup();
            }
        }
    }

    public bool BlendMarkups
    {
        get => GetValue<bool>();
        set
        {
            SetValue(value);
            s_blend = value;
            
            SelectedModel?.Platform_BlendMarkup();
        }
    }
}
