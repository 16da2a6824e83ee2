/*
 * Chooses one of four templates from a FilterItemModelView's ItemFilterType, and other types fall
 * back to the base selector, which returns null. Any item that is not a FilterItemModelView makes
 * the cast yield null and the property access throw.
 */
using Daldevik.Core.Mvvm.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Daldevik.Core.Mvvm.Views.Selectors
{
	public class FilterSelector : DataTemplateSelector
	{
		public DataTemplate ComboFilter { get; set; }
		public DataTemplate CheckFilter { get; set; }
		public DataTemplate TextFilter { get; set; }
		public DataTemplate ListFilter { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			return (item as FilterItemModelView).ItemFilterType switch
			{
				FilterItemModelView.FilterType.Checkable => CheckFilter,
				FilterItemModelView.FilterType.Text => TextFilter,
				FilterItemModelView.FilterType.List => ListFilter,
				FilterItemModelView.FilterType.ComboList => ComboFilter,
				_ => base.SelectTemplate(item, container),
			};
		}
	}
}
