using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Daldevik.Core.Graphics;
using Newtonsoft.Json;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using Xunit;

namespace PDFLib.Tests
{
    /// <summary>A two-page PDF with markups, written with PDFsharp and read back through PDFLib.</summary>
    public class PDFLibTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
        private readonly PDFDocumentNET _doc = new PDFDocumentNET();

        public PDFLibTests()
        {
            var pdf = new PdfDocument();
            var page = pdf.AddPage();
            page.Width = XUnit.FromPoint(600);
            page.Height = XUnit.FromPoint(400);
            pdf.AddPage();
            using (var g = XGraphics.FromPdfPage(page))
            {
                g.DrawRectangle(XBrushes.Gray, 90, 138, 20, 10); // page content at user (90..110, 252..262), inside the ink box
            }
            var catalog = pdf.Internals.Catalog;
            catalog.Elements["/PageLabels"] = Dict(pdf, false, "/Nums", new PdfArray(pdf, new PdfInteger(0), Dict(pdf, false, "/S", new PdfName("/D"), "/P", new PdfString("A-"), "/St", new PdfInteger(101)), new PdfInteger(1), Dict(pdf, false, "/P", new PdfString("Cover"))));
            catalog.Elements["/BSIAnnotColumns"] = new PdfArray(pdf, Dict(pdf, false, "/Name", new PdfString("Family : Type")), Dict(pdf, false, "/Name", new PdfString("Assignee")));
            catalog.Elements["/BSIStateModels"] = new PdfArray(pdf, Dict(pdf, false, "/ID", new PdfString("QA"), "/Name", new PdfString("Quality"), "/States", new PdfArray(pdf, Dict(pdf, false, "/Level", new PdfString("Ok"), "/Name", new PdfString(""), "/C", Nums(pdf, 1, 0, 0)))));

            var layer = Dict(pdf, true, "/Type", new PdfName("/OCG"), "/Name", new PdfString("Layer 1"));
            var square = Annot(pdf, "/Square", "A1", Nums(pdf, 100, 100, 200, 150), "/Subj", new PdfString("Cloud"), "/Contents", new PdfString("Fix this"), "/T", new PdfString("Ann"), "/M", new PdfString("D:20240102030405"), "/CA", new PdfReal(0.5), "/OC", layer.Reference, "/BSIColumnData", new PdfArray(pdf, new PdfString("Wall"), new PdfString("Bob")),
                "/AP", Dict(pdf, false, "/N", Form(pdf, "0 0 0.9 rg 0 0 100 50 re f", 0, 0, 100, 50).Reference));
            var reply = Annot(pdf, "/Text", "R1", Nums(pdf, 100, 150, 110, 160), "/IRT", square.Reference, "/State", new PdfString("Completed"), "/StateModel", new PdfString("Review"), "/F", new PdfInteger(2));
            var head = Annot(pdf, "/Square", "G1", Nums(pdf, 300, 100, 350, 150));
            var member = Annot(pdf, "/Square", "G1-a", Nums(pdf, 360, 100, 400, 200), "/IRT", head.Reference, "/RT", new PdfName("/Group"));
            // Ink: appearance box 50x25 shown on a 100x50 /Rect, so form points are doubled and moved to (50, 250).
            var ink = Annot(pdf, "/Ink", "I1", Nums(pdf, 50, 250, 150, 300), "/AP", Dict(pdf, false, "/N", Form(pdf, "0 0 1 RG 0 0 m 25 25 l 50 0 l S 0 12 m 10 20 40 20 50 12 c S", 0, 0, 50, 25).Reference));
            page.Elements["/Annots"] = new PdfArray(pdf, square.Reference, reply.Reference, head.Reference, member.Reference, ink.Reference);
            pdf.Save(_path);
            Assert.True(_doc.loadDocument(_path));
        }

        public void Dispose()
        {
            _doc.Dispose();
            File.Delete(_path);
        }

        private static PdfDictionary Dict(PdfDocument pdf, bool indirect, params object[] kv)
        {
            var d = new PdfDictionary(pdf);
            for (var i = 0; i < kv.Length; i += 2)
            {
                d.Elements[(string)kv[i]] = (PdfItem)kv[i + 1];
            }
            if (indirect)
            {
                pdf.Internals.AddObject(d);
            }
            return d;
        }

        private static PdfArray Nums(PdfDocument pdf, params double[] v)
        {
            return new PdfArray(pdf, v.Select(x => (PdfItem)new PdfReal(x)).ToArray());
        }

        private static PdfDictionary Annot(PdfDocument pdf, string subtype, string nm, PdfArray rect, params object[] kv)
        {
            return Dict(pdf, true, new object[] { "/Type", new PdfName("/Annot"), "/Subtype", new PdfName(subtype), "/NM", new PdfString(nm), "/Rect", rect }.Concat(kv).ToArray());
        }

