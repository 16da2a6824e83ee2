// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture, .Mechanical, .Plumbing, .Electrical, .Structure):
// rooms, spaces, railings, ducts, pipes, conduits and cable trays, with the creation calls that add them.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element { }

    public class RailingType : ElementType
    {
        public RailingType() { FamilyName = "Railing"; }
    }

    public class Railing : Element
    {
        readonly List<Curve> _path = new List<Curve>();

        public Railing() { Category = Category.GetCategory(null, BuiltInCategory.OST_StairsRailing); }

        public override bool HasPhases() => true;
        public IList<Curve> GetPath() => _path.ToList();

        /// <summary>A railing along a continuous path of curves, on the level.</summary>
        public static Railing Create(Document document, CurveLoop curveLoop, ElementId railingTypeId, ElementId baseLevelId)
        {
            if (!(document.GetElement(railingTypeId) is RailingType))
                throw new ArgumentException("railingTypeId is not a railing type.");
            if (!(document.GetElement(baseLevelId) is Level))
                throw new ArgumentException("baseLevelId is not a level.");
            var curves = curveLoop.ToList();
            if (curves.Count == 0 || curves.Skip(1).Where((c, i) => !c.GetEndPoint(0).IsAlmostEqualTo(curves[i].GetEndPoint(1), 1e-6)).Any())
                throw new ArgumentException("The railing path must be continuous.");
            var railing = new Railing { LevelId = baseLevelId };
            railing._path.AddRange(curves);
            railing.ChangeTypeId(railingTypeId);
            return document.AddNew(railing);
        }

        internal override IEnumerable<XYZ> Points() => base.Points().Concat(_path.SelectMany(c => c.Tessellate()));
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : Element { }

    public class DuctType : MEPCurveType { }

    public class MechanicalSystemType : MEPSystemType { }

    public class Duct : MEPCurve
    {
        public Duct() { Category = Category.GetCategory(null, BuiltInCategory.OST_DuctCurves); }

        public static Duct Create(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint) =>
            Place(document, new Duct(), ductTypeId, levelId, startPoint, endPoint, systemTypeId, null);

        /// <summary>A duct from the connector to the end point, joined to it and in its system.</summary>
        public static Duct Create(Document document, ElementId ductTypeId, ElementId levelId, Connector startConnector, XYZ endPoint) =>
            Place(document, new Duct(), ductTypeId, levelId, startConnector.Origin, endPoint, null, startConnector);
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class PipeType : MEPCurveType { }

    public class PipingSystemType : MEPSystemType { }

    public class Pipe : MEPCurve
    {
        public Pipe() { Category = Category.GetCategory(null, BuiltInCategory.OST_PipeCurves); }

        public static Pipe Create(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint) =>
            Place(document, new Pipe(), pipeTypeId, levelId, startPoint, endPoint, systemTypeId, null);

        public static Pipe Create(Document document, ElementId pipeTypeId, ElementId levelId, Connector startConnector, XYZ endPoint) =>
            Place(document, new Pipe(), pipeTypeId, levelId, startConnector.Origin, endPoint, null, startConnector);
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class ConduitType : MEPCurveType { }

    public class CableTrayType : MEPCurveType { }

    public class Conduit : MEPCurve
    {
        public Conduit() { Category = Category.GetCategory(null, BuiltInCategory.OST_Conduit); }

        public static Conduit Create(Document document, ElementId conduitType, XYZ startPoint, XYZ endPoint, ElementId levelId) =>
            Place(document, new Conduit(), conduitType, levelId, startPoint, endPoint, null, null);
    }

    public class CableTray : MEPCurve
    {
        public CableTray() { Category = Category.GetCategory(null, BuiltInCategory.OST_CableTray); }

        public static CableTray Create(Document document, ElementId cableTrayType, XYZ startPoint, XYZ endPoint, ElementId levelId) =>
            Place(document, new CableTray(), cableTrayType, levelId, startPoint, endPoint, null, null);
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}
