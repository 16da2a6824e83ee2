/*
 * Represents one PDF markup as a database row linked to its PdfPage through FKey_PdfPage, together
 * with the live PDF annotation it came from. The status model and the custom column dictionary are
 * stored as JSON text: ConvertToDb writes them and ConvertFromDb reads them back. Rows that
 * predate the JSON status fall back to the obsolete Status enum. UpdateCustomColumns rebuilds the
 * columns from the issue's fields and the annotation attributes and registers the column names on
 * the document. ExtractCustomColumns then reads family/type and assignee from those columns, and
 * the issue type classification depends on that.
 */
using Autodesk.Revit.DB.Events;
using Daldevik.Core.Graphics;
using Daldevik.Core.Graphics.Models;
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Mvvm.Views;
using Daldevik.Database.Abstracts;
using Daldevik.Database.Attribs;
using Daldevik.Database.SQLite;
using SQLite;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm;
using Newtonsoft.Json;
using PDFLib;
using RvtApiEx;
using RvtApiEx.Extension;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using DateTime = System.DateTime;
using Log = Daldevik.Utility.Log;
using Point = System.Windows.Point;

namespace Daldevik.Core.Mvvm.Models
{
    public partial class Issue : AbsCore
    {
        /// <summary>
        /// Refreshes FamilyAndType from the custom columns before classifying. An empty value gives
        /// PdfAnnotation. A value starting with one of the listed names gives Draw, and the prefix
        /// test runs first, so "Floor: Generic" is Draw. Any other value containing ':', such as
        /// "Door: 900x2100", gives PdfFamilyPlacement.
        /// </summary>
        private IssueTypeEnum Plateform_GetIssueType_Revit()
        {
            ExtractCustomColumns();
            if (string.IsNullOrWhiteSpace(FamilyAndType))
                return IssueTypeEnum.PdfAnnotation;

            var annotFamilies = new List<string> { "Basic Wall", "Curtain Wall", "Detail Lines", "Floor", "Railing", "Stacked Wall", "Text" };
            if (annotFamilies.Any(o => FamilyAndType.StartsWith(o)))
                return IssueTypeEnum.Draw;

            if (FamilyAndType.Contains(":"))
                return IssueTypeEnum.PdfFamilyPlacement;

            return IssueTypeEnum.PdfAnnotation;
        }

        #region private

        public byte[] ImgBin { get; set; }

        [Ignore]
        [Obsolete("Don't use. this is only for upgrading version purposes only")]
        public Rect RevitRectangle { get; set; }

        [Obsolete("Don't use. this is only for upgrading version purposes only")]
        public string RevitRectangleJson { get; set; }

        public string RectangleJson { get; set; }

        public string CustomColumnDataJson { get; set; }


        /// <summary>
        /// PrepareForRender passes this key to PageModel.GetAnnotation to find the matching
        /// annotation on the page.
        /// </summary>
        public string AnnotID { get; set; }

        #endregion private

        #region DBCOLUMNS



        [Ignore] public PdfPage PageModel { get; set; }

        [Ignore] public PDFAnnotationNET AnnotationNET { get; set; }

        /// <summary>
        /// Points to the owning PdfPage row. PdfPage.Terminate deletes issues by this column.
        /// </summary>
        public long FKey_PdfPage { get; set; }
        public string Contents { get; set; }
        public string Subject { get; set; }
        public DateTime Date { get; set; }
        public string FamilyAndType { get; set; }

        public string Layer { get; set; }

        [System.Obsolete("this is kept for version upgrade compatibility")]
        public StatusEnum Status { get; set; }

        /// <summary>
        /// Written by ConvertToDb. When it is empty, ConvertFromDb rebuilds CustomStatus from the
        /// obsolete Status and StateDate.
        /// </summary>
        public string JsonStatusModel { get; set; }

        [Ignore] public StatusModel CustomStatus { get; set; }
        public int IssueNumber { get; set; }
        public string Assignee { get; set; }

        /// <summary>
        /// The constructor replaces Rect.Empty with a zero-size rectangle. PrepareForRender treats
        /// a positive width as already computed.
        /// </summary>
        [Ignore]
        public Rect Rectangle { get; set; } = Rect.Empty;

