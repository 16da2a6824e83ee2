using Daldevik.Database;
using System.Windows;

namespace Daldevik.Mvvm.theme.Selectors
{
    public class PlatformSelector : System.Windows.Controls.DataTemplateSelector
    {
        #region Properties
        public DataTemplate RevitPlaceFamilyButton { get; set; }
        public DataTemplate SAPlaceFamilyButton { get; set; }
        #endregion
        /// <summary>
        /// Any platform other than REVIT gets the SA template.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (Globals.PlatformType == Platform.REVIT) { return RevitPlaceFamilyButton; }
            else { return SAPlaceFamilyButton; }
        }
    }
}
