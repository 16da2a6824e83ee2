/*
 * Reads a PDF through the PDFLib wrapper types. Extension methods give annotation attributes, page
 * and box sizes, and bitmaps of pages or annotations. Load does not use annotation objects; it
 * walks the raw dictionaries instead. It builds page models from the PageLabels number tree,
 * visits the page tree leaf by leaf, and turns each qualifying annotation dictionary into an Issue
 * that ParseAnnotationDic fills. SetCustomColumns then adds column names to the document's
 * CustomColumnNames and may rewrite two shared settings. Reply annotations with a state model set,
 * through ParseStatus, the CustomStatus of an issue already found on the same page.
 */
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm.ModelViews;
using PDFLib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Daldevik.Core.Graphics
{
    /// <summary>
    /// A static extension class with no state of its own; Load and SetCustomColumns write into the
    /// models passed in and into the shared Settings, and ParseStatus reads
    /// StatusesViewModel.Instance.
    /// </summary>
    public static class PDFLibWrapper
    {
        /// <summary>
        /// IsValid and Load use this as a substring test on the author, and reject any annotation
        /// whose author contains it.
        /// </summary>
        private const string AutoCADShx = "AutoCAD SHX";
        /// <summary>
        /// IsValid drops an ungrouped annotation with this subject when its contents are empty;
        /// Load keeps one only when its contents are non-empty.
        /// </summary>
        private const string TxtBox = "Text Box";

        public static double Width(this tpdfrectnet bbx)
        {
            return bbx.right - bbx.left;
        }

        /// <summary>
        /// PDF rectangles have bottom below top, so the height is top minus bottom; for example
        /// bottom 20 and top 120 give 100.
        /// </summary>
        public static double Height(this tpdfrectnet bbx)
        {
            return bbx.top - bbx.bottom;
        }

        /// <summary>
        /// Rect builds the smallest rectangle holding both points, so the result spans left to
        /// right and bottom to top in PDF units, with no flip of the y axis.
        /// </summary>
        public static System.Windows.Rect ToRectangle(this tpdfrectnet bbx)
        {
            return new System.Windows.Rect(new System.Windows.Point(bbx.left, bbx.bottom), new System.Windows.Point(bbx.right, bbx.top));
        }

        /// <summary>
        /// At scale 1 the bitmap has one pixel per PDF unit of the rendered area.
        /// </summary>
        public static System.Drawing.Bitmap Render(this PDFPageNET page, bool withAnnotations)
        {
            return page.Render(1d, withAnnotations);
        }

        /// <summary>
        /// Linear scan in annotation order; both ids are lowercased, so case is ignored, and the
        /// first match wins, with null when none matches; id must not be null.
        /// </summary>
        public static PDFAnnotationNET GetAnnotation(this PDFPageNET page, string id)
        {
            var count = page.annotationCount();

            for (var i = 0; i < count; i++)
            {
                var a = page.getAnnotation(i);

                if (a.id().ToLower().Equals(id.ToLower()))
                {
                    return a;
                }
            }

            return null;
        }

        /// <summary>
        /// Rounded to one decimal, so a page width of 595.276 reports 595.3; the page Render below
        /// sizes its area from these rounded values.
        /// </summary>
        public static double Width(this PDFPageNET pg)
        {
            return Math.Round(pg.width(), 1);
        }

        public static double Height(this PDFPageNET pg)
        {
            return Math.Round(pg.height(), 1);
        }

        public static System.Drawing.Bitmap Render(this PDFPageNET page, double scale, bool withAnnotations)
        {
            if (page == null)
            {
                return null;
            }

            // The rendered area is the page rectangle from (0,0) to (width,height), grown to also
            // cover the content box, so content outside the page is kept; a 600 by 800 page whose
            // box runs from left -20 to right 610 gives l -20 and r 610, a width of 630.
            var bbx = page.bBox(withAnnotations);
            var w = page.Width();
            var h = page.Height();

            var l = Math.Min(bbx.left, 0);
            var b = Math.Min(bbx.bottom, 0);
            var t = Math.Max(bbx.top, h);
            var r = Math.Max(bbx.right, w);

            var pdfBbx = new tpdfrectnet(l, b, r, t);

            // Pixel sizes truncate toward zero, so width 630 at scale 1.5 gives 945 pixels.
            return page.render((int)(pdfBbx.Width() * scale), (int)(pdfBbx.Height() * scale), pdfBbx, withAnnotations);
        }

        public static System.Drawing.Bitmap Render(this PDFAnnotationNET annot, double scaleX = 1, double scaleY = 1)
        {
            if (annot == null)
            {
                return null;
            }
            System.Drawing.Bitmap ans = null;

            // If bBox or render throws, ans keeps its null value and the method returns null.
            try
            {
                // A group is wrapped in PDFAnnotationGroupNET so its members are drawn together;
                // dynamic dispatch calls bBox and render on whichever type item holds.
                dynamic item = annot.isGroup() ? new PDFAnnotationGroupNET(annot) : annot;

                tpdfrectnet bbx = item.bBox() as tpdfrectnet;

                // Each side is at least one pixel, so a thin box still renders; width 0.4 at scale
                // 2 gives 0.8, which is lifted to 1.
                var w = (int)Math.Max(1, bbx.Width() * scaleX);
                var h = (int)Math.Max(1, bbx.Height() * scaleY);

                ans = item.render(w, h, true);

                if (ans == null)
                {
                    return ans;
                }
            }
            catch (Exception e)
            {
            }

            return ans;
        }

        public static System.Drawing.Bitmap Render(this PDFPageNET page, IEnumerable<PDFAnnotationNET> annots, double scaleX = 1, double scaleY = 1)
        {
            // An empty sequence gives null; annots is enumerated several times below, so a lazy
            // sequence is evaluated again each time.
            if (!annots.Any())
            {
                return null;
            }

            PDFAnnotationGroupNET agrp = new PDFAnnotationGroupNET(annots.ElementAt(0));
            // Each annotation is wrapped as a group so a group's box covers its members; the union
            // of these boxes only sets the bitmap size, while renderAnnotations picks the
            // annotations by id.
            var bbxs = annots.Select(o => new PDFAnnotationGroupNET(o).bBox());

            var l = bbxs.Min(o => o.left);
            var b = bbxs.Min(o => o.bottom);
            var r = bbxs.Max(o => o.right);
            var t = bbxs.Max(o => o.top);

            var w = r - l;
            var h = t - b;

            // w and h stay doubles here, truncated now and cast again below; a union 100.7 wide at
            // scale 2 gives 201.
            w = (int)Math.Max(1, w * scaleX);
            h = (int)Math.Max(1, h * scaleY);

            var ids = annots.Select(o => o.id()).ToArray();
            return page.renderAnnotations((int)w, (int)h, ids);
        }

        /// <summary>
        /// Decides whether an annotation counts as an issue; the checks run in order and the first
        /// one that rejects returns false, so a null annotation never reaches the attribute reads.
        /// </summary>
        public static bool IsValid(this PDFAnnotationNET annot)
        {
            if (annot == null)
            {
                return false;
            }

            var subtype = annot.GetSubtype();
            // HasFlag is called on the combined mask, so this is true when every flag set in
            // subtype is also set in Widget or Link.
            if ((PDFSubType.Widget | PDFSubType.Link).HasFlag(subtype))
            {
                return false;
            }

            // Annotations that carry a State attribute are rejected here; GetStatus and
            // GetCustomStatus read such annotations as children of a group.
            if (!string.IsNullOrEmpty(annot.GetAttributeString(AnnotationKeys.State)))
            {

                return false;
            }

            if (annot.Author().Contains(AutoCADShx))
            {
                return false;
            }

            // Groups pass even with the text-box subject; only an ungrouped text box with no
            // contents is dropped.
            if (!annot.isGroup() && annot.Subject().IsEqual(TxtBox) && string.IsNullOrEmpty(annot.Contents()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts fully opaque at 1; if getAttrNum reports failure, ca is set back to 1, so a
        /// missing key reads as opaque.
        /// </summary>
        public static double Transperancy(this PDFAnnotationNET annot)
        {
            double ca = 1;
            if (!annot.getAttrNum(AnnotationKeys.Transparency.GetDescription(), ref ca))
            {
                ca = 1;
            }

            return ca;
        }

        public static double Rotation(this PDFAnnotationNET annot)
        {
            var matrix = annot.matrix();
            // The six affine entries a to f go into the WPF Matrix in the same order, as M11, M12,
            // M21, M22 and the two offsets, before the GetRotation extension reads the angle.
            return new System.Windows.Media.Matrix(matrix.a, matrix.b, matrix.c, matrix.d, matrix.e, matrix.f).GetRotation(false);
        }

        public static PDFSubType GetSubtype(this PDFAnnotationNET annot)
        {
            // An empty or unknown subtype name goes to ToEnum with Normal as the default passed.
            return annot.GetAttributeString(AnnotationKeys.Subtype).ToEnum(PDFSubType.Normal);
        }

        public static BlendingMode BlendingModel(this PDFAnnotationNET annot)
        {
            return annot.GetAttributeString(AnnotationKeys.BlendingMode).ToEnum(BlendingMode.Normal);
        }

        public static string Author(this PDFAnnotationNET annot)
        {
            return annot.GetAttributeString(AnnotationKeys.Author);
        }

        public static string Contents(this PDFAnnotationNET annot)
        {
            return annot.GetAttributeString(AnnotationKeys.Contents);
        }

        public static DateTime CreationDate(this PDFAnnotationNET annot)
        {
            return annot.GetDate(AnnotationKeys.CreationDate);
        }

        public static DateTime ModifiedDate(this PDFAnnotationNET annot)
        {
            return annot.GetDate(AnnotationKeys.ModifiedDate);
        }

        public static string Subject(this PDFAnnotationNET annot)
        {
            return annot.GetAttributeString(AnnotationKeys.Subject);
        }

        public static IT GetIT(this PDFAnnotationNET annot)
        {
            return annot.GetAttributeString(AnnotationKeys.IT).ToEnum(IT.None);
        }

        private static DateTime GetDate(this PDFAnnotationNET annot, AnnotationKeys key)
        {
            try
            {
                // Any read or parse failure is logged as critical and returned as the default
                // DateTime, equal to DateTime.MinValue, so callers never see the exception.
                return annot.GetAttributeString(key).ToDate();
            }
            catch (Exception e)
            {
                Log.LogException(e, Severity.Critical, "Undefined Exception", DebugLog.Release);
                return new DateTime();
            }
        }

        private static string GetAttributeString(this PDFAnnotationNET annot, AnnotationKeys key)
        {
            // getAttrStr fills str by reference; when it leaves str untouched, the result is the
            // empty string it started as.
            var str = "";
            annot.getAttrStr(key.GetDescription(), ref str);
            return str;
        }

        #region CompleteSpread

        /// <summary>
        /// Reads the Layer attribute as an object reference and takes Name from the dictionary it
        /// points to; it returns the empty string when the attribute, the dictionary or Name is
        /// missing.
        /// </summary>
        public static string GetLayer(this PDFAnnotationNET annot)
        {
            var value = annot.getAttribute(AnnotationKeys.Layer.GetDescription());

            if (value != null)
            {
                var children = value.valObject().valDict();

                if (children != null)
                {
                    var name = children.getAttribute("Name");
                    if (name != null)
                    {

                        var layerName = "";
                        name.valStr(ref layerName);

                        return layerName;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// A status paired with the modification date of the reply that set it; Date keeps its
        /// default when no reply is found.
        /// </summary>
        public struct IssueState
        {
            public StatusEnum State { get; set; }
            public DateTime Date { get; set; }
        }

        /// <summary>
        /// Scans direct children in order and stops at the first one with a State. It unwraps that
        /// child through the first child of each nested group and reads State again from the
        /// innermost annotation. With no such child the result is Open.
        /// </summary>
        public static IssueState GetStatus(this PDFAnnotationNET annot)
        {
            IssueState ans = new IssueState();
            ans.State = StatusEnum.Open;
            PDFAnnotationGroupNET grp = new PDFAnnotationGroupNET(annot);

            var count = grp.childrenCount();

            for (var i = 0; i < count; i++)
            {
                var child = grp.getChild(i);

                var value = child.GetAttributeString(AnnotationKeys.State);

                if (!string.IsNullOrEmpty(value))
                {
                    // Nested groups are followed only through their first child, down to an
                    // annotation that is not a group.
                    while (child.isGroup())
                    {
                        child = new PDFAnnotationGroupNET(child).getChild(0);
                    }
                    value = child.GetAttributeString(AnnotationKeys.State);
                    // An unknown state name goes to ToEnum with Other as the default passed.
                    ans.State = value.ToEnum(StatusEnum.Other);
                    ans.Date = child.ModifiedDate();
                    break;
                }
            }

            return ans;
        }


        /// <summary>
        /// Same search as GetStatus, but it returns ParseStatus of the innermost annotation's
        /// dictionary; without a child that has a State it returns the standard Open status.
        /// </summary>
        public static StatusModel GetCustomStatus(this PDFAnnotationNET annot)
        {
            var state = StatusModel.UpgradeFromEnum(StatusEnum.Open);
            PDFAnnotationGroupNET grp = new PDFAnnotationGroupNET(annot);

            var count = grp.childrenCount();

            for (var i = 0; i < count; i++)
            {
                var child = grp.getChild(i);

                var value = child.GetAttributeString(AnnotationKeys.State);

                if (!string.IsNullOrEmpty(value))
                {
                    while (child.isGroup())
                    {
                        child = new PDFAnnotationGroupNET(child).getChild(0);

                    }

                    return ParseStatus(child.getAnnotDictionary());
                }
            }

            return state;
        }

        /// <summary>
        /// Collects the Nums arrays of a page-label number tree. A node with Nums is a leaf and its
        /// array is taken; otherwise each Kids entry is searched recursively from left to right, so
        /// arrays come out in tree order. A node with neither key gives an empty list.
        /// </summary>
        private static List<PDFDictArrayNET> GetNum(PDFDictionaryNET pageLabels)
        {
            List<PDFDictArrayNET> ans = new List<PDFDictArrayNET>();

            var nums = pageLabels.GetArray(PdfNames.Nums);

            if (nums == null)
            {
                if (pageLabels.attrExists(PdfNames.Kids.ToString()))
                {
                    var kids = pageLabels.GetArray(PdfNames.Kids);

                    for (var i = 0; i < kids.count(); i++)
                    {
                        var item = kids.GetDictionary(i);
                        if (item != null)
                        {
                            ans.AddRange(GetNum(item));
                        }
                    }
                }
            }
            else
            {
                ans.Add(nums);
            }

            return ans;
        }

        /// <summary>
        /// Flattens the page tree under kid2Dic into one entry per node of Type Page, in document
        /// order: that page's Annots array, or null when it has none. The null keeps each list
        /// index equal to the page position, which Load uses to pair entries with page models.
        /// Intermediate nodes add no entry of their own.
        /// </summary>
        private static List<PDFDictArrayNET> GetKids(PDFDictionaryNET kid2Dic)
        {
            List<PDFDictArrayNET> ans = new List<PDFDictArrayNET>();

            if (kid2Dic == null)
            {
                return ans;
            }

            if (kid2Dic.attrExists(PdfNames.Kids.ToString()))
            {
                var kids = kid2Dic.GetArray(PdfNames.Kids);
                var kidsCount = kids.count();

                for (var i = 0; i < kidsCount; i++)
                {
                    var val = GetKids(kids.GetDictionary(i));

                    if (val != null)
                    {
                        ans.AddRange(val);
                    }
                }
            }

            // The Type value must equal the enum name of PdfItemType.Page for the node to count as
            // a page.
            if (kid2Dic.GetString(PdfNames.Type) == PdfItemType.Page.ToString())
            {
                if (kid2Dic.attrExists(PdfNames.Annots.ToString()))
                {
                    var x = kid2Dic.GetArray(PdfNames.Annots);
                    ans.Add(x);
                }
                else
                {
                    ans.Add(null);
                }
            }

            return ans;
        }

        #endregion //CompleteSpread

        /// <summary>
        /// Builds the issue map for one document. Page models come from PageLabels, and pages with
        /// their Annots arrays come from the page tree. Issue numbers run across the whole document
        /// from 1. Progress is reported once per page. Pages without issues get no key in the
        /// result.
        /// </summary>
        public static Dictionary<PdfPage, List<Issue>> Load(PdfDocument docModel, ProgressBarModelView pageProgressModel)
        {
            PDFDocumentNET document = docModel.Document;

            Dictionary<PdfPage, List<Issue>> ans = new Dictionary<PdfPage, List<Issue>>();
            List<PDFDictArrayNET> annots = new List<PDFDictArrayNET>();

            var rootDic = document.getRootDictionary();


            List<PdfPage> allPageModels = new List<PdfPage>();

            var pageLabels = rootDic.GetDictionary(PdfNames.PageLabels);
            if (pageLabels != null)
            {
                var allNums = GetNum(pageLabels);
                foreach (var item in allNums)
                {
                    // Nums is a flat array of pairs, a page index followed by a label dictionary.
                    // So the loop reads odd positions as dictionaries and the item before each one
                    // as the number. Each pair starts a range of pages that runs up to the next
                    // pair's index, so the pages before this index take the previous title. With
                    // pairs at 0 and 3 this makes page models 0 to 3.
                    for (var i = 1; i < item.count(); i += 2)
                    {
                        PdfPage pageModel = new PdfPage();

                        // GetNumber unboxes the double read at the even slot before each label
                        // dictionary.
                        pageModel.Number = (int)item.GetNumber(i - 1);

                        PDFDictionaryNET pageDic = item.GetDictionary(i);
                        if (pageDic != null)
                        {
                            // A label dictionary without a title gives an empty name, since
                            // GetString returns the empty string for a missing key.
                            pageModel.Name = pageDic.GetString(PdfNames.PageTitle);
                        }
                        // Filling keeps each model's Number equal to its list position while pair
                        // indices rise, so allPageModels[n] is page index n.
                        while (allPageModels.Count < pageModel.Number)
                        {
                            allPageModels.Add(new PdfPage { Number = allPageModels.Count, Name = allPageModels.LastOrDefault()?.Name });
                        }
                        allPageModels.Add(pageModel);
                    }
                }
            }

            // Shared by all pages, so IssueNumber continues from one page to the next.
            var totalCount = 0;


                // Only the root Pages node's Kids are iterated here; GetKids flattens the deeper
                // levels, and pageCount runs across all of them to give the global page index.
                var pages = rootDic.GetDictionary(PdfNames.Pages);

                var kids = pages.GetArray(PdfNames.Kids);

                int pageCount = 0;
                for (var i = 0; i < kids.count(); i++)
                {
                    PDFDictionaryNET pageDic = kids.GetDictionary(i);
                    if (pageDic != null)
                    {
                        var annotsList = GetKids(pageDic);

                        var annotsListCount = annotsList.Count();
                        for (var j = 0; j < annotsListCount; j++)
                        {
                            // Progress shows the one-based index of the page being imported.
                            pageProgressModel.UpdateProgress(pageCount + 1, "Importing...");

                            PdfPage page;

                            // Pages past the last label pair belong to its range and take its
                            // title; without PageLabels they get a placeholder model. The number
                            // used is the zero-based page index, as for labelled pages.
                            if (allPageModels.Count - 1 < pageCount)
                            {
                                page = new PdfPage();
                                page.Number = pageCount;
                                page.Name = allPageModels.LastOrDefault()?.Name ?? "Title not Set";
                                allPageModels.Add(page);
                            }
                            else
                            {
                                page = allPageModels[pageCount];

                            }

                            pageCount++;

                            // Every visited page gets the document model, pages with no issues
                            // included; SetCustomColumns reaches the document through
                            // issue.PageModel.
                            page.DocumentModel = docModel;
                            PDFDictArrayNET annotsArray = annotsList[j];


                            // A null entry is the GetKids placeholder for a page without Annots;
                            // that page still counted in pageCount.
                            if (annotsArray != null)
                            {
                                // Collected per page, so a state reply can only update an issue on
                                // the same page that comes earlier in Annots.
                                var pageIssues = new List<Issue>();
                                var annotCount = annotsArray.count();

                                for (var annotIndex = 0; annotIndex < annotCount; annotIndex++)
                                {
                                    var annotDic = annotsArray.GetDictionary(annotIndex);
                                    if (annotDic != null)
                                    {
                                        // A dictionary with a state model is a status reply: its
                                        // GroupReference chain is followed to the first dictionary
                                        // without StateModel, and that dictionary's id picks the
                                        // issue to update.
                                        if (annotDic.attrExists(PdfNames.StateModel.ToString()))
                                        {
                                            PDFDictionaryNET annotRef = annotDic;

                                            while (annotRef.attrExists(PdfNames.StateModel.ToString()))
                                            {
                                                annotRef = annotRef.GetDictionary(PdfNames.GroupReference);
                                                // A chain that ends without a reference drops the
                                                // reply.
                                                if (annotRef == null)
                                                {
                                                    break;
                                                }
                                            }

                                            if (annotRef != null)
                                            {
                                                var annotKey = annotRef.GetString(PdfNames.AnnotId);

                                                // A target without the id key reads as the empty
                                                // string and matches no issue, since the fallback
                                                // ids set below start with '#'.
                                                var relatedIssue = pageIssues.FirstOrDefault(o => o.AnnotID == annotKey);
                                                if (relatedIssue != null)
                                                {
                                                    // When several replies point to one issue, the last
                                                    // one in Annots decides its status.
                                                    relatedIssue.CustomStatus = ParseStatus(annotDic);
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // Candidates need an author without the marker, no
                                            // Group or GroupReference entry, and a subtype outside
                                            // the Widget or Link mask; a missing subtype is read
                                            // with Text as the default.
                                            if (!annotDic.GetString(PdfNames.Author).Contains(AutoCADShx) &&
                                                !annotDic.attrExists(PdfNames.Group.GetDescription())
                                                && !(PDFSubType.Widget | PDFSubType.Link).HasFlag(annotDic.GetString(PdfNames.Subtype).ToEnum(PDFSubType.Text)) &&
                                                !annotDic.attrExists(PdfNames.GroupReference.GetDescription()))
                                            {
                                                    // The candidate is kept when it has contents, or a
                                                    // non-empty subject that is neither the text-box nor
                                                    // the typewritten-text subject; subject 'Text Box'
                                                    // with contents 'see note' is kept, and the same
                                                    // with empty contents is dropped.
                                                    if ((!annotDic.GetString(PdfNames.Subject).IsEqual(TxtBox) && !annotDic.GetString(PdfNames.Subject).IsEqual("Typewritten Text") && !string.IsNullOrEmpty(annotDic.GetString(PdfNames.Subject)))
                                                        || !string.IsNullOrEmpty(annotDic.GetString(PdfNames.Contents)))
                                                {
                                                        var issue = new Issue();
                                                        issue.PageModel = page;
                                                        // Pre-increment, so the first issue in the document
                                                        // gets number 1.
                                                        issue.IssueNumber = ++totalCount;
                                                        issue.AnnotDic = annotDic;
                                                        // The key PDFAnnotationNET.id() gives a markup without /NM.
                                                        issue.AnnotID = "#" + page.Number + "." + annotIndex;
                                                        // PageModel and AnnotDic have to be set first,
                                                        // because ParseAnnotationDic reads the raw
                                                        // dictionary and the document through them.
                                                        ParseAnnotationDic(issue);
                                                        pageIssues.Add(issue);
                                                    }

                                            }
                                        }
                                    }
                                }

                                if (pageIssues.Any())
                                {

                                    Verify(page, pageIssues);

                                    foreach (var issue in pageIssues)
                                    {
                                        if (issue.CustomStatus == null)
                                        {
                                            // Issues that no reply updated get the first status of
                                            // the first status model.
                                            issue.CustomStatus = StatusesViewModel.Instance.StatusesModels[0].Statuses[0];
                                        }
                                    }

                                    ans.Add(page, pageIssues);
                                }
                            }
                        }
                    }
                }

            return ans;
        }

        private static void Verify(PdfPage page, List<Issue> issues)
        {
        }

        /// <summary>
        /// Copies the raw annotation entries onto the issue and marks it parsed; AnnotDic and
        /// PageModel.DocumentModel must already be set, as Load does.
        /// </summary>
        public static void ParseAnnotationDic(Issue issue)
        {
            var a = issue.AnnotDic;
            // Without /NM the key set before parsing stays, the one PDFAnnotationNET.id() makes up.
            issue.AnnotID = a.attrExists(PdfNames.AnnotId.GetDescription()) ? a.GetString(PdfNames.AnnotId) : issue.AnnotID;
            // Missing keys read as the empty string through GetString, and the enum fields then
            // take the defaults passed to ToEnum.
            issue.SubType = a.GetString(PdfNames.Subtype).ToEnum(PDFSubType.Text);
            issue.Assignee = string.Empty;
            issue.Contents = a.GetString(PdfNames.Contents);
            issue.Subject = a.GetString(PdfNames.Subject);
            issue.BlendingMode = a.GetString(PdfNames.BlendingMode).ToEnum(BlendingMode.Normal);
            issue.IsParsed = true;
            // The layer is the Name of the layer dictionary; it is null when the annotation has no
            // layer entry.
            issue.Layer = a.GetDictionary(PdfNames.Layer)?.GetString(PdfNames.Name);

            issue.Date = a.GetString(PdfNames.ModifiedDate)?.ToDate() ?? DateTime.Now;

            // SetCustomColumns reads Subject, Contents, Layer and Assignee, so these are set
            // before the call; IssueType is derived last, from the filled issue.
            SetCustomColumns(issue.PageModel.DocumentModel, issue);
            issue.IssueType = issue.GetIssueType();
        }

        /// <summary>
        /// In the standard state model, the State name maps onto StatusEnum, with Other for unknown
        /// names. Any other model keeps the raw state as Name and Level and the model name as
        /// GroupKey. The catalogue entry with a matching Level then supplies name, colour and
        /// group. For example model 'Review' with state 'Done' keeps the name 'Done' unless the
        /// 'Review' list has a level 'Done'.
        /// </summary>
        public static StatusModel ParseStatus(PDFDictionaryNET statusDic)
        {
            var state = StatusModel.UpgradeFromEnum(StatusEnum.Open);
            var stateStr = statusDic.GetString(PdfNames.State);
            var stateType = statusDic.GetString(PdfNames.StateModel);

            if (stateType == StatusModel.StandardTypeId)
            {
                state = StatusModel.UpgradeFromEnum(stateStr.ToEnum(StatusEnum.Other));
            }
            else
            {
                state.Level = state.Name = stateStr;
                state.GroupKey = stateType;
            }

            // StateDate is the reply's modification date.
            state.StateDate = statusDic.GetString(PdfNames.ModifiedDate).ToDate();


            if (state.GroupKey != StatusModel.StandardTypeId && StatusesViewModel.Instance.StatusCollection.TryGetValue(state.GroupKey, out List<StatusModel> collStatus))
            {
                var val = collStatus.FirstOrDefault(o => o.Level.EQ(state.Level));

                if (val != null)
                {
                    state.Name = val.Name;
                    state.Color = val.Color;
                    state.Group = val.Group;
                }
                else
                {
                    // A custom group that is known but has no matching level gets a transparent
                    // colour.
                    state.Color = ColorEx.ToHex(Colors.Transparent);
                }
            }

            return state;
        }

        #region PdfDictionary

        /// <summary>
        /// A null dictionary or an absent key gives the empty string.
        /// </summary>
        public static string GetString(this PDFDictionaryNET dic, PdfNames key)
        {
            var val = "";
            var keyStr = key.GetDescription();
            if (dic != null)
            {
                if (dic.attrExists(keyStr))
                {
                    dic.getAttribute(keyStr).valStr(ref val);
                }
            }
            return val;
        }

        /// <summary>
        /// Returns null when the slot is missing or holds no dictionary, since the as cast yields
        /// null for other values.
        /// </summary>
        private static PDFDictionaryNET GetDictionary(this PDFDictArrayNET array, int index)
        {
            var res = array.GetObjectFromArray(index, eAttrTypeNET.PDF_Dictionary);

            if (res == null)
            {
                return null;
            }

            return res.Value as PDFDictionaryNET;
        }

        /// <summary>
        /// The slot has to exist and be read as a number, because a missing slot makes
        /// GetObjectFromArray return null.
        /// </summary>
        private static double GetNumber(this PDFDictArrayNET array, int index)
        {
            return (double)array.GetObjectFromArray(index, eAttrTypeNET.PDF_Number).Value;
        }

        private static string GetString(this PDFDictArrayNET array, int index)
        {
            return (string)array.GetObjectFromArray(index, eAttrTypeNET.PDF_String).Value;
        }

        /// <summary>
        /// One level of indirect reference is resolved first, so entries stored as references read
        /// like direct ones; the requested type, not the object's own type, decides how the value
        /// is read.
        /// </summary>
        private static PdfItem GetObjectFromArray(this PDFDictArrayNET array, int index, eAttrTypeNET entityTpr)
        {
            PdfItem ans = new PdfItem();

            var valPdfDicObjNET = array.getObject(index);
            if (valPdfDicObjNET == null)
            {
                return null;
            }
            if (valPdfDicObjNET.type() == eAttrTypeNET.PDF_ObjectRef)
            {
                valPdfDicObjNET = valPdfDicObjNET.valObject();
            }

            ans.Key = valPdfDicObjNET.key();
            ans.Type = entityTpr;
            ans.Value = GetValue(entityTpr, valPdfDicObjNET);

            return ans;
        }

        /// <summary>
        /// Only numbers, strings and dictionaries are read; every other requested type leaves the
        /// value null.
        /// </summary>
        private static object GetValue(eAttrTypeNET entityTpr, PDFDictObjNET obj)
        {
            object ans = null;
            switch (entityTpr)
            {
                case eAttrTypeNET.PDF_Boolean:
                    break;

                case eAttrTypeNET.PDF_Name:
                    break;

                case eAttrTypeNET.PDF_Float:
                    break;

                case eAttrTypeNET.PDF_Number:
                    var dblVal = 0.0;
                    obj.valNum(ref dblVal);
                    ans = dblVal;
                    break;

                case eAttrTypeNET.PDF_String:
                    var val = string.Empty;
                    obj.valStr(ref val);
                    ans = val;
                    break;

                case eAttrTypeNET.PDF_StringHex:
                    break;

                case eAttrTypeNET.PDF_Array:
                    break;

                case eAttrTypeNET.PDF_Dictionary:
                    ans = obj.valDict();
                    break;

                case eAttrTypeNET.PDF_Stream:
                    break;

                case eAttrTypeNET.PDF_Null:
                    break;

                case eAttrTypeNET.PDF_ObjectRef:
                    break;
            }


            return ans;
        }

        private static PDFDictionaryNET GetDictionary(this PDFDictionaryNET valDict, PdfNames arrayName)
        {
            // Follows one level of indirect reference; an absent key gives null.
            var valPdfDicObjNET = valDict.getAttribute(arrayName.GetDescription());
            if (valPdfDicObjNET == null)
            {
                return null;
            }

            if (valPdfDicObjNET.type() == eAttrTypeNET.PDF_ObjectRef)
            {
                return valPdfDicObjNET.valObject().valDict();
            }
            else
            {
                return valPdfDicObjNET.valDict();
            }
        }

        /// <summary>
        /// Same lookup as GetDictionary for arrays, with a check that the key exists first; an
        /// absent key gives null.
        /// </summary>
        private static PDFDictArrayNET GetArray(this PDFDictionaryNET valDict, PdfNames arrayName)
        {

            var item = arrayName.GetDescription();
            PDFDictArrayNET valArray = null;
            if (valDict.attrExists(item))
            {
                var valPdfDicObjNET = valDict.getAttribute(item);
                if (valPdfDicObjNET == null)
                {
                    return null;
                }

                if (valPdfDicObjNET.type() == eAttrTypeNET.PDF_ObjectRef)
                {
                    return valPdfDicObjNET.valObject().valArray();
                }
                else
                {
                    return valPdfDicObjNET.valArray();
                }
            }

            return valArray;
        }

        #endregion //PdfDictionary

        #region CustomColumns

        /// <summary>
        /// One array entry: the key the library reports for it, the type the caller asked for, and
        /// the value read as that type.
        /// </summary>
        public class PdfItem
        {
            public string Key { get; set; }
            public eAttrTypeNET Type { get; set; }
            public object Value { get; set; }
        }



        /// <summary>
        /// Builds the issue's map from column name to value. Fixed columns come first, then the
        /// columns named in the root BSIAnnotColumns array, paired by index with the annotation's
        /// BSIColumnData strings. Each name is added once to the document's CustomColumnNames, a
        /// list shared by all issues of that document.
        /// </summary>
        public static void SetCustomColumns(PdfDocument document, Issue issue)
        {
            var rootDic = document.Document.getRootDictionary();
            var dictionary = issue.AnnotDic;

            Dictionary<string, string> dataDic = new Dictionary<string, string>();

            var stampKey = "MelbeNix Insert";
            var assigneeKey = "Assignee";
            var subjectKey = "Subject";
            var commentsKey = "Comment";

            var layerKey = "Layer";

            // Two column names come from settings and may equal a fixed name; blank or repeated
            // names are skipped in the loop below.
            var key = Settings.Instance.Assignee;
            var subTypeKey = Settings.Instance.FamilyandType;

            List<string> keys = new List<string>();

            keys.Add(stampKey);
            keys.Add(subTypeKey);
            keys.Add(assigneeKey);
            keys.Add(key);
            keys.Add(subjectKey);
            keys.Add(commentsKey);
            keys.Add(layerKey);

            foreach (var item in keys)
            {
                if (string.IsNullOrWhiteSpace(item))
                {
                    continue;
                }

                // A name already in dataDic is also in CustomColumnNames by then, so it is skipped
                // and Add never sees a duplicate key; if the assignee setting is 'Subject', the
                // first pass stores issue.Subject and the later fixed 'Subject' entry is skipped.
                if (!dataDic.ContainsKey(item) || !document.CustomColumnNames.Contains(item))
                {

                    if (!document.CustomColumnNames.Contains(item))
                    {
                        document.CustomColumnNames.Add(item);
                    }

                    // The branch order decides the value when a setting name equals a fixed name;
                    // names with no branch of their own, such as the stamp and family-type
                    // columns, start empty.
                    if (item == subjectKey)
                    {
                        dataDic.Add(item, issue.Subject);
                    }
                    else if (item == layerKey)
                    {
                        dataDic.Add(item, issue.Layer);
                    }
                    else if (item == commentsKey)
                    {
                        dataDic.Add(item, issue.Contents);
                    }
                    else if (item == key)
                    {
                        dataDic.Add(item, issue.Assignee);
                    }
                    else
                    {
                        dataDic.Add(item, "");
                    }
                }
            }

            var columnDics = rootDic.GetArray(PdfNames.BSIAnnotColumns);
            var columnDataDicArray = dictionary.GetArray(PdfNames.BSIColumnData);

            if (columnDics != null && columnDataDicArray != null)
            {
                var dataCount = columnDataDicArray.count();
                // Position i of the root column array names value i of the annotation's data
                // array; only as many positions as the annotation has values are read, and a
                // column slot that holds no dictionary is skipped.
                for (var i = 0; i < dataCount; i++)
                {
                    var item = columnDics.GetDictionary(i);
                    if (item != null)
                    {
                        var name = item.GetString(PdfNames.Name);
                        if (!string.IsNullOrEmpty(name))
                        {
                            if (!dataDic.TryGetValue(name, out string dataValue))
                            {
                                dataDic.Add(name, "");
                            }

                            // A value read here overwrites a fixed column of the same name.
                            var tempVal = columnDataDicArray.GetString(i);

                            dataDic[name] = tempVal;

                            if (!document.CustomColumnNames.Contains(name))
                            {
                                document.CustomColumnNames.Add(name);
                            }

                        }
                    }
                }

                // When a setting's column is not among this issue's keys, it is rewritten to the
                // first or second entry of dataDic.Keys; the setting is shared, so issues parsed
                // later see the new name.
                if (dataDic.Any())
                {
                    if (!dataDic.ContainsKey(Settings.Instance.FamilyandType))
                    {
                        Settings.Instance.FamilyandType = dataDic.Keys.ElementAt(0);
                    }
                    if (!dataDic.ContainsKey(Settings.Instance.Assignee))
                    {
                        Settings.Instance.Assignee = dataDic.Keys.ElementAt(1);
                    }
                }
            }

            // The new map replaces any column data the issue held before.
            issue.CustomColumnData = dataDic;
        }

        #endregion //CustomColumns
    }
}
