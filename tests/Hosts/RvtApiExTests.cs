using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Daldevik.Core.Mvvm.Models;
using RvtApiEx;
using RvtApiEx.Extension;
using RvtApiEx.Extention;
using Xunit;

namespace Daldevik.Tests.Hosts
{
    /// <summary>
    /// The Revit API extensions (RvtApiEx) on the Revit stand-in: ray tracing, flattening, solids of
    /// linked elements, parameter text and category collection (ViewEx.GetUiView, behind Zoom, names
    /// UI Automation types, which Mono lacks).
    /// </summary>
    public class RvtApiExTests
    {
        readonly UIApplication _ui;
        readonly Document _doc;

        public RvtApiExTests()
        {
            Globals.PlatformType = Platform.REVIT;
            _ui = new UIApplication(new Autodesk.Revit.ApplicationServices.Application("2024"));
            RvtApi.UiApp = _ui;
            _doc = _ui.OpenAndActivateDocument(Guid.NewGuid() + ".rvt").Document;
        }

        static Line L(double x0, double y0, double x1, double y1) => Line.CreateBound(new XYZ(x0, y0, 0), new XYZ(x1, y1, 0));

        [Fact]
        public void TraceWithDefaultOptions_HitsAnyElementOnTheRay()
        {
            RvtApi.UiDoc.ActiveView = _doc.Add(new View3D { Name = "{3D}" });
            var wall = _doc.Add(new Wall { Location = new LocationCurve(L(0, 0, 10, 0)) });

            var hit = new Filters.TraceOptions { Point = new XYZ(5, -5, 0), RayDirection = XYZ.BasisY }.TraceElement();

            Assert.Equal(wall.Id, hit?.GetReference().ElementId);
        }

        [Fact]
        public void FlattenedNurbSpline_IsTheCurveProjected()
        {
            var pts = new[] { new XYZ(0, 0, 1), new XYZ(1, 2, 2), new XYZ(2, -2, 3), new XYZ(3, 0, 4) };
            var spline = NurbSpline.CreateCurve(pts, new[] { 1.0, 2, 1, 1 });

            var flat = spline.Flatten();

            foreach (var t in new[] { 0.25, 0.5, 0.75 })
                Assert.True(spline.Evaluate(t, true).Flaten().IsAlmostEqualTo(flat.Evaluate(t, true)));
        }

        [Fact]
        public void SolidsOfALinkedElement_AreInHostCoordinates()
        {
            var linkPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rvt");
            File.WriteAllText(linkPath, "");
            try
            {
                var linkDoc = _ui.Application.OpenDocumentFile(linkPath);
                var box = linkDoc.Add(new Element());
                var square = CurveLoop.Create(new List<Curve> { L(0, 0, 1, 0), L(1, 0, 1, 1), L(1, 1, 0, 1), L(0, 1, 0, 0) });
                box.SetShape(new List<GeometryObject> { GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { square }, XYZ.BasisZ, 1) });
                _doc.Add(new RevitLinkInstance(linkDoc, Transform.CreateTranslation(new XYZ(100, 0, 0))));

                var xs = box.GetSolids(new Options()).Single().Edges.SelectMany(e => e.Tessellate()).Select(p => p.X).ToList();

                Assert.Equal(100, xs.Min(), 6);
                Assert.Equal(101, xs.Max(), 6);
            }
            finally
            {
                File.Delete(linkPath);
            }
        }

        [Fact]
        public void UnsetElementIdParameter_GivesItsIntegerText()
        {
            var wall = _doc.Add(new Wall { Location = new LocationCurve(L(0, 0, 10, 0)) });

            Assert.Equal("-1", wall.get_Parameter(BuiltInParameter.PHASE_CREATED).ParseParameter(_doc, false, false));
        }

        [Fact]
        public void CollectingWithoutAView_SearchesTheWholeDocument()
        {
            var wall = _doc.Add(new Wall { Location = new LocationCurve(L(0, 0, 10, 0)) });

            Assert.Equal(new Element[] { wall }, _doc.GetFromView(null, BuiltInCategory.OST_Walls));
        }
    }
}
