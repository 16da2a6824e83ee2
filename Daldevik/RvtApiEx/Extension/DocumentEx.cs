/*
 * Finds a Revit link instance by its linked document's path and derives the transform from host
 * coordinates into that link.
 */
namespace RvtApiEx.Extension
{
	using Autodesk.Revit.DB;
	using System.Linq;
	using System.Windows;
	public static class DocumentEx
	{
		public static RevitLinkInstance GetLinkInstance(this Document doc, string path)
		{
			var revitLinkInstances = new FilteredElementCollector(doc)
			   .WhereElementIsNotElementType()
			   .OfClass(typeof(RevitLinkInstance));

			// The match is exact string equality on PathName; a link whose document isn't loaded
			// has a null PathName, so a null path matches it.
			return (from RevitLinkInstance r in revitLinkInstances
					where r.GetLinkDocument()?.PathName == path
					select r).FirstOrDefault();
		}
		public static Transform GetTransformFromLink(this Document doc, string path)
		{
			var linkInstance = doc.GetLinkInstance(path);
			if (linkInstance == null)
				return null;
			// The inverse of the link's total transform maps host-model points into link
			// coordinates; null comes back when no link matches.
			return linkInstance.GetTotalTransform().Inverse;
		}

	}
}
