using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Daldevik.Utility.Extensions;
using RvtApiEx;
using RvtApiEx.Extension;

namespace Daldevik.Rvt.Core.Revit {
    /// <summary>
    /// Creates the system families a markup stands for in the active document. Each call runs in
    /// the transaction already open, or in one of its own (RunInTransaction). Types and systems are
    /// found by name, ignoring case; a missing one throws, and the callers report the exception.
    /// The new element takes the given phase when it has phases; a null phase leaves the default.
    /// </summary>
    public class RevitDraw {
        /// <summary>
        /// Height of a new wall, in feet.
        /// </summary>
        const double WallHeight = 10;

        /// <summary>
        /// One floor; each curve list is a boundary (the first the outer one), chained end to
        /// start and closed when its last end does not meet its first start.
        /// </summary>
        public void PlaceFloor(string type, List<List<Curve>> loops, Level level, ElementId phaseId) {
            var floorType = GetType<FloorType>(type);
            var profile = loops.Where(o => o.Any()).Select(o => ToLoop(o, true)).ToList();
            Run("Place floor", () => Floor.Create(RvtApi.Doc, profile, floorType.Id, level.Id), phaseId);
        }

        /// <summary>
        /// The kind tells apart types of the same name in the basic, curtain and stacked families.
        /// </summary>
        public void PlaceWall(string type, Curve curve, ElementId levelId, ElementId phaseId, WallKind kind) {
            var wallType = GetType<WallType>(type, o => o.Kind == kind);
            Run("Place wall", () => Wall.Create(RvtApi.Doc, curve, wallType.Id, levelId, WallHeight, 0, false, false), phaseId);
        }

        public void PlaceCableTray(string type, Curve curve, ElementId levelId, ElementId phaseId) {
            var trayType = GetType<CableTrayType>(type);
            Run("Place cable tray", () => CableTray.Create(RvtApi.Doc, trayType.Id, curve.GetEndPoint(0), curve.GetEndPoint(1), levelId), phaseId);
        }

        /// <summary>
        /// One railing along the whole path, chained end to start and left open.
        /// </summary>
        public void PlaceRailing(string type, List<Curve> path, ElementId levelId, ElementId phaseId) {
            var railingType = GetType<RailingType>(type);
            Run("Place railing", () => Railing.Create(RvtApi.Doc, ToLoop(path, false), railingType.Id, levelId), phaseId);
        }

        /// <summary>
        /// A straight duct along the curve at the offset above the nearest level, square of the
        /// given size (0 keeps the type's size). The offset and size are in the document's length
        /// unit. Given a connector, the duct starts there, joins it and takes its system;
        /// otherwise it starts a system of the named type. Returns the connector at the curve's
        /// end, which the next segment joins.
        /// </summary>
        public Connector PlaceDuct(string type, Curve curve, ElementId phaseId, string systemType, Connector previous, double offset, double size) {
            var ductType = GetType<DuctType>(type);
            var systemTypeId = previous == null ? GetType<MechanicalSystemType>(systemType).Id : null;
            var level = curve.GetEndPoint(0).GetLevel();
            var start = AtOffset(curve.GetEndPoint(0), level, offset);
            var end = AtOffset(curve.GetEndPoint(1), level, offset);
            var duct = Run("Place duct", () => {
                var d = previous == null
                    ? Duct.Create(RvtApi.Doc, systemTypeId, ductType.Id, IdOf(level), start, end)
                    : Duct.Create(RvtApi.Doc, ductType.Id, IdOf(level), previous, end);
                if (size > 0) {
                    d.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).Set(ToFeet(size));
                    d.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).Set(ToFeet(size));
                }
                return d;
            }, phaseId);
            return ConnectorAt(duct, end);
        }

        /// <summary>
        /// As PlaceDuct, for a conduit sized by its type.
        /// </summary>
        public Connector PlaceConduit(string type, Curve curve, ElementId phaseId, Connector previous, double offset) {
            var conduitType = GetType<ConduitType>(type);
            var level = curve.GetEndPoint(0).GetLevel();
            var start = previous?.Origin ?? AtOffset(curve.GetEndPoint(0), level, offset);
            var end = AtOffset(curve.GetEndPoint(1), level, offset);
            var conduit = Run("Place conduit", () => {
                var c = Conduit.Create(RvtApi.Doc, conduitType.Id, start, end, IdOf(level));
                if (previous != null)
                    ConnectorAt(c, start).ConnectTo(previous);
                return c;
            }, phaseId);
            return ConnectorAt(conduit, end);
        }

        /// <summary>
        /// As PlaceDuct, for a pipe sized by its type, in a piping system of the named type.
        /// </summary>
        public Connector PlacePipe(string type, Curve curve, ElementId phaseId, string systemType, Connector previous, double offset) {
            var pipeType = GetType<PipeType>(type);
            var systemTypeId = previous == null ? GetType<PipingSystemType>(systemType).Id : null;
            var level = curve.GetEndPoint(0).GetLevel();
            var start = AtOffset(curve.GetEndPoint(0), level, offset);
            var end = AtOffset(curve.GetEndPoint(1), level, offset);
            var pipe = Run("Place pipe", () => previous == null
                ? Pipe.Create(RvtApi.Doc, systemTypeId, pipeType.Id, IdOf(level), start, end)
                : Pipe.Create(RvtApi.Doc, pipeType.Id, IdOf(level), previous, end), phaseId);
            return ConnectorAt(pipe, end);
        }

        private static T Run<T>(string name, Func<T> create, ElementId phaseId) where T : Element {
            T element = null;
            RvtApi.RvtSys.RunInTransaction(name, t => {
                element = create();
                if (phaseId != null && phaseId != ElementId.InvalidElementId && element.HasPhases()) {
                    element.CreatedPhaseId = phaseId;
                }
                return true;
            });
            return element;
        }

        private static T GetType<T>(string name, Func<T, bool> test = null) where T : ElementType {
            return new FilteredElementCollector(RvtApi.Doc).OfClass(typeof(T)).Cast<T>()
                .FirstOrDefault(o => o.Name.EQ(name) && (test == null || test(o)))
                ?? throw new InvalidOperationException($"The type [ {name} ] couldn't be found.");
        }

        private static CurveLoop ToLoop(List<Curve> curves, bool closed) {
            var loop = curves.SortCurves();
            var first = loop.First().GetEndPoint(0);
            var last = loop.Last().GetEndPoint(1);
            if (closed && !last.IsAlmostEqualTo(first)) {
                loop.Append(Line.CreateBound(last, first));
            }
            return loop;
        }

        private static ElementId IdOf(Level level) {
            return level?.Id ?? ElementId.InvalidElementId;
        }

        private static XYZ AtOffset(XYZ point, Level level, double offset) {
            return new XYZ(point.X, point.Y, (level?.Elevation ?? 0) + ToFeet(offset));
        }

        /// <summary>
        /// A length in the document's unit (e.g. millimetres) in feet, Revit's internal unit.
        /// </summary>
        private static double ToFeet(double value) {
            return UnitFormatUtils.TryParse(RvtApi.Doc.GetUnits(), SpecTypeId.Length,
                value.ToString("0.##########", CultureInfo.InvariantCulture), out double feet) ? feet : value;
        }

        private static Connector ConnectorAt(MEPCurve curve, XYZ point) {
            return curve.ConnectorManager.Connectors.Cast<Connector>().OrderBy(o => o.Origin.DistanceTo(point)).First();
        }
    }
}
