/*
 * Holds one filter entry: its display name, its kind (checkable, text, list or combo list, text by
 * default) and its current text, boolean or index value; Init ignores the model it receives.
 */
namespace Daldevik.Core.Mvvm.ViewModels
{
	using Daldevik.Utility.Mvvm.ModelViews;

	using System.Collections.Generic;

	public class FilterItemModelView : ModelView
	{
		public enum FilterType
		{
			Checkable,
			Text,
			List,
			ComboList
		}

		public string Name { get; set; }
		public string NullText { get => GetValue<string>(); set => SetValue(value); }

		public override void Init(Database.Abstracts.AbsCore model)
		{
		}


		public int SelectedIndex { get => GetValue<int>(); set => SetValue(value); }
		public FilterType ItemFilterType { get; set; } = FilterType.Text;
		public string StringFilterValue { get => GetValue<string>(); set => SetValue(value); }
		public bool BoolFilterValue { get => GetValue<bool>(); set => SetValue(value); }
	}
}
