/*
 * Links a PDF page record to an AutoCAD layout by searching every open drawing for a layout whose
 * name matches the page, optionally guided by the first sheet set the sheet set manager reports.
 * It caches the outcome in LayoutId, Title and FilePath; GetRelatedSheet is the entry point and
 * reuses a valid cached id before searching again. Platform_GetSheetBlock_Acad measures the title
 * block in the current drawing and, when its aspect ratio disagrees with the PDF bounding box,
 * asks the user to pick corners; GetScale then relates those bounds to the PDF box. The Platform_
 * methods dispatch on Globals.PlatformType to the AutoCAD or Revit variants.
 */
#region Using

using Daldevik.Acad.Core.API;
using Daldevik.Database;
using Daldevik.Database.Abstracts;
using Daldevik.Utility;
using Daldevik.Database.Attribs;
using Autodesk.AutoCAD.BoundaryRepresentation;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Daldevik.Core.Graphics.Models;
using Daldevik.Acad.Core;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Daldevik.Database.SQLite;
using Daldevik.Acad.Core.ACAD;
using System.Linq;
using System.Collections.Generic;
using Daldevik.Utility.Mvvm.Abstracts;
using Daldevik.Core.Mvvm.Attribes;
using System.IO;
using Daldevik.Core.Mvvm.ViewModels;
using PDFLib;
using System;
using Daldevik.Utility.Extensions;
using Daldevik.Core.Graphics;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using System.Windows;
using ACSMCOMPONENTS24Lib;
using System.ComponentModel;
using Daldevik.Mvvm.Views;
using System.Windows.Forms;
using System.Drawing;
using Daldevik.Utility;
using Autodesk.AutoCAD.Runtime;
using Daldevik.Core.Mvvm.ModelViews;
#endregion


namespace Daldevik.Core.Mvvm.Models
{
    [SQLTable]
    public partial class PdfPage : AbsCore
    {
        /// <summary>
        /// Cached result of the layout search; ObjectId.Null means unresolved, which makes
        /// Platform_IsCurrentView_Acad run GetRelatedSheet.
        /// </summary>
        public ObjectId LayoutId = ObjectId.Null;
        public string FilePath = string.Empty;

        /// <summary>
        /// int.MinValue means no listener is recorded; GetSSModel stores the cookie returned by
        /// Register here so the next call can unregister it first.
        /// </summary>
        static int sheetSetEventsCookie = int.MinValue;

        /// <summary>
        /// Sheet set event sink that, for any event other than database creation on a component
        /// that still has a database, asks the issue control view currently shown to recheck its
        /// pages.
        /// </summary>
        public class SheetSetChanged : IAcSmEvents
        {
            public void OnChanged(AcSmEvent eventcode,
                                 IAcSmPersist comp)
            {
                if (eventcode == AcSmEvent.ACSM_DATABASE_CREATED) return;

                // If its getting destroyed, we don't have a valid database, 
                // no need to go any further
                if (comp.GetDatabase() == null)
                    return;

                // The view is reached through dynamic, and the as-cast plus null-conditional call
                // skip any current view whose ViewModel is not an IssueControlViewModel.
                var ssView = MainPage.Instance.ViewModel.IssueSummaryInstance;
                if (ssView?.ViewModel.CurrentView != null)
                    (((dynamic)ssView.ViewModel.CurrentView).ViewModel as IssueControlViewModel)?.CheckViewPages();
            }
        }