        [Ignore]
        public Dictionary<string, string> CustomColumnData { get; set; } = new Dictionary<string, string>();

        #endregion DBCOLUMNS

        public IssueTypeEnum IssueType { get; set; } = IssueTypeEnum.PdfAnnotation;

        /// <summary>
        /// Disposes the native annotation wrapper and clears the reference, so the next
        /// PrepareForRender fetches a new one.
        /// </summary>
        public override void Clean()
        {
            AnnotationNET?.Dispose();
            AnnotationNET = null;

            base.Clean();
        }

        #region public member

        public Issue()
        {
            Rectangle = new Rect(0, 0, 0, 0);
        }

        public bool IsUnknownIssue { get; set; }

        [Obsolete("Use StateModel.StateDate")]
        public DateTime StateDate { get; set; }

        #endregion public member

        #region Public functions
        public IssueTypeEnum GetIssueType()
        {
            return Plateform_GetIssueType();
        }

        /// <summary>
        /// A missing key resets the field to an empty string, so values from an earlier column
        /// setup do not linger. The column names are read from Settings on each call.
        /// </summary>
        public void ExtractCustomColumns()
        {
            if (CustomColumnData.ContainsKey(Settings.Instance.FamilyandType))
                FamilyAndType = CustomColumnData[Settings.Instance.FamilyandType];
            else
                FamilyAndType = "";
            if (CustomColumnData.ContainsKey(Settings.Instance.Assignee))
                Assignee = CustomColumnData[Settings.Instance.Assignee];
            else
                Assignee = "";
        }

        public override void Terminate()
        {
            base.Terminate();
        }

        public override void ConvertToDb()
        {
            JsonStatusModel = CustomStatus.JSerialize(null);
            CustomColumnDataJson = JsonConvert.SerializeObject(CustomColumnData);
        }

