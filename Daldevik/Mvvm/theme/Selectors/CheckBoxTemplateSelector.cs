/*
 * Two template selectors. One chooses the filter or the default checkbox template, depending on
 * whether the container sits inside a filter view. The other chooses the place-family button
 * template for the current host platform.
 */
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.Views;
using Daldevik.Utility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daldevik.Mvvm.theme.Selectors
{
    public class CheckBoxTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FilterDisplay { get; set; }
        public DataTemplate DefaultDisplay { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The upward search for a filter view starts at the container's visual parent.
            DependencyObject parentVisul = VisualTreeHelper.GetParent(container);
            FilterView filter = parentVisul.FindParent<FilterView>(string.Empty);
            if (filter != null)
            {
                return FilterDisplay;
            }

            return DefaultDisplay;
        }
    }

    public class PlatformSelector : DataTemplateSelector
    {
        public DataTemplate RevitPlaceFamilyButton { get; set; }
        public DataTemplate SAPlaceFamilyButton { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item is ignored. Any platform other than Revit gets the SA template.
            if (Globals.PlatformType == Platform.REVIT)
            {
                return RevitPlaceFamilyButton;
            }

            return SAPlaceFamilyButton;
        }
    }
}