        /// <summary>
        /// Filled by GetSSModel with the matched sheet's layout name, or empty when no sheet
        /// matched; GetLayoutId tries it when the page Name finds nothing.
        /// </summary>
        public string SheetSetLayoutName { get; set; }
        /// <summary>
        /// Clears the cached link so the next GetRelatedSheet searches again.
        /// </summary>
        public void Platform_Reset()
        {
            LayoutId = ObjectId.Null;
            FilePath = string.Empty;
        }
        public ObjectId GetRelatedSheet()
        {
            // A valid cached id is returned at once; only an invalid one is reset and falls
            // through to the search.
            if (!LayoutId.IsValid)
                Platform_Reset();
            else return LayoutId;

            // With no layout manager there is nothing to search, so the reset Null id is returned.
            if (LayoutManager.Current == null)
            {
                Platform_Reset();
                return LayoutId;
            }

            var dictionary = GetMatchingLayoutsFromOpenedDocuments();

            // override for when current one is switch
            var sheetSetPath = "";
            string layoutName = string.Empty;

            // Send on a synchronization context runs synchronously, so sheetSetPath and layoutName
            // are filled before the code below reads them.
            ACADManager.Context.Send(x =>
            {
                sheetSetPath = GetSSModel(ref layoutName);
            }, null);

            // The first dictionary entry, matched on the page Name, wins; FilePath takes the sheet
            // set path here even when that path is empty.
            if (dictionary.Keys.Any())
            {
                LayoutId = dictionary.First().Value.Item2;
                Title = dictionary.First().Value.Item1;
                FilePath = sheetSetPath;
            }

            // A second pass uses the sheet set's layout name when the first pass found nothing or
            // LookInSheetSets is on; an empty layoutName makes it match on Name again.
            if (LayoutId == ObjectId.Null || Settings.Instance.LookInSheetSets)
            {
                dictionary = GetMatchingLayoutsFromOpenedDocuments(layoutName);

                // The sheet set result overrides the first pass: if the sheet's drawing is not an
                // open document with a matching layout, LayoutId becomes Null while FilePath keeps
                // the sheet's path, which Platform_CheckSheetAvailability_Acad then checks on
                // disk.
                if (!string.IsNullOrEmpty(sheetSetPath))
                {

                    FilePath = sheetSetPath;
                    if (dictionary.ContainsKey(FilePath))
                    {
                        LayoutId = dictionary[FilePath].Item2;
                        Title = dictionary[FilePath].Item1;
                    }
                    else
                    {
                        LayoutId = ObjectId.Null;
                    }
                }
            }

            return LayoutId;
        }

