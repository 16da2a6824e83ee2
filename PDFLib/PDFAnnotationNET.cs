using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PdfSharp.Pdf;

namespace PDFLib
{
    /// <summary>
    /// One entry of a page's /Annots: its dictionary (PDFsharp) and, for geometry and rendering, the
    /// PDFium annotation at the same /Annots index.
    /// </summary>
    public class PDFAnnotationNET : IDisposable
    {
        internal readonly PDFPageNET Page;
        internal readonly int Index;
        private readonly PDFDictionaryNET _dict;
        private List<tpdfentitynet> _entities;

        internal PDFAnnotationNET(PDFPageNET page, int index, PdfDictionary dict)
        {
            Page = page;
            Index = index;
            _dict = new PDFDictionaryNET(dict);
        }

        /// <summary>/NM; without one, "#page.index", so every annotation still has a key.</summary>
        public string id()
        {
            return _dict.Str("NM") ?? "#" + Page.Index + "." + Index;
        }

        /// <summary>The annotation this one replies to or belongs to (/IRT), or null.</summary>
        internal PdfDictionary Parent => _dict.Get("IRT")?.valDict()?.Dict;

        /// <summary>Annotations of the page whose /IRT points here, in /Annots order.</summary>
        internal List<PDFAnnotationNET> Children => Page.Annotations.Where(a => a.Parent == _dict.Dict).ToList();

        internal IEnumerable<PDFAnnotationNET> WithDescendants(HashSet<PDFAnnotationNET> seen = null)
        {
            seen = seen ?? new HashSet<PDFAnnotationNET>();
            return seen.Add(this) ? new[] { this }.Concat(Children.SelectMany(c => c.WithDescendants(seen)).ToList()) : Enumerable.Empty<PDFAnnotationNET>();
        }

        /// <summary>True when another annotation belongs to this one as a group member (/IRT + /RT /Group).</summary>
        public bool isGroup()
        {
            return Children.Any(c => c._dict.Str("RT") == "Group");
        }

        internal tpdfrectnet Rect
        {
            get
            {
                var r = _dict.Get("Rect")?.valArray();
                if (r == null || r.count() < 4)
                {
                    return null;
                }
                var v = Numbers(r, 0, 0, 0, 0);
                var p = Page.FromUser.Apply(v[0], v[1], 0);
                var q = Page.FromUser.Apply(v[2], v[3], 0);
                return new tpdfrectnet(Math.Min(p.x, q.x), Math.Min(p.y, q.y), Math.Max(p.x, q.x), Math.Max(p.y, q.y));
            }
        }

        /// <summary>The /Rect in page space (an empty box when missing).</summary>
        public tpdfrectnet bBox()
        {
            return Rect ?? new tpdfrectnet();
        }

        /// <summary>
        /// A w x h image of bBox(): only this annotation when annotationOnly, otherwise the page area
        /// with all annotations.
        /// </summary>
        public Bitmap render(int w, int h, bool annotationOnly)
        {
            return annotationOnly ? Page.RenderOnly(w, h, bBox(), new[] { this }) : Page.render(w, h, bBox(), true);
        }

        /// <summary>The normal appearance stream (/AP /N, or its /AS state), or null.</summary>
        private PDFDictionaryNET Appearance
        {
            get
            {
                var n = _dict.Get("AP")?.valDict()?.Get("N");
                if (n?.type() == eAttrTypeNET.PDF_Dictionary)
                {
                    var state = _dict.Str("AS");
                    n = state == null ? null : n.valDict().Get(state);
                }
                return n?.type() == eAttrTypeNET.PDF_Stream ? n.valDict() : null;
            }
        }

        /// <summary>The numbers of an array; v holds the defaults for missing entries.</summary>
        private static double[] Numbers(PDFDictArrayNET array, params double[] v)
        {
            for (var i = 0; i < v.Length && array != null && i < array.count(); i++)
            {
                array.getObject(i).valNum(ref v[i]);
            }
            return v;
        }

