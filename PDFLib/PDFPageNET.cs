using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PdfSharp.Pdf;

namespace PDFLib
{
    /// <summary>
    /// One page. Size and page matrix are read once from PDFium; PDFium pages are opened per call, so
    /// annotations stay usable after the page is disposed. Boxes, paths and render areas are in page
    /// space: the page as a viewer shows it (turned by /Rotate), the page box from 0,0 to width, height.
    /// </summary>
    public class PDFPageNET : IDisposable
    {
        internal readonly PDFDocumentNET Doc;
        internal readonly int Index;
        private double _width, _height;
        internal tpdfmatrixnet FromUser;
        private readonly PdfPage _page;
        private List<PDFAnnotationNET> _annots;

        internal PDFPageNET(PDFDocumentNET doc, int index)
        {
            Doc = doc;
            Index = index;
            _page = doc.Pdf.Pages[index];
            FromUser = new tpdfmatrixnet();
            WithPage(doc.Handle, p =>
            {
                _width = Pdfium.FPDF_GetPageWidthF(p);
                _height = Pdfium.FPDF_GetPageHeightF(p);
                FromUser = Pdfium.PageMatrix(p);
            });
        }

        /// <summary>Opens the page in PDFium, runs the action and closes it again, all under the lock.</summary>
        internal void WithPage(IntPtr doc, Action<IntPtr> action)
        {
            lock (Pdfium.Sync)
            {
                var page = doc == IntPtr.Zero ? IntPtr.Zero : Pdfium.FPDF_LoadPage(doc, Index);
                if (page == IntPtr.Zero)
                {
                    return;
                }
                try
                {
                    action(page);
                }
                finally
                {
                    Pdfium.FPDF_ClosePage(page);
                }
            }
        }

        /// <summary>The page's /Annots entries in order; an entry that is not a dictionary reads as empty.</summary>
        internal List<PDFAnnotationNET> Annotations
        {
            get
            {
                if (_annots == null)
                {
                    var array = _page.Elements.GetArray("/Annots");
                    _annots = Enumerable.Range(0, array?.Elements.Count ?? 0)
                        .Select(i => new PDFAnnotationNET(this, i, array.Elements.GetObject(i) as PdfDictionary ?? new PdfDictionary()))
                        .ToList();
                }
                return _annots;
            }
        }

        public int pageIndex()
        {
            return Index;
        }

        public double width()
        {
            return _width;
        }

        public double height()
        {
            return _height;
        }

        /// <summary>The page box, united with every annotation's /Rect when withAnnotations.</summary>
        public tpdfrectnet bBox(bool withAnnotations)
        {
            var box = new tpdfrectnet(0, 0, _width, _height);
            return withAnnotations ? Annotations.Aggregate(box, (b, a) => b.Union(a.Rect)) : box;
        }

        public int annotationCount()
        {
            return Annotations.Count;
        }

        public PDFAnnotationNET getAnnotation(int i)
        {
            return Annotations[i];
        }

        /// <summary>A w x h image of area (page space, may reach past the page).</summary>
        public Bitmap render(int w, int h, tpdfrectnet area, bool withAnnots)
        {
            Bitmap result = null;
            WithPage(Doc.Handle, p => result = Pdfium.Render(p, w, h, area, withAnnots ? Pdfium.FPDF_ANNOT : 0));
            return result;
        }

        /// <summary>
        /// A w x h image of only the annotations whose id() is in ids, with their groups, over the
        /// union of their group boxes. No page content is drawn.
        /// </summary>
        public Bitmap renderAnnotations(int w, int h, string[] ids)
        {
            var roots = Annotations.Where(a => ids.Contains(a.id())).ToList();
            if (roots.Count == 0)
            {
                return null;
            }
            var keep = new HashSet<PDFAnnotationNET>(roots.SelectMany(a => a.WithDescendants()));
            var area = roots.Select(a => new PDFAnnotationGroupNET(a).bBox()).Aggregate((x, y) => x.Union(y));
            return RenderOnly(w, h, area, keep);
        }

        /// <summary>
        /// Renders only the given annotations, on a second PDFium copy of the document where the page
        /// content and the other annotations are removed, so the loaded document is not changed.
        /// </summary>
        internal Bitmap RenderOnly(int w, int h, tpdfrectnet area, ICollection<PDFAnnotationNET> keep)
        {
            Bitmap result = null;
            lock (Pdfium.Sync)
            {
                var copy = Doc.Data == IntPtr.Zero ? IntPtr.Zero : Pdfium.FPDF_LoadMemDocument(Doc.Data, Doc.Size, null);
                if (copy == IntPtr.Zero)
                {
                    return null;
                }
                try
                {
                    WithPage(copy, p =>
                    {
                        for (var i = Pdfium.FPDFPage_CountObjects(p) - 1; i >= 0; i--)
                        {
                            var o = Pdfium.FPDFPage_GetObject(p, i);
                            if (Pdfium.FPDFPage_RemoveObject(p, o) != 0)
                            {
                                Pdfium.FPDFPageObj_Destroy(o);
                            }
                        }
                        for (var i = Pdfium.FPDFPage_GetAnnotCount(p) - 1; i >= 0; i--)
                        {
                            if (!keep.Any(a => a.Index == i))
                            {
                                Pdfium.FPDFPage_RemoveAnnot(p, i);
                            }
                        }
                        result = Pdfium.Render(p, w, h, area, Pdfium.FPDF_ANNOT);
                    });
                }
                finally
                {
                    Pdfium.FPDF_CloseDocument(copy);
                }
            }
            return result;
        }

        /// <summary>PDFium pages are opened per call, so there is nothing to free.</summary>
        public void Dispose()
        {
        }
    }
}
