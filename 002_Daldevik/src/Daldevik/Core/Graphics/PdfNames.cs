using System.ComponentModel;

namespace Daldevik.Core.Graphics
{
	/// <summary>
	/// Where a Description is present it gives the PDF key name. Other members are used by their
	/// own name.
	/// </summary>
	public enum PdfNames
	{
		PageLabels,
		Limits,
		Nums,
		[Description("P")]
		PageTitle,
		Pages,
		Kids,
		Annots,
		[Description("NM")]
		AnnotId,
		Subtype,
		[Description("T")]
		Author,
		Contents,
		/// <summary>
		/// Optional Content Group
		/// </summary>
		[Description("OC")]
		Layer,
		Name,
		[Description("M")]
		ModifiedDate,
		/// <summary>
		/// Group Reference
		/// </summary>
		[Description("IRT")]
		GroupReference,
		/// <summary>
		/// Group
		/// </summary>
		[Description("RT")]
		Group,
		/// <summary>
		/// Subject
		/// </summary>
		[Description("Subj")]
		Subject,
		State,
		StateModel,
		BSIColumnData,
		DisplayOrder,
		/// <summary>
		/// Blending Mode
		/// </summary>
		BlendingMode,
		BSIAnnotColumns,
		S,
		Type
	}
}
