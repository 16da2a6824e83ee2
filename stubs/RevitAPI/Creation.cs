// Stand-in for the Revit API (Autodesk.Revit.Creation): creation calls of a project or family document,
// adding family instances, detail curves and groups to it inside the open transaction.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class ItemFactoryBase
    {
        internal ItemFactoryBase(DB.Document document) { Owner = document; }

        internal DB.Document Owner { get; }

        /// <summary>A detail line owned by the view.</summary>
        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            if (view == null || view.Document != Owner)
                throw new ArgumentException("The view is not in this document.");
            if (view is View3D)
                throw new ArgumentException("Detail curves cannot be drawn in a 3D view.");
            if (geometryCurve == null || !geometryCurve.IsBound)
                throw new ArgumentException("The curve must be bound.");
            return Owner.AddNew(new DetailCurve { Name = "Detail Lines", OwnerViewId = view.Id, GeometryCurve = geometryCurve });
        }

        public Group NewGroup(ICollection<ElementId> elementIds)
        {
            if (elementIds.Any(id => Owner.GetElement(id) == null))
                throw new ArgumentException("An element is not in this document.");
            var group = new Group { Name = "Group " + (Owner.Elements.OfType<Group>().Count() + 1) };
            group.Members.AddRange(elementIds);
            return Owner.AddNew(group);
        }
    }

    public class Document : ItemFactoryBase
    {
        internal Document(DB.Document document) : base(document) { }

        /// <summary>A model instance at the location, on the level; the symbol must be active.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            Place(location, symbol, level?.Id ?? ElementId.InvalidElementId, ElementId.InvalidElementId);

        /// <summary>A view-specific instance (detail item, annotation) owned by the view.</summary>
        public FamilyInstance NewFamilyInstance(XYZ origin, FamilySymbol symbol, View specView) =>
            Place(origin, symbol, ElementId.InvalidElementId, specView?.Id ?? throw new ArgumentNullException(nameof(specView)));

        FamilyInstance Place(XYZ location, FamilySymbol symbol, ElementId levelId, ElementId viewId)
        {
            if (symbol == null || symbol.Document != Owner)
                throw new ArgumentException("The symbol is not in this document.");
            if (!symbol.IsActive)
                throw new ArgumentException("The symbol is not active.");
            return Owner.AddNew(new FamilyInstance { Symbol = symbol, Location = new LocationPoint(location), LevelId = levelId, OwnerViewId = viewId });
        }
    }

    public class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(DB.Document document) : base(document) { }
    }
}