        private static PdfDictionary Form(PdfDocument pdf, string content, params double[] bbox)
        {
            var form = Dict(pdf, true, "/Type", new PdfName("/XObject"), "/Subtype", new PdfName("/Form"), "/BBox", Nums(pdf, bbox));
            form.CreateStream(Encoding.ASCII.GetBytes(content));
            return form;
        }

        private static bool Blank(Bitmap b, Rectangle r)
        {
            for (var x = r.Left; x < r.Right; x++)
            {
                for (var y = r.Top; y < r.Bottom; y++)
                {
                    if (b.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        [Fact]
        public void ReadsLabelsAttributesColumnsAndDictionaries()
        {
            Assert.Equal(2, _doc.pageCount());
            Assert.Equal("A-101", _doc.pageLabel(0));
            Assert.Equal("Cover", _doc.pageLabel(1));
            var page = _doc.loadPage(0);
            Assert.Equal(600, page.width(), 3);
            Assert.Equal(5, page.annotationCount());
            Assert.Equal(new[] { "A1", "R1", "G1", "G1-a", "I1" }, Enumerable.Range(0, 5).Select(i => page.getAnnotation(i).id()));
            Assert.Equal(0, _doc.loadPage(1).annotationCount());
            Assert.Null(_doc.loadPage(2));

            var a = page.getAnnotation(0);
            string s = "", t = "", subj = "";
            a.getAttrStr("Subtype", ref s);
            a.getAttrStr("T", ref t);
            a.getAttrStr("Subj", ref subj);
            Assert.Equal(("Square", "Ann", "Cloud"), (s, t, subj));
            var ca = 1.0;
            Assert.True(a.getAttrNum("CA", ref ca));
            Assert.Equal(0.5, ca);
            var missing = "";
            Assert.False(a.getAttrStr("Nope", ref missing));
            Assert.Equal("", missing);
            Assert.False(a.getAttrNum("Nope", ref ca));
            Assert.Null(a.getAttribute("Nope"));
            var layer = "";
            a.getAttribute("OC").valObject().valDict().getAttribute("Name").valStr(ref layer);
            Assert.Equal("Layer 1", layer);
            Assert.Equal(2, a.attrBSICount());
            var bob = "";
            a.getBSIAttrStr(1, ref bob);
            Assert.Equal(("Family : Type", "Assignee", "Bob"), (a.attrBSIKey(0), a.attrBSIKey(1), bob));

            // Catalog walk as the wrapper does it: /Pages -> /Kids -> page (reference) -> /Type.
            var kid = _doc.getRootDictionary().getAttribute("Pages").valObject().valDict().getAttribute("Kids").valObject().valArray().getObject(0);
            Assert.Equal(eAttrTypeNET.PDF_ObjectRef, kid.type());
            var type = "";
            kid.valObject().valDict().getAttribute("Type").valStr(ref type);
            Assert.Equal("Page", type);
            var nums = _doc.getRootDictionary().getAttribute("PageLabels").valDict().getAttribute("Nums").valArray();
            var first = -1.0;
            Assert.True(nums.getObject(2).valNum(ref first));
            Assert.Equal((4, 1.0, eAttrTypeNET.PDF_Dictionary), (nums.count(), first, nums.getObject(3).type()));
            Assert.Null(nums.getObject(4));
            Assert.False(_doc.getRootDictionary().attrExists("Nope"));

            uint color = 0xFFFFFF;
            _doc.stateBSIColor(0, 0, ref color);
            Assert.Equal((1, "QA", "Quality", 1, "Ok", "", 0xFFu), (_doc.stateGroupBSICount(), _doc.stateGroupBSIID(0), _doc.stateGroupBSIName(0), _doc.stateBSICount(0), _doc.stateBSILevel(0, 0), _doc.stateBSIName(0, 0), color));
        }

        [Fact]
        public void GroupsRepliesAndPathsInPageSpace()
        {
            var page = _doc.loadPage(0);
            var square = page.getAnnotation(0);
            var head = page.getAnnotation(2);
            Assert.False(square.isGroup());
            Assert.True(head.isGroup());
            var replies = new PDFAnnotationGroupNET(square);
            var state = "";
            replies.getChild(0).getAttrStr("State", ref state);
            Assert.Equal((1, "Completed"), (replies.childrenCount(), state));
            var group = new PDFAnnotationGroupNET(head);
            Assert.Equal("G1-a", group.getChild(0).id());
            var box = group.bBox();
            Assert.Equal((300.0, 100.0, 400.0, 200.0), (box.left, box.bottom, box.right, box.top));

            var ink = page.getAnnotation(4);
            Assert.Equal(2, ink.entityCount());
            var lines = ink.getEntity(0).geometry().path.Single().pts;
            Assert.Equal(new[] { (50.0, 250.0, 0), (100.0, 300.0, 0), (150.0, 250.0, 0) }, lines.Select(p => (Math.Round(p.x, 3), Math.Round(p.y, 3), p.type)));
            var curve = ink.getEntity(1).geometry().path.Single().pts;
            Assert.Equal(new[] { (50.0, 274.0, 0), (70.0, 290.0, 1), (130.0, 290.0, 1), (150.0, 274.0, 1) }, curve.Select(p => (Math.Round(p.x, 3), Math.Round(p.y, 3), p.type)));
            Assert.Equal(0, square.matrix().b);
        }

        [Fact]
        public void RendersPageAreaAndChosenAnnotations()
        {
            var page = _doc.loadPage(0);
            // Area from x -100 at scale 2: user (150, 125), inside the square, is pixel (500, 550).
            var area = new tpdfrectnet(-100, 0, 600, 400);
            using (var with = page.render(1400, 800, area, true))
            using (var without = page.render(1400, 800, area, false))
            {
                Assert.Equal(new Size(1400, 800), with.Size);
                Assert.False(Blank(with, new Rectangle(495, 545, 10, 10)));
                Assert.True(Blank(without, new Rectangle(495, 545, 10, 10)));
                Assert.False(Blank(without, new Rectangle(395, 281, 10, 10))); // page content at user (100, 257)
            }
            // The ink box at scale 2: the page content under it is pixels (80..120, 76..96).
            var ink = page.getAnnotation(4);
            using (var only = page.renderAnnotations(200, 100, new[] { "I1" }))
            using (var area2 = ink.render(200, 100, false))
            using (var square = page.getAnnotation(0).render(100, 50, true))
            using (var grp = new PDFAnnotationGroupNET(page.getAnnotation(2)).render(100, 100, true))
            {
                Assert.Equal((new Size(200, 100), new Size(100, 50), new Size(100, 100)), (only.Size, square.Size, grp.Size));
                Assert.False(Blank(only, new Rectangle(0, 0, 200, 100)));
                Assert.True(Blank(only, new Rectangle(85, 80, 30, 12)));
                Assert.False(Blank(area2, new Rectangle(85, 80, 30, 12)));
                Assert.False(Blank(square, new Rectangle(45, 20, 10, 10)));
            }
        }

        [Fact]
        public void RotatedPageRendersWholeWithItsMarkupInPlace()
        {
            // 1224 x 792 in user space, shown a quarter turn clockwise as 792 x 1224: user (x, y) is shown at (y, 1224 - x).
            var pdf = new PdfDocument();
            var sheet = pdf.AddPage();
            sheet.Width = XUnit.FromPoint(1224);
            sheet.Height = XUnit.FromPoint(792);
            using (var g = XGraphics.FromPdfPage(sheet))
            {
                g.DrawRectangle(XBrushes.Gray, 1184, 752, 40, 40); // user (1184..1224, 0..40), shown at the bottom left
            }
            sheet.Elements["/Rotate"] = new PdfInteger(90);
            sheet.Elements["/Annots"] = new PdfArray(pdf, Annot(pdf, "/Square", "S1", Nums(pdf, 100, 600, 200, 700), "/AP", Dict(pdf, false, "/N", Form(pdf, "0 0 0.9 rg 0 0 100 100 re f", 0, 0, 100, 100).Reference)).Reference);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            pdf.Save(path);
            using (var doc = new PDFDocumentNET())
            {
                Assert.True(doc.loadDocument(path));
                var page = doc.loadPage(0);
                var markup = page.getAnnotation(0);
                var box = markup.bBox();
                var pts = markup.getEntity(0).geometry().path.SelectMany(p => p.pts).ToList();
                Assert.Equal((600.0, 1024.0, 700.0, 1124.0), (box.left, box.bottom, box.right, box.top));
                Assert.Equal((600.0, 1024.0, 700.0, 1124.0), (pts.Min(p => p.x), pts.Min(p => p.y), pts.Max(p => p.x), pts.Max(p => p.y)));
                using (var image = page.Render(1, true))
                {
                    Assert.Equal(new Size(792, 1224), image.Size);
                    Assert.False(Blank(image, new Rectangle(640, 140, 20, 20))); // the markup: pixels (600..700, 100..200)
                    Assert.False(Blank(image, new Rectangle(10, 1194, 20, 20))); // the page content
                }
            }
            File.Delete(path);
        }

        [Fact]
        public void NotAPdfGivesAnEmptyDocument()
        {
            var bad = Path.GetTempFileName();
            File.WriteAllText(bad, "not a pdf");
            using (var doc = new PDFDocumentNET())
            {
                Assert.False(doc.loadDocument(bad));
                Assert.False(doc.loadDocument(bad + ".missing"));
                Assert.Equal(0, doc.pageCount());
                Assert.Null(doc.getRootDictionary());
                Assert.Null(doc.loadPage(0));
            }
            File.Delete(bad);
            var rect = JsonConvert.DeserializeObject<tpdfrectnet>(JsonConvert.SerializeObject(new tpdfrectnet(1, 2, 3, 4)));
            Assert.Equal((1.0, 2.0, 3.0, 4.0), (rect.left, rect.bottom, rect.right, rect.top));
        }
    }
}
