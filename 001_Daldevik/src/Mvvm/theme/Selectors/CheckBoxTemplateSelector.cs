using Daldevik.Core.Mvvm.Views;
using Daldevik.Utility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daldevik.Mvvm.theme.Selectors
{
    public class CheckBoxTemplateSelector : DataTemplateSelector
    {
        #region Properties
        public DataTemplate FilterDisplay { get; set; }
        public DataTemplate DefaultDisplay { get; set; }


        #endregion
        /// <summary>
        /// Uses the filter template when the container sits inside a FilterView, and the default
        /// template otherwise.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Starts at the container's visual parent, so the container itself is never matched.
            var o = VisualTreeHelper.GetParent(container).FindParent<FilterView>();
            if (o != null)
            {
                return this.FilterDisplay;
            }
            return DefaultDisplay;
            }
    }
}