        private static tpdfmatrixnet ToMatrix(PDFDictArrayNET array)
        {
            var v = Numbers(array, 1, 0, 0, 1, 0, 0);
            return new tpdfmatrixnet { a = v[0], b = v[1], c = v[2], d = v[3], e = v[4], f = v[5] };
        }

        /// <summary>The appearance's /Matrix (identity when missing).</summary>
        public tpdfmatrixnet matrix()
        {
            return ToMatrix(Appearance?.Get("Matrix")?.valArray());
        }

        public bool getAttrStr(string key, ref string v)
        {
            return _dict.getAttribute(key)?.valStr(ref v) == true;
        }

        public bool getAttrNum(string key, ref double v)
        {
            return _dict.getAttribute(key)?.valNum(ref v) == true;
        }

        public PDFDictObjNET getAttribute(string key)
        {
            return _dict.getAttribute(key);
        }

        public PDFDictionaryNET getAnnotDictionary()
        {
            return _dict;
        }

        #region Custom columns

        // Value i of the annotation's /BSIColumnData belongs to the column named by entry i of the
        // catalog's /BSIAnnotColumns.

        private PDFDictArrayNET ColumnData => _dict.Get("BSIColumnData")?.valArray();

        public int attrBSICount()
        {
            return ColumnData?.count() ?? 0;
        }

        public string attrBSIKey(int i)
        {
            var columns = Page.Doc.getRootDictionary()?.Get("BSIAnnotColumns")?.valArray();
            return columns?.getObject(i)?.valDict()?.Str("Name") ?? "";
        }

        public bool getBSIAttrStr(int i, ref string v)
        {
            return ColumnData?.getObject(i)?.valStr(ref v) == true;
        }

        #endregion

        #region Appearance geometry

        public int entityCount()
        {
            return Entities.Count;
        }

        public tpdfentitynet getEntity(int k)
        {
            return Entities[k];
        }

        /// <summary>
        /// One entity per path object of the normal appearance (forms are entered), with the points
        /// mapped from form space to page space as a viewer places the appearance: /Matrix and the
        /// page's turn, then the transformed /BBox fitted onto /Rect.
        /// </summary>
        private List<tpdfentitynet> Entities
        {
            get
            {
                if (_entities != null)
                {
                    return _entities;
                }
                _entities = new List<tpdfentitynet>();
                var ap = Appearance;
                var rect = Rect;
                if (ap == null || rect == null)
                {
                    return _entities;
                }
                var toPage = ToMatrix(ap.Get("Matrix")?.valArray()).Times(Page.FromUser);
                var bbox = Numbers(ap.Get("BBox")?.valArray(), 0, 0, 0, 0);
                var corners = new[] { toPage.Apply(bbox[0], bbox[1], 0), toPage.Apply(bbox[2], bbox[1], 0), toPage.Apply(bbox[0], bbox[3], 0), toPage.Apply(bbox[2], bbox[3], 0) };
                double x0 = corners.Min(p => p.x), y0 = corners.Min(p => p.y), x1 = corners.Max(p => p.x), y1 = corners.Max(p => p.y);
                var sx = x1 > x0 ? (rect.right - rect.left) / (x1 - x0) : 1;
                var sy = y1 > y0 ? (rect.top - rect.bottom) / (y1 - y0) : 1;
                toPage = toPage.Times(new tpdfmatrixnet { a = sx, d = sy, e = rect.left - x0 * sx, f = rect.bottom - y0 * sy });
                Page.WithPage(Page.Doc.Handle, p =>
                {
                    var annot = Pdfium.FPDFPage_GetAnnot(p, Index);
                    if (annot == IntPtr.Zero)
                    {
                        return;
                    }
                    for (var i = 0; i < Pdfium.FPDFAnnot_GetObjectCount(annot); i++)
                    {
                        AddEntities(Pdfium.FPDFAnnot_GetObject(annot, i), toPage);
                    }
                    Pdfium.FPDFPage_CloseAnnot(annot);
                });
                return _entities;
            }
        }

