using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Daldevik.Acad.Core.ACAD;
using Daldevik.Acad.Core.API;
using Daldevik.Core.Mvvm.Models;
using Xunit;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AcadDatabase = Autodesk.AutoCAD.DatabaseServices.Database;

namespace Daldevik.Tests.Hosts
{
    /// <summary>
    /// AutoCAD jobs on the AutoCAD stand-in: a drawing with the layout "A101 - Ground Floor" is
    /// open and active. The stand-in's documents live for the whole process, so each test opens
    /// a drawing of its own and closes it.
    /// </summary>
    public class AcadHostTests : IDisposable
    {
        readonly AcadDatabase _db = new AcadDatabase(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dwg"));
        readonly ObjectId _layout;
        readonly Document _doc;

        public AcadHostTests()
        {
            Globals.PlatformType = Platform.ACAD;
            Settings.Instance = new Settings();
            ACADManager.Context = new SynchronizationContext();
            _layout = _db.CreateLayout("A101 - Ground Floor");
            _doc = AcadApp.DocumentManager.Open(_db);
        }

        public void Dispose() => _doc.CloseAndDiscard();

        [Fact]
        public void PageFindsItsLayoutByPartOfTheName()
        {
            var page = new PdfPage { Name = "A101" };

            Assert.Equal(_layout, page.GetLayoutId());
            Assert.Equal("A101 - Ground Floor", page.Title);
            Assert.Equal("A101", page.SheetNumber);
            Assert.Equal("Ground Floor", page.SheetName);
        }

        [Fact]
        public void LayoutMatch_ExactFirst_ThenLongestNameThePageHolds_NoneWithMatcherOff()
        {
            var short1 = _db.CreateLayout("A1");

            var exact = new PdfPage { Name = "A1" };
            Assert.Equal(short1, exact.GetLayoutId());
            Assert.Equal("A1", exact.Title);

            var longer = new PdfPage { Name = "A101 - Ground Floor (Rev B)" };
            Assert.Equal(_layout, longer.GetLayoutId());
            Assert.Equal("A101 - Ground Floor", longer.Title);

            Settings.Instance.PDFMatcher = false;
            var off = new PdfPage { Name = "A101" };
            Assert.False(off.GetLayoutId().IsValid);
            Assert.Null(off.Title);
            Assert.Equal(_layout, new PdfPage { Name = "A101 - Ground Floor" }.GetLayoutId());
        }

        [Fact]
        public void SheetAvailability_LooksInEveryOpenDrawing()
        {
            var other = AcadApp.DocumentManager.Open(new AcadDatabase(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dwg")));
            try
            {
                var page = new PdfPage { Name = "A101" };
                Assert.True(page.Platform_CheckSheetAvailability());
                Assert.False(page.IsMissingSheet);
                Assert.Equal(_layout, page.LayoutId);

                var unknown = new PdfPage { Name = "Z999" };
                Assert.False(unknown.Platform_CheckSheetAvailability());
                Assert.True(unknown.IsMissingSheet);
            }
            finally
            {
                other.CloseAndDiscard();
            }
        }

        [Fact]
        public void CopySheetTitle_EmptyInModel_LayoutNameOnASheet()
        {
            var manager = new ACADManager();
            Assert.Equal("", manager.CopyCurrentViewSheetName());

            LayoutManager.Current.SetCurrentLayoutId(_layout);
            Assert.Equal("A101 - Ground Floor", manager.CopyCurrentViewSheetName());
        }

        /// <summary>
        /// ACADManager.Draw cannot start under Mono: it reads IssueModelView, whose base ModelView has a
        /// FrameworkElement field. So the markup transient is made and added as Draw makes and adds it.
        /// </summary>
        [Fact]
        public void MarkupTransient_DrawsTheMarkupImageAtItsOrigin_TransparentOnlyWhenAsked()
        {
            using (var bitmap = new Bitmap(40, 20))
            {
                bitmap.SetPixel(0, 0, Color.Red);
                var markup = new AcadDaldevikTransient(new Point3d(110, 60, 0), new Vector3d(80, 0, 0), new Vector3d(0, -40, 0), bitmap);
                markup.IsTransparent = true;

                var tm = TransientManager.CurrentTransientManager;
                Assert.True(tm.AddTransient(markup, TransientDrawingMode.DirectTopmost, 0, new IntegerCollection()));

                var drawn = Assert.Single(tm.Drawn(markup).Geometry.Images);
                Assert.Equal(new Point3d(110, 60, 0), drawn.Position);
                Assert.Equal(new Vector3d(80, 0, 0), drawn.U);
                Assert.Equal(new Vector3d(0, -40, 0), drawn.V);
                Assert.Equal(TransparencyMode.Transparency8Bit, drawn.TransparencyMode);
                Assert.Equal(40u, drawn.Image.Width);
                Assert.Equal(20u, drawn.Image.Height);
                Assert.Equal(Color.Red.ToArgb(), Marshal.ReadInt32(drawn.Image.ImageData));

                markup.IsTransparent = false;
                tm.UpdateTransient(markup, new IntegerCollection());
                Assert.Equal(TransparencyMode.TransparencyOff, Assert.Single(tm.Drawn(markup).Geometry.Images).TransparencyMode);
            }
        }
    }
}