        /// <summary>
        /// A failure is logged and not rethrown, so CustomStatus or CustomColumnData can keep the
        /// values they had before the failing step.
        /// </summary>
        public override void ConvertFromDb()
        {
            try
            {
                if (!string.IsNullOrEmpty(JsonStatusModel))
                {
                    CustomStatus = JsonStatusModel.JDeserialize<StatusModel>(null);
                }
                else
                {
                    // Rows from before the JSON status column get a StatusModel built from the
                    // obsolete enum, with the old state date copied across.
                    CustomStatus = StatusModel.UpgradeFromEnum(Status);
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

        /// <summary>
        /// base.Save runs first and its result is not returned. If the parent page still has Id 0
        /// it is saved, then AddChild links this issue to it and Update supplies the returned
        /// result.
        /// </summary>
        public override Daldevik.Utility.ValidationResult Save()
        {
            base.Save();
            if (PageModel.Id == 0)
                PageModel.Save();

            PageModel.AddChild(this);
            return Update();
        }

        [Obsolete("Use SetStatus(StatusModel)")]
        internal void SetStatus(StatusEnum stat)
        {
            Status = stat;
            StateDate = DateTime.Now;
        }

        /// <summary>
        /// Stores a clone, so stamping StateDate with the current time leaves the caller's model
        /// unchanged.
        /// </summary>
        internal void SetStatus(StatusModel stat)
        {
            CustomStatus = stat.Clone();
            CustomStatus.StateDate = DateTime.Now;
        }

        #endregion Public functions

        #region PDFLib

        public bool IsParsed { get; set; }

        public double RotationAngle { get; set; }

        public PDFSubType SubType { get; set; }

        public PDFDictionaryNET AnnotDic { get; internal set; }

        public BlendingMode BlendingMode { get; set; }

        /// <summary>
        /// Parses only once. Without AnnotDic it calls Globals.Break and returns with IsParsed
        /// still false, so the next call tries again.
        /// </summary>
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

        /// <summary>
        /// AnnotationNET is refreshed from the page on every call, even when a known rectangle
        /// makes the method return true early. Otherwise it reads the rotation and the bounding
        /// box, using the whole group's box for grouped annotations. It fails with a status note
        /// when the box has no width.
        /// </summary>
        public bool  PrepareForRender()
        {
            var annotation = AnnotationNET = PageModel.GetAnnotation(AnnotID);

            if (Rectangle.Width > 0) return true;

            if (annotation == null)
            {
                Globals.Break();
                return false;
            }

            RotationAngle = annotation.Rotation();
            Rectangle = (annotation.isGroup() ? new PDFAnnotationGroupNET(annotation).bBox() : annotation.bBox()).ToRectangle();
            if (Rectangle.IsEmpty || Rectangle.Width == 0)
            {
                MainPage.Instance.ViewModel.IssueSummaryContext.SetStatusNote("Annotation is empty");
                return false;
            }
            return true;
        }

        #endregion PDFLib

        /// <summary>
        /// Rebuilds CustomColumnData from scratch in two passes. The first adds the fixed names
        /// plus the ones configured in Settings, filled from Subject, Layer, Contents and Assignee,
        /// with the rest left empty. The second adds every attribute of AnnotationNET except
        /// DisplayOrder, overwriting entries with the same name. Each name is also added to the
        /// document's CustomColumnNames. PageModel and AnnotationNET must be set first, for example
        /// by PrepareForRender.
        /// </summary>
        public void UpdateCustomColumns()
        {
            CustomColumnData.Clear();
            string mx = "MelbeNix Insert";
            string ass = Settings.Instance.Assignee;
            string fa = Settings.Instance.FamilyandType;
            string assignee = "Assignee";
            string subject = "Subject";
            string comment = "Comment";
            string layer = "Layer";
            var colNames = new List<string> { mx, fa, assignee, ass, subject, comment, layer };
            foreach (var n in colNames)
            {
                if (!string.IsNullOrWhiteSpace(n))
                {
                    // The dictionary was just cleared, so this only skips a name added earlier in
                    // this loop, such as a configured column that equals a fixed one. Skipping it
                    // keeps Add from throwing on a duplicate key.
                    if (!CustomColumnData.ContainsKey(n) || !PageModel.DocumentModel.CustomColumnNames.Contains(n))
                    {
                        if (!PageModel.DocumentModel.CustomColumnNames.Contains(n))
                            PageModel.DocumentModel.CustomColumnNames.Add(n);

                        if (n == subject)
                            CustomColumnData.Add(n, Subject);
                        else if (n == layer)
                            CustomColumnData.Add(n, Layer);
                        else if (n == comment)
                            CustomColumnData.Add(n, Contents);
                        else if (n == ass)
                            CustomColumnData.Add(n, Assignee);
                        else
                            CustomColumnData.Add(n, "");
                    }
                }
            }

            PDFAnnotationNET annotation = AnnotationNET;
            int cn = annotation.attrBSICount();
            for (int i = 0; i < cn; i++)
            {
                var k = annotation.attrBSIKey(i);
                if (k == "DisplayOrder")
                {
                    continue;
                }

                if (!CustomColumnData.TryGetValue(k, out _))
                {
                    CustomColumnData.Add(k, "");
                }
                var s = "";
                annotation.getBSIAttrStr(i, ref s);
                CustomColumnData[k] = s;
                if (!PageModel.DocumentModel.CustomColumnNames.Contains(k))
                {
                    PageModel.DocumentModel.CustomColumnNames.Add(k);
                }
            }

            // If the configured family/type or assignee column is not among the keys, Settings is
            // switched to the key at position 0 or 1 of the key enumeration. This changes what
            // ExtractCustomColumns reads for every issue.
            if (CustomColumnData.Any())
            {
                if (!CustomColumnData.ContainsKey(fa))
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
        /// Uses the text before the first colon, trimmed, so "Door : Single" gives "Door". Without
        /// a colon it returns "Undefined".
        /// </summary>
        public string GetFamilyName()
        {
            if (FamilyAndType.Contains(":") == false)
            {
                return "Undefined";
            }

            return FamilyAndType.Split(':')[0].Trim();
        }

        /// <summary>
        /// Uses the second colon-separated piece, trimmed, so "A:B:C" gives "B".
        /// </summary>
        public string GetSymbolName()
        {
            if (FamilyAndType.Contains(":") == false)
            {
                return "Undefined";
            }

            return FamilyAndType.Split(':')[1].Trim();
        }
    }
}