        /// <summary>
        /// Maps each open document's name to the title and id of a partially matched layout in its
        /// database, matching against layoutName when given and otherwise against the page Name;
        /// documents without a database or a match are left out.
        /// </summary>
        private Dictionary<string,Tuple<string,ObjectId>> GetMatchingLayoutsFromOpenedDocuments(string layoutName = null)
        {
            var docs = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.Cast<Document>();
            // manually do it everytime
            var dictionary = new Dictionary<string, Tuple<string, ObjectId>>();
            foreach (var doc in docs)
            {
                var db = doc.Database;
                if (db == null) continue;

                var matchName = string.IsNullOrEmpty(layoutName) ? Name : layoutName;

                var title = "";
                var id = PartialMatchedLayoutId(db, matchName, out title);
                if (id.IsValid)
                {
                    dictionary.Add(doc.Name, new Tuple<string, ObjectId>(title, id));
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Tries, in order, an exact lookup by Name, then by SheetSetLayoutName, then a partial
        /// match when PDFMatcher is on; with no layouts at all it looks up Title instead.
        /// </summary>
        public ObjectId GetLayoutId()
        {
            var isp = LayoutManager.Current;
            var layoutId = ObjectId.Null;

            if (isp.LayoutCount != 0)
            {
                layoutId = isp.GetLayoutId(Name);

                if (!layoutId.IsValid)
                    layoutId = isp.GetLayoutId(SheetSetLayoutName);

                // Title becomes Name even when the hit came from SheetSetLayoutName.
                if (layoutId.IsValid)
                    Title = Name;
                else if (Settings.Instance.PDFMatcher)
                {
                    var title = "";
                    layoutId = PartialMatchedLayoutId(Name, out title);
                    if (layoutId.IsValid)
                        Title = title;
                }
            }
            else
            {
                layoutId = isp.GetLayoutId(Title);

                if (!layoutId.IsValid)
                    layoutId = ObjectId.Null;
            }

            return layoutId;
        }

        /// <summary>
        /// Re-registers the change listener, reads only the first sheet set database, and returns
        /// the file path of the first matching sheet; any exception is caught and yields an empty
        /// path.
        /// </summary>
        public string GetSSModel(ref string layoutName)
        {
            var fileName = string.Empty;
            try
            {
                var sheetSetManager = new AcSmSheetSetMgr();

                // Remove the previous listener
                if (sheetSetEventsCookie != int.MinValue)
                {
                    sheetSetManager.Unregister(sheetSetEventsCookie);
                    sheetSetEventsCookie = int.MinValue;
                }

                // Add the Listener
                sheetSetEventsCookie = sheetSetManager.Register(new SheetSetChanged());
                var dbEnum = sheetSetManager.GetDatabaseEnumerator();
                var sDb = dbEnum.Next();
                // Returning here leaves SheetSetLayoutName untouched, unlike the normal path
                // below.
                if (sDb == null) return string.Empty;
                var sContatiner = sDb.GetSheetSet();
                fileName = GetSheets(sContatiner.GetSheetEnumerator(), string.Empty, ref layoutName);
            }
            catch (System.Exception)
            {
            }

            // Runs after the catch too, so a failure stores whatever layoutName held at that
            // point.
            SheetSetLayoutName = layoutName;

            return fileName;
        }

        /// <summary>
        /// Depth-first walk of sheets and subsets. A sheet matches when its name ends with the page
        /// Name (page "A-101" matches sheet "Plan A-101"), or, with PDFMatcher on, when Name ends
        /// with the sheet name. Only drawings that exist on disk count, and the walk stops at the
        /// first non-empty path.
        /// </summary>
        private string GetSheets(IAcSmEnumComponent compEnum, string ssName, ref string layoutName)
        {
            // Each call, including each recursive one, clears layoutName, so a subset without a
            // match leaves it empty.
            layoutName = string.Empty;
            var dm = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
            // Loop through all the enumerated components
            // Sheets are matched by name, the first existing drawing wins
            // For Subsets, we call this same function (recursion)
            var sheetPath = string.Empty;
            if (compEnum == null) return string.Empty;

            for (IAcSmComponent comp = compEnum.Next();
                            comp != null; comp = compEnum.Next())
            {
                var typeOfSS = comp.GetTypeName();
                if (typeOfSS == "AcSmSheet")
                {
                    var sheet = comp as AcSmSheet;

                    var name = sheet.GetName();
                    if (name.EndsWith(Name) || (Settings.Instance.PDFMatcher && Name.EndsWith(name)))
                    {
                        var lyt = sheet.GetLayout();

                        var filename = lyt.GetFileName();

                        if (File.Exists(filename))
                        {
                            sheetPath = filename;
                            layoutName = lyt.GetName();
                        }
                    }
                }

                if (typeOfSS == "AcSmSubset")
                {
                    var subSet = comp as AcSmSubset;
                    // The subset's result replaces sheetPath, so an empty result lets the outer
                    // loop keep looking.
                    sheetPath = GetSheets(subSet.GetSheetEnumerator(),
                                       subSet.GetName(), ref layoutName);
                }

                if (!string.IsNullOrEmpty(sheetPath))
                    break;
            }

            return sheetPath;
        }
        /// <summary>
        /// Returns null until a layout is linked; otherwise reuses the cached TitleBlockModel when
        /// its name equals the detected block name, ignoring case.
        /// </summary>
        public SheetBlock Platform_GetSheetBlock_Acad()
        {
            if (LayoutId == ObjectId.Null) return null;
            var name = string.Empty;
            Extents3d ext;

            using (var tr = AcadInternals.CurrentDb.TransactionManager.StartTransaction())
            {
                ext = AcadInternals.CalcExtentsFromEntities(tr, true, true, out name);
                tr.Commit();
            }

            if (TitleBlockModel != null && TitleBlockModel.Name.ToLower() == name.ToLower())
                return TitleBlockModel;

            var bounds = new Rect(new System.Windows.Point(ext.MinPoint.X, ext.MinPoint.Y),
                                new System.Windows.Point(ext.MaxPoint.X, ext.MaxPoint.Y));
            EvaluateTitleBlockOffset();
            // Both ratios are height over width. PDF 842x595 gives 0.7067 and DWG 420x297 gives
            // 0.7071, so 1 − 0.7067/0.7071 rounds to 0.00 and is accepted; a 400x300 DWG (0.75)
            // gives 0.06, which is over 0.01 and triggers the prompt.
            var pdfRatio = Math.Abs(Bbx.top - Bbx.bottom) / Math.Abs(Bbx.right - Bbx.left); var dwgRatio = Math.Abs(bounds.Bottom - bounds.Top) / Math.Abs(bounds.Right - bounds.Left);

            if (Math.Abs(1 - (Math.Abs(pdfRatio) / Math.Abs(dwgRatio))).Round(2) > 0.01)
            {
                System.Windows.Forms.MessageBox.Show(new WindowHandler(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle),
                                                     "Titleblock size could not be determined, please select 2 points to align PDF page with the layout.");

                // The issue summary panel is disabled during the point prompts and re-enabled
                // afterwards whether or not picking succeeded.
                if (MainPage.Instance.ViewModel?.IssueSummaryInstance != null)
                    MainPage.Instance.ViewModel.IssueSummaryInstance.IsEnabled = false;

                var doc = AcadInternals.CurrentDoc;
                var success = false;

                if (AcadInternals.GetFirstPoint(doc, "\nPick bottom left corner of the titleblock: ", out Point3d first) &&
                    AcadInternals.GetSecondPoint(doc, "\nPick top right corner of the titleblock: ", first, out Point3d second))
                {
                    doc.Editor.WriteMessage("\n");
                    success = true;
                    // Min and max let the two corners be picked in either order.
                    bounds = new Rect(new System.Windows.Point(Math.Min(first.X, second.X), Math.Min(first.Y, second.Y)),
                                      new System.Windows.Point(Math.Max(first.X, second.X), Math.Max(first.Y, second.Y)));
                }

                // If picking is cancelled, the mismatched entity extents are kept and only a
                // warning is shown.
                if (!success)
                {
                    System.Windows.Forms.MessageBox.Show(new WindowHandler(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle),
                                                         "The results may be incorrect, the ration of the PDF and DWG Titleblock don’t match.");
                }

                if (MainPage.Instance.ViewModel?.IssueSummaryInstance != null)
                    MainPage.Instance.ViewModel.IssueSummaryInstance.IsEnabled = true;
            }

            // A new model is cached even after a failed pick, so later calls with the same block
            // name return it unchanged.
            TitleBlockModel = new SheetBlock();
            TitleBlockModel.Name = name;
            TitleBlockModel.Bounds = bounds;
            return TitleBlockModel;
        }

        /// <summary>
        /// Drawing units per PDF unit on each axis; (1, 1) when no title block is known. For
        /// example, a 420-wide title block over an 842-wide PDF box gives an xScale of about 0.499.
        /// </summary>
        public System.Windows.Point GetScale()
        {
            if (TitleBlockModel == null) return new System.Windows.Point(1, 1);
            var titleBlockBounds = TitleBlockModel.Bounds;
            var xScale = (titleBlockBounds.Right - titleBlockBounds.Left) / (Bbx.right - Bbx.left);
            var yScale = (titleBlockBounds.Bottom - titleBlockBounds.Top) / (Bbx.top - Bbx.bottom);
            return new System.Windows.Point(xScale, yScale);
        }

        /// <summary>
        /// A sheet counts as available when a layout resolves or, failing that, when the sheet set
        /// FilePath exists on disk; the result is stored inverted in IsMissingSheet.
        /// </summary>
        public bool Platform_CheckSheetAvailability_Acad()
        {

            var res = GetRelatedSheet() != ObjectId.Null;
            if (!res && !string.IsNullOrEmpty(FilePath))
                res = File.Exists(FilePath);

            IsMissingSheet = !res;
            return res;
        }

        internal bool Platform_IsCurrentView_Acad()
        {
            if (LayoutId == ObjectId.Null)
                GetRelatedSheet();

            // IsMissingSheet comes from the last availability check and is not recomputed here.
            if (IsMissingSheet)
                return false;

            return LayoutManager.Current.GetLayoutId(LayoutManager.Current.CurrentLayout) == LayoutId;
        }

        #region Platform
        public SheetBlock Platform_GetSheetBlock()
        {
            switch (Globals.PlatformType)
            {
                case Platform.ACAD: return Platform_GetSheetBlock_Acad();
                case Platform.REVIT: return Platform_GetSheetBlock_Revit();
                default: return null;
            }
        }

        /// <summary>
        /// The standalone app shows every page in its own viewer, so no page misses its sheet.
        /// </summary>
        public bool Platform_CheckSheetAvailability()
        {
            switch (Globals.PlatformType)
            {
                case Platform.ACAD: return Platform_CheckSheetAvailability_Acad();
                case Platform.REVIT: return Platform_CheckSheetAvailability_Revit();
                default: IsMissingSheet = false; return true;
            }
        }

        internal bool Platform_IsCurrentView()
        {
            switch (Globals.PlatformType)
            {
                case Platform.ACAD: return Platform_IsCurrentView_Acad();
                case Platform.REVIT: return Platform_IsCurrentView_Revit();
                default: return true;
            }
        }
        #endregion

    }
}
