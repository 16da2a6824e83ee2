namespace Daldevik.Core.Mvvm.Models
{
	using Daldevik.Core.Graphics;
	using Daldevik.Core.Mvvm.Views;
	using Daldevik.Database.Attribs;
	using Daldevik.Mvvm.Views;
	using Daldevik.Utility;
	using Daldevik.Utility.Extensions;

	using Newtonsoft.Json;

	using PDFLib;

	using System;
	using System.Collections.Generic;
	using System.Dynamic;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Windows;
	using System.Windows.Media.Animation;

	using Visibility = System.Windows.Visibility;

	/// <summary>
	/// A markup issue read from a PDF annotation and stored in SQLite. Values in [SQLite.Ignore]
	/// properties are rebuilt through the JSON columns in ConvertToDb and ConvertFromDb.
	/// </summary>
	[SQLTable]
	public partial class Issue : Database.Abstracts.AbsCore
	{
		/// <summary>
		/// Calling this also refreshes FamilyAndType and Assignee from CustomColumnData as a side
		/// effect.
		/// </summary>
		private IssueTypeEnum Plateform_GetIssueType_Acad()
		{
			this.ExtractCustomColumns();
			return IssueTypeEnum.PdfAnnotation;
		}
		/// <summary>
		/// Only Revit places families or draws elements; AutoCAD and the standalone app keep every
		/// issue a PDF annotation.
		/// </summary>
		private IssueTypeEnum Plateform_GetIssueType()
		{
			switch (Globals.PlatformType)
			{
				case Platform.REVIT: return Plateform_GetIssueType_Revit();
				default: return Plateform_GetIssueType_Acad();
			}
		}
	}
}
