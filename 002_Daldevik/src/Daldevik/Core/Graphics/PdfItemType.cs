namespace Daldevik.Core.Graphics
{
	/// <summary>
	/// Tells whether an item is a page or an annotation.
	/// </summary>
	public enum PdfItemType
	{
		Page,
		Annot
	}
}
