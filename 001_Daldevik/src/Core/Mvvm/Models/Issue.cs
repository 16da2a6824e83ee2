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

	using SQLite = Daldevik.Database.SQLite;
	using Visibility = System.Windows.Visibility;

	/// <summary>
	/// A markup issue read from a PDF annotation and stored in SQLite. Values in [SQLite.Ignore]
	/// properties are rebuilt through the JSON columns in ConvertToDb and ConvertFromDb.
	/// </summary>
	[SQLTable]
	public class Issue : Database.Abstracts.AbsCore
	{
		/// <summary>
		/// Calling this also refreshes FamilyAndType and Assignee from CustomColumnData as a side
		/// effect.
		/// </summary>
		private IssueTypeEnum Plateform_GetIssueType()
		{
			this.ExtractCustomColumns();
			return IssueTypeEnum.PdfAnnotation;
		}
		public byte[] ImgBin { get; set; }

		[SQLite.Ignore]
		[Obsolete("Don't use. this is only for upgrading version purposes only")]
		public Rect RevitRectangle { get; set; }
		[Obsolete("Don't use. this is only for upgrading version purposes only")]
		public string RevitRectangleJson { get; set; }
		public string RectangleJson { get; set; }
		public string CustomColumnDataJson { get; set; }

		public string AnnotID { get; set; }
		[SQLite.Ignore]
		public Rect Rectangle { get; set; } = Rect.Empty;
		[SQLite.Ignore]
		public PdfPage PageModel { get; set; }

		[SQLite.Ignore]
		public PDFAnnotationNET AnnotationNET { get; set; }
		public Int64 FKey_PdfPage { get; set; }
		[SQLite.Ignore]
		public Dictionary<string, string> CustomColumnData { get; set; } = new();

		//PDF annotation data
		//Key Value pair
		public string Contents { get; set; }
		public string Subject { get; set; }
		public DateTime Date { get; set; }
		public string FamilyAndType { get; set; }   // FamilyAndType attribute
		public string Layer { get; set; }
		[Obsolete("this is kept for version upgrade compatibility")]
		public StatusEnum Status { get; set; }
		public string JsonStatusModel { get; set; }
		[SQLite.Ignore]
		public StatusModel CustomStatus { get; set; }

		public int IssueNumber { get; set; }
		public IssueTypeEnum IssueType { get; set; } = IssueTypeEnum.PdfAnnotation;
		public string Assignee { get; set; }

		public override void Clean()
		{
			AnnotationNET?.Dispose();
			AnnotationNET = null;
			base.Clean();
		}

		public Issue()
		{
			this.Rectangle = new Rect(0, 0, 0, 0);
		}


		public bool IsUnknownIssue { get; set; }
		[Obsolete("Use StateModel.StateDate")]
		public DateTime StateDate { get; set; }
		public IssueTypeEnum GetIssueType()
		{
			return Plateform_GetIssueType();
		}

		/// <summary>
		/// The column keys come from Settings, so changing those settings changes which columns
		/// fill FamilyAndType and Assignee. A missing column gives an empty string.
		/// </summary>
		public void ExtractCustomColumns()
		{
			if (CustomColumnData.ContainsKey(Settings.Instance.FamilyandType))
			{
				FamilyAndType = CustomColumnData[Settings.Instance.FamilyandType];
			}
			else
			{
				FamilyAndType = "";
			}

			if (CustomColumnData.ContainsKey(Settings.Instance.Assignee))
			{
				Assignee = CustomColumnData[Settings.Instance.Assignee];
			}
			else
			{
				Assignee = "";
			}
		}

		public override void Terminate()
		{
			base.Terminate();
		}
		/// <summary>
		/// Must run before writing to the database, because CustomStatus and CustomColumnData are
		/// not stored directly.
		/// </summary>
		public override void ConvertToDb()
		{
			this.JsonStatusModel = CustomStatus.JSerialize();
			this.CustomColumnDataJson = JsonConvert.SerializeObject(CustomColumnData);
		}
		public override void ConvertFromDb()
		{
			try
			{
				// Rows written before JsonStatusModel existed are upgraded from the old Status
				// enum and StateDate.
				if (!string.IsNullOrEmpty(this.JsonStatusModel))
				{
					CustomStatus = JsonStatusModel.JDeserialize<StatusModel>();
				}
				else
				{
					CustomStatus = StatusModel.UpgradeFromEnum(this.Status);
					CustomStatus.StateDate = StateDate;
				}

				if (!string.IsNullOrEmpty(CustomColumnDataJson))
				{
					CustomColumnData = JsonConvert.DeserializeObject<Dictionary<string, string>>(CustomColumnDataJson);
				}
			}
			catch (Exception ex)
			{
				Log.LogException(ex, Severity.Critical, "Error converting issue from Database. The issue may need to be reloaded from the pdf", DebugLog.Release);
			}
		}

		public override ValidationResult Save()
		{
			base.Save();
			// A page that has not been saved yet (Id 0) is saved first, so the issue can be linked
			// to it as a child.
			if (PageModel.Id == 0)
			{
				PageModel.Save();
			}

			PageModel.AddChild(this);
			return Update();
		}

		[Obsolete("Use SetStatus(StatusModel)")]
		internal void SetStatus(StatusEnum stat)
		{
			this.Status = stat;
			this.StateDate = DateTime.Now;
		}

		internal void SetStatus(StatusModel stat)
		{
			// The status is cloned so that later changes to the shared status list do not change
			// this issue's history.
			this.CustomStatus = stat.Clone();
			this.CustomStatus.StateDate = DateTime.Now;
		}

		//Plateform specific fields
		public bool IsParsed { get; set; }
		public double RotationAngle { get; set; }
		public PDFSubType SubType { get; set; }
		public PDFDictionaryNET AnnotDic { get; internal set; }
		public BlendingMode BlendingMode { get; set; }

		public void ParseIssue()
		{
			if (IsParsed) return;
			if (AnnotDic == null)
			{
				Globals.Break();
				return;
			}
			PDFLibWrapper.ParseAnnotationDic(this);
			IsParsed = true;
		}

		public bool PrepareForRender()
		{
			// AnnotationNET is always refreshed, even when the cached Rectangle makes the method
			// return early.
			var newAnnot = AnnotationNET = PageModel.GetAnnotation(AnnotID);
			//if Rectangle.width is already set do not run the code below
			if (Rectangle.Width > 0) return true;
			if ((newAnnot == null))
			{
				Globals.Break();
				return false;
			}
			RotationAngle = PDFLibWrapper.Rotation(newAnnot);
			Rectangle =
				(newAnnot.isGroup() ?
				new PDFAnnotationGroupNET(newAnnot).bBox() :
				newAnnot.bBox()).ToRectangle();
			if (Rectangle == System.Windows.Rect.Empty || Rectangle.Width == 0)
			{
				MainPage.Instance.ViewModel.IssueSummaryContext.SetStatusNote("Annotation is empty");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Rebuilds the column data: the default columns start with empty or field values, then the
		/// PDF's own attributes overwrite them. Every key is added to the document's column names.
		/// </summary>
		public void UpdateCustomColumns()
		{
			CustomColumnData.Clear();
			var displayOrder = "MelbeNix Insert";
			var assignee = "Assignee";
			var subject = "Subject";
			var comment = "Comment";
			var layer = "Layer";


			var assigneeKey = Settings.Instance.Assignee;
			var familyTypeKey = Settings.Instance.FamilyandType;
			List<string> values = new List<string>()
			{
				displayOrder,
				familyTypeKey,
				assignee,
				assigneeKey,
				subject,
				comment,
				layer
			};
			foreach (var key in values)
			{
				if (string.IsNullOrWhiteSpace(key)) continue; // do not add empty keys

				if (!CustomColumnData.ContainsKey(key) || !PageModel.DocumentModel.CustomColumnNames.Contains(key))
				{
					if (!PageModel.DocumentModel.CustomColumnNames.Contains(key))
					{
						PageModel.DocumentModel.CustomColumnNames.Add(key);
					}
					if (key == subject)
					{
						CustomColumnData.Add(key, Subject);
					}
					else if (key == layer)
					{
						CustomColumnData.Add(key, Layer);
					}
					else if (key == comment)
					{
						CustomColumnData.Add(key, Contents);
					}
					else if (key == assigneeKey)
					{
						CustomColumnData.Add(key, Assignee);
					}
					else
					{
						CustomColumnData.Add(key, "");
					}
				}
			}

			var dic = AnnotationNET;
			var ss = dic.attrBSICount();
			for (int i = 0; i < ss; i++)
			{
				var key = dic.attrBSIKey(i);
				// DisplayOrder is left out of the columns.
				if (key == "DisplayOrder")
				{
					continue;
				}
				var existing = "";
				if (!CustomColumnData.TryGetValue(key, out existing))
				{
					CustomColumnData.Add(key, "");
				}
				var val = "";
				dic.getBSIAttrStr(i, ref val);
				CustomColumnData[key] = val;

				if (!PageModel.DocumentModel.CustomColumnNames.Contains(key))
				{
					PageModel.DocumentModel.CustomColumnNames.Add(key);
				}
			}
			// When the configured keys are missing, the first and second columns are used instead.
			// Both built-in columns, "MelbeNix Insert" and "Assignee", are always added whenever
			// data exists, so there are at least two keys.
			if (CustomColumnData.Any())
			{
				if (!CustomColumnData.ContainsKey(Settings.Instance.FamilyandType))
				{
					Settings.Instance.FamilyandType = CustomColumnData.Keys.ElementAt(0);
				}
				if (!CustomColumnData.ContainsKey(Settings.Instance.Assignee))
				{
					Settings.Instance.Assignee = CustomColumnData.Keys.ElementAt(1);

				}
			}
		}

		/// <summary>
		/// "Family : Type" gives "Family". Text with no colon gives "Undefined".
		/// </summary>
		public string GetFamilyName()
		{
			if (!FamilyAndType.Contains(":")) return "Undefined";
			return FamilyAndType.Split(':')[0].Trim();
		}
		public string GetSymbolName()
		{
			if (!FamilyAndType.Contains(":"))
			{
				return "Undefined";
			}
			return FamilyAndType.Split(':')[1].Trim();
		}
	}
}
