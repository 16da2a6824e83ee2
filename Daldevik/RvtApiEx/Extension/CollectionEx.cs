/*
 * Element queries on a Revit document: non-type elements of given built-in categories, optionally
 * limited to one view, and a list of all sheets. GetFromView is the public entry and delegates to
 * GetFromDocument.
 */
namespace RvtApiEx.Extension
{
	using Autodesk.Revit.DB;
	using Autodesk.Revit.UI;
	using Daldevik.Rvt.APIUtility;
	using Daldevik.Utility.Extensions;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;

	public static class CollectionEx
	{
		/// <summary>
		/// Each category becomes an ElementCategoryFilter and the filters are OR-ed, so an element
		/// matching any listed category passes; WhereElementIsNotElementType keeps instances and
		/// drops type elements.
		/// </summary>
		private static List<Element> GetFromDocument(Document doc, View v, BuiltInCategory[] bics)
		{
			IList<ElementFilter> categoryFilters = new List<ElementFilter>(bics.Count());
			foreach (var bic in bics)
			{
				categoryFilters.Add(new ElementCategoryFilter(bic));
			}

			LogicalOrFilter categoryFilter = new LogicalOrFilter(categoryFilters);

			// A null view means the whole document is searched.
			var collector = v == null ? new FilteredElementCollector(doc) : new FilteredElementCollector(doc, v.Id);
			collector
				.WherePasses(categoryFilter)
				.WhereElementIsNotElementType();
			return collector.ToList();
		}
		public static List<Element> GetFromView(this Document doc, View v, params BuiltInCategory[] bics)
		{
			return GetFromDocument(doc, v, bics);
		}


		public static List<ViewSheet> GetAllSheets(this Document doc)
		{
			var result = new List<ViewSheet>();

			// The class filter admits only ViewSheet elements, so the ViewSheet cast in the
			// foreach holds for every item.
			ElementClassFilter cffilter = new ElementClassFilter(typeof(ViewSheet));
			foreach (ViewSheet vs in new FilteredElementCollector(doc).WherePasses(cffilter))
				result.Add(vs);
			return result;
		}

	}
}