        private void AddEntities(IntPtr obj, tpdfmatrixnet outer)
        {
            Pdfium.FPDFPageObj_GetMatrix(obj, out var fm);
            var m = new tpdfmatrixnet { a = fm.a, b = fm.b, c = fm.c, d = fm.d, e = fm.e, f = fm.f }.Times(outer);
            switch (Pdfium.FPDFPageObj_GetType(obj))
            {
                case Pdfium.FPDF_PAGEOBJ_FORM:
                    for (var i = 0; i < Pdfium.FPDFFormObj_CountObjects(obj); i++)
                    {
                        AddEntities(Pdfium.FPDFFormObj_GetObject(obj, (UIntPtr)i), m);
                    }
                    break;
                case Pdfium.FPDF_PAGEOBJ_PATH:
                    var paths = SubPaths(obj, m);
                    if (paths.Count > 0)
                    {
                        _entities.Add(new tpdfentitynet(new tpdfgeometrynet { path = paths.ToArray() }));
                    }
                    break;
            }
        }

        /// <summary>
        /// The sub-paths of a path object. A run of segments of one type (line or Bezier) makes one
        /// tpdfpathnet, starting at the point before the run, so callers can read a whole
        /// sub-path by the type of its second point. A closed sub-path gets its closing line.
        /// </summary>
        private static List<tpdfpathnet> SubPaths(IntPtr obj, tpdfmatrixnet m)
        {
            var result = new List<tpdfpathnet>();
            var run = new List<tpdfpointnet>();
            tpdfpointnet start = default, last = default;
            void Flush()
            {
                if (run.Count > 1)
                {
                    result.Add(new tpdfpathnet { pts = run.ToArray() });
                }
                run = new List<tpdfpointnet>();
            }
            void Add(tpdfpointnet p)
            {
                if (run.Count > 1 && run[1].type != p.type)
                {
                    Flush();
                    run.Add(new tpdfpointnet { x = last.x, y = last.y });
                }
                run.Add(p);
                last = p;
            }
            for (var i = 0; i < Pdfium.FPDFPath_CountSegments(obj); i++)
            {
                var seg = Pdfium.FPDFPath_GetPathSegment(obj, i);
                Pdfium.FPDFPathSegment_GetPoint(seg, out var x, out var y);
                var type = Pdfium.FPDFPathSegment_GetType(seg);
                if (type == Pdfium.FPDF_SEGMENT_MOVETO)
                {
                    Flush();
                    run.Add(last = start = m.Apply(x, y, 0));
                    continue;
                }
                Add(m.Apply(x, y, type));
                if (Pdfium.FPDFPathSegment_GetClose(seg) != 0 && (last.x != start.x || last.y != start.y))
                {
                    Add(new tpdfpointnet { x = start.x, y = start.y });
                }
            }
            Flush();
            return result;
        }

        #endregion

        /// <summary>Holds no native handle, so there is nothing to free.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>An annotation with the annotations linked to it by /IRT (group members and replies).</summary>
    public class PDFAnnotationGroupNET
    {
        private readonly PDFAnnotationNET _root;
        private readonly List<PDFAnnotationNET> _children;

        public PDFAnnotationGroupNET(PDFAnnotationNET root)
        {
            _root = root;
            _children = root.Children;
        }

        public int childrenCount()
        {
            return _children.Count;
        }

        public PDFAnnotationNET getChild(int i)
        {
            return _children[i];
        }

        /// <summary>The union of the /Rect of the root and of everything linked to it.</summary>
        public tpdfrectnet bBox()
        {
            return _root.WithDescendants().Select(a => a.Rect).Aggregate(_root.bBox(), (b, r) => b.Union(r));
        }

        /// <summary>A w x h image of bBox() with the whole group (annotations only when annotationOnly).</summary>
        public Bitmap render(int w, int h, bool annotationOnly)
        {
            return annotationOnly ? _root.Page.RenderOnly(w, h, bBox(), _root.WithDescendants().ToList()) : _root.Page.render(w, h, bBox(), true);
        }
    }
}
