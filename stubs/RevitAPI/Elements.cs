// Stand-in for the Revit API (Autodesk.Revit.DB element model): ids, categories, parameters, elements and their
// locations, types, families and instances, views and sheets, annotations, walls, floors and MEP curves.
// Elements have public constructors and Document.Add so a host can build a model; creation calls check transactions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId : IComparable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory id) { IntegerValue = (int)id; }
        public ElementId(BuiltInParameter id) { IntegerValue = (int)id; }

        public int IntegerValue { get; }

        public static ElementId InvalidElementId => new ElementId(-1);

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : !(b is null) && a.IntegerValue == b.IntegerValue;
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override bool Equals(object obj) => obj is ElementId o && o.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);
        public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);
    }

    public class Category
    {
        static readonly Dictionary<BuiltInCategory, Category> s_categories = new Dictionary<BuiltInCategory, Category>();

        Category(BuiltInCategory bic)
        {
            BuiltInCategory = bic;
            Id = new ElementId(bic);
            Name = bic.ToString().Replace("OST_", "");
        }

        public ElementId Id { get; }
        public string Name { get; }
        public BuiltInCategory BuiltInCategory { get; }

        /// <summary>One category object per built-in category, shared by all documents.</summary>
        public static Category GetCategory(Document document, BuiltInCategory categoryId)
        {
            lock (s_categories)
            {
                if (!s_categories.TryGetValue(categoryId, out var c))
                    s_categories[categoryId] = c = new Category(categoryId);
                return c;
            }
        }
    }

    /// <summary>A parameter reads and writes its value through the owner (stored or derived from a property).</summary>
    public class Parameter
    {
        static readonly BuiltInParameter[] s_lengths =
        {
            BuiltInParameter.TEXT_SIZE, BuiltInParameter.LINE_OFFSET_DIR_PARAM, BuiltInParameter.RBS_OFFSET_PARAM,
            BuiltInParameter.RBS_CURVE_WIDTH_PARAM, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM,
            BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM
        };

        readonly BuiltInParameter _id;
        readonly Func<object> _get;
        readonly Action<object> _set;

        internal Parameter(Element element, BuiltInParameter id, StorageType storageType, Func<object> get, Action<object> set)
        {
            Element = element;
            _id = id;
            StorageType = storageType;
            _get = get;
            _set = set;
        }

        public Element Element { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly => _set == null;

        public double AsDouble() => StorageType == StorageType.Double ? Convert.ToDouble(_get() ?? 0.0, CultureInfo.InvariantCulture) : 0;
        public int AsInteger() => StorageType == StorageType.Integer ? Convert.ToInt32(_get() ?? 0, CultureInfo.InvariantCulture) : 0;
        public string AsString() => StorageType == StorageType.String ? _get() as string : null;
        public ElementId AsElementId() => StorageType == StorageType.ElementId ? _get() as ElementId ?? ElementId.InvalidElementId : ElementId.InvalidElementId;

        /// <summary>The value as the user sees it: lengths in the document's units, ids as the name of the element.</summary>
        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Integer:
                    return AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.Double:
                    var spec = s_lengths.Contains(_id) ? SpecTypeId.Length : SpecTypeId.Number;
                    return UnitFormatUtils.Format(Element?.Document?.GetUnits() ?? new Units(UnitSystem.Metric), spec, AsDouble(), false);
                case StorageType.String:
                    return AsString();
                case StorageType.ElementId:
                    var target = Element?.Document?.GetElement(AsElementId());
                    if (target == null)
                        return string.Empty;
                    if (_id == BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM && target is ElementType t && !string.IsNullOrEmpty(t.FamilyName))
                        return t.FamilyName + ": " + t.Name;
                    return target.Name;
            }
            return null;
        }

        public bool Set(int value) => Put(StorageType.Integer, value);
        public bool Set(double value) => Put(StorageType.Double, value);
        public bool Set(string value) => Put(StorageType.String, value);
        public bool Set(ElementId value) => Put(StorageType.ElementId, value);

        bool Put(StorageType type, object value)
        {
            if (IsReadOnly)
                throw new InvalidOperationException("The parameter is read-only.");
            if (type != StorageType)
                return false;
            _set(value);
            return true;
        }
    }

    public class Element
    {
        readonly Dictionary<BuiltInParameter, Parameter> _parameters = new Dictionary<BuiltInParameter, Parameter>();
        List<GeometryObject> _shape;
        ElementId _typeId = ElementId.InvalidElementId;
        Category _category;
        string _name;

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        /// <summary>The element's own name; without one, the name of its type.</summary>
        public virtual string Name { get => _name ?? TypeElement?.Name ?? string.Empty; set => _name = value; }
        public virtual Category Category { get => _category; set => _category = value; }
        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
        public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public ElementId CreatedPhaseId { get; set; } = ElementId.InvalidElementId;
        public Location Location { get; set; }

        internal ElementType TypeElement => Document?.GetElement(GetTypeId()) as ElementType;

        public virtual ElementId GetTypeId() => _typeId;

        public virtual ElementId ChangeTypeId(ElementId typeId)
        {
            _typeId = typeId;
            return Id;
        }

        /// <summary>Placed model elements have phases; types, views and view-specific elements do not.</summary>
        public virtual bool HasPhases() => Location != null && !ViewSpecific;

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            _parameters.TryGetValue(parameterId, out var p) ? p : Builtin(parameterId);

        /// <summary>Stand-in hook: adds (or replaces) a stored parameter; the storage type follows the value's type.</summary>
        public Parameter AddParameter(BuiltInParameter parameterId, object value)
        {
            var type = value is int || value is bool ? StorageType.Integer
                : value is double || value is float ? StorageType.Double
                : value is ElementId ? StorageType.ElementId : StorageType.String;
            object stored = value is bool b ? (b ? 1 : 0) : value is float f ? (double)f : value;
            var p = Live(parameterId, type, () => stored, v => stored = v);
            _parameters[parameterId] = p;
            return p;
        }

        /// <summary>Parameters every element of a class has, read from its properties.</summary>
        internal virtual Parameter Builtin(BuiltInParameter id)
        {
            if (id == BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM && GetTypeId() != ElementId.InvalidElementId)
                return Live(id, StorageType.ElementId, () => GetTypeId(), v => ChangeTypeId((ElementId)v));
            if (id == BuiltInParameter.PHASE_CREATED && HasPhases())
                return Live(id, StorageType.ElementId, () => CreatedPhaseId, v => CreatedPhaseId = (ElementId)v);
            return null;
        }

        internal Parameter Live(BuiltInParameter id, StorageType type, Func<object> get, Action<object> set = null) =>
            new Parameter(this, id, type, get, set);

        /// <summary>Stand-in hook: the element's own geometry (solids, curves), as a DirectShape holds it.</summary>
        public void SetShape(IList<GeometryObject> shape) => _shape = shape.ToList();

        internal virtual IEnumerable<GeometryObject> Shape() => _shape ?? Enumerable.Empty<GeometryObject>();

        internal virtual IEnumerable<XYZ> Points() =>
            Shape().SelectMany(o => o.Points()).Concat((Location as LocationCurve)?.Curve.Points() ?? Enumerable.Empty<XYZ>());

        /// <summary>The box around the element's geometry and location curve (the same in every view), or null.</summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view) => BoundingBoxXYZ.Of(Points());

        public GeometryElement get_Geometry(Options options)
        {
            var objects = Shape().ToList();
            return objects.Count == 0 ? null : new GeometryElement(objects);
        }
    }

    public abstract class Location
    {
        public abstract bool Move(XYZ translation);
        public abstract bool Rotate(Line axis, double angle);
    }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) { Point = point; }

        public XYZ Point { get; set; }
        /// <summary>Rotation about the vertical axis, in radians.</summary>
        public double Rotation { get; set; }

        public override bool Move(XYZ translation)
        {
            Point += translation;
            return true;
        }

        public override bool Rotate(Line axis, double angle)
        {
            Point = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin).OfPoint(Point);
            if (axis.Direction.CrossProduct(XYZ.BasisZ).IsZeroLength())
                Rotation += angle * Math.Sign(axis.Direction.Z);
            return true;
        }
    }

    public class LocationCurve : Location
    {
        public LocationCurve(Curve curve) { Curve = curve; }

        public Curve Curve { get; set; }

        public override bool Move(XYZ translation)
        {
            Curve = Curve.CreateTransformed(Transform.CreateTranslation(translation));
            return true;
        }

        public override bool Rotate(Line axis, double angle)
        {
            Curve = Curve.CreateTransformed(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
            return true;
        }
    }

    public class ElementType : Element
    {
        string _familyName;

        /// <summary>The (system or loadable) family name shown before the type name, e.g. "Basic Wall".</summary>
        public virtual string FamilyName { get => _familyName ?? string.Empty; set => _familyName = value; }

        public override bool HasPhases() => false;
    }

    public class HostObjAttributes : ElementType { }

    public class WallType : HostObjAttributes
    {
        public WallKind Kind { get; set; } = WallKind.Basic;

        public override string FamilyName
        {
            get => !string.IsNullOrEmpty(base.FamilyName) ? base.FamilyName
                : Kind == WallKind.Curtain ? "Curtain Wall" : Kind == WallKind.Stacked ? "Stacked Wall" : "Basic Wall";
            set => base.FamilyName = value;
        }
    }

    public class FloorType : HostObjAttributes
    {
        public FloorType() { FamilyName = "Floor"; }
    }

    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; set; }
    }

    /// <summary>A text type; new types start with Revit's default text settings (Arial, 3/32").</summary>
    public class TextElementType : ElementType
    {
        public TextElementType()
        {
            AddParameter(BuiltInParameter.TEXT_FONT, "Arial");
            AddParameter(BuiltInParameter.TEXT_SIZE, 3 / 32.0 / 12);
            AddParameter(BuiltInParameter.TEXT_STYLE_BOLD, 0);
            AddParameter(BuiltInParameter.TEXT_STYLE_ITALIC, 0);
            AddParameter(BuiltInParameter.TEXT_STYLE_UNDERLINE, 0);
            AddParameter(BuiltInParameter.TEXT_WIDTH_SCALE, 1.0);
        }
    }

    public class TextNoteType : TextElementType
    {
        public TextNoteType() { FamilyName = "Text"; }
    }

    public class MEPCurveType : ElementType { }

    public class MEPSystemType : ElementType { }

    public class Family : Element
    {
        public Family() { AddParameter(BuiltInParameter.FAMILY_HOSTING_BEHAVIOR, 0); }

        public bool IsInPlace { get; set; }
        public Category FamilyCategory { get; set; }
        /// <summary>The family's definition, opened by Document.EditFamily.</summary>
        internal Document Definition { get; set; }

        public override bool HasPhases() => false;

        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document?.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id)
                ?? Enumerable.Empty<ElementId>());
    }

    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Family family) { Family = family; }

        public Family Family { get; }
        public bool IsActive { get; private set; }

        public override string FamilyName { get => Family?.Name ?? base.FamilyName; set => base.FamilyName = value; }
        public override Category Category { get => base.Category ?? Family?.FamilyCategory; set => base.Category = value; }

        public void Activate()
        {
            Document?.CheckModifiable();
            IsActive = true;
        }
    }

    public class Instance : Element
    {
        public virtual Transform GetTotalTransform() => Transform.Identity;
    }

    public class FamilyInstance : Instance
    {
        public FamilySymbol Symbol { get; set; }

        public override ElementId GetTypeId() => Symbol?.Id ?? ElementId.InvalidElementId;

        public override ElementId ChangeTypeId(ElementId typeId)
        {
            Symbol = Document?.GetElement(typeId) as FamilySymbol ?? throw new ArgumentException("typeId is not a family symbol.");
            return Id;
        }

        public override Category Category { get => base.Category ?? Symbol?.Category; set => base.Category = value; }

        /// <summary>Placement point and rotation about Z.</summary>
        public override Transform GetTotalTransform()
        {
            if (!(Location is LocationPoint lp))
                return Transform.Identity;
            var t = Transform.CreateRotation(XYZ.BasisZ, lp.Rotation);
            t.Origin = lp.Point;
            return t;
        }

        internal override IEnumerable<GeometryObject> Shape()
        {
            var symbol = Symbol?.Shape().ToList();
            if (symbol == null || symbol.Count == 0)
                return base.Shape();
            return base.Shape().Concat(new[] { new GeometryInstance(new GeometryElement(symbol), GetTotalTransform()) });
        }
    }

    public class RevitLinkInstance : Instance
    {
        readonly Document _link;
        readonly Transform _transform;

        /// <summary>Stand-in constructor: a link to another open document placed by a transform.</summary>
        public RevitLinkInstance(Document linkDocument, Transform transform)
        {
            _link = linkDocument;
            _transform = transform ?? Transform.Identity;
        }

        public Document GetLinkDocument() => _link;
        public override Transform GetTotalTransform() => new Transform(_transform);
    }

    public class OverrideGraphicSettings
    {
        public ViewDetailLevel DetailLevel { get; private set; } = ViewDetailLevel.Undefined;

        public OverrideGraphicSettings SetDetailLevel(ViewDetailLevel detailLevel)
        {
            DetailLevel = detailLevel;
            return this;
        }
    }

    public class View : Element
    {
        readonly Dictionary<int, OverrideGraphicSettings> _overrides = new Dictionary<int, OverrideGraphicSettings>();
        readonly HashSet<int> _hidden = new HashSet<int>();

        public View() { Category = Category.GetCategory(null, BuiltInCategory.OST_Views); }

        public ViewType ViewType { get; set; } = ViewType.Undefined;
        public int Scale { get; set; } = 1;
        public XYZ Origin { get; set; } = XYZ.Zero;
        /// <summary>Points from the view towards the viewer.</summary>
        public XYZ ViewDirection { get; set; } = XYZ.BasisZ;
        public XYZ RightDirection { get; set; } = XYZ.BasisX;
        public XYZ UpDirection { get; set; } = XYZ.BasisY;
        /// <summary>The view's extent in its own coordinates; Transform maps them to the model.</summary>
        public BoundingBoxXYZ CropBox { get; set; } = new BoundingBoxXYZ();
        public bool CropBoxActive { get; set; }
        public bool IsTemplate { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Coarse;
        public Level GenLevel => Document?.GetElement(LevelId) as Level;

        /// <summary>The crop box on paper: its view coordinates divided by the scale.</summary>
        public BoundingBoxUV Outline =>
            new BoundingBoxUV(CropBox.Min.X / Scale, CropBox.Min.Y / Scale, CropBox.Max.X / Scale, CropBox.Max.Y / Scale);

        public OverrideGraphicSettings GetCategoryOverrides(ElementId categoryId) =>
            _overrides.TryGetValue(categoryId.IntegerValue, out var o) ? o : new OverrideGraphicSettings();

        public void SetCategoryOverrides(ElementId categoryId, OverrideGraphicSettings overrideGraphicSettings) =>
            _overrides[categoryId.IntegerValue] = overrideGraphicSettings;

        public bool GetCategoryHidden(ElementId categoryId) => _hidden.Contains(categoryId.IntegerValue);

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            if (hide)
                _hidden.Add(categoryId.IntegerValue);
            else
                _hidden.Remove(categoryId.IntegerValue);
        }

        public override bool HasPhases() => false;

        /// <summary>A view's box is its crop box, with the crop transform.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view) =>
            new BoundingBoxXYZ { Min = CropBox.Min, Max = CropBox.Max, Transform = new Transform(CropBox.Transform) };

        internal override Parameter Builtin(BuiltInParameter id)
        {
            if (id == BuiltInParameter.VIEW_SCALE)
                return Live(id, StorageType.Integer, () => Scale, v => Scale = (int)v);
            if (id == BuiltInParameter.VIEW_PHASE)
                return Live(id, StorageType.ElementId, () => Document?.Elements.OfType<Phase>().LastOrDefault()?.Id ?? ElementId.InvalidElementId,
                    v => AddParameter(id, v));
            return base.Builtin(id);
        }
    }

    public class ViewPlan : View
    {
        public ViewPlan() { ViewType = ViewType.FloorPlan; }

        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            var level = document.GetElement(levelId) as Level ?? throw new ArgumentException("levelId is not a level.");
            var type = document.GetElement(viewFamilyTypeId) as ViewFamilyType ?? throw new ArgumentException("viewFamilyTypeId is not a view family type.");
            var plan = new ViewPlan { Name = level.Name, LevelId = levelId, Origin = new XYZ(0, 0, level.Elevation) };
            if (type.ViewFamily == ViewFamily.CeilingPlan)
                plan.ViewType = ViewType.CeilingPlan;
            plan.ChangeTypeId(viewFamilyTypeId);
            return document.AddNew(plan);
        }
    }

    public class View3D : View
    {
        public View3D()
        {
            ViewType = ViewType.ThreeD;
            ViewDirection = new XYZ(1, -1, 1).Normalize();
            RightDirection = new XYZ(1, 1, 0).Normalize();
            UpDirection = new XYZ(-1, 1, 2).Normalize();
        }

        public bool IsLocked { get; set; }
        public bool IsPerspective { get; set; }
        public bool IsSectionBoxActive { get; set; }

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType type) || type.ViewFamily != ViewFamily.ThreeDimensional)
                throw new ArgumentException("viewFamilyTypeId is not a three-dimensional view family type.");
            var view = new View3D { Name = "3D View " + (document.Elements.OfType<View3D>().Count() + 1) };
            view.ChangeTypeId(viewFamilyTypeId);
            return document.AddNew(view);
        }
    }

    public class ViewSheet : View
    {
        public ViewSheet()
        {
            ViewType = ViewType.DrawingSheet;
            Category = Category.GetCategory(null, BuiltInCategory.OST_Sheets);
        }

        public string SheetNumber { get; set; } = string.Empty;

        public ICollection<ElementId> GetAllViewports() =>
            Document?.Elements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.Id).ToList() ?? new List<ElementId>();

        /// <summary>A new sheet with the next free number and, when a type is given, a title block at the origin.</summary>
        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            var symbol = titleBlockTypeId == ElementId.InvalidElementId ? null
                : document.GetElement(titleBlockTypeId) as FamilySymbol ?? throw new ArgumentException("titleBlockTypeId is not a family symbol.");
            var numbers = new HashSet<string>(document.Elements.OfType<ViewSheet>().Select(s => s.SheetNumber));
            int n = numbers.Count + 1;
            while (numbers.Contains(n.ToString(CultureInfo.InvariantCulture)))
                n++;
            var sheet = document.AddNew(new ViewSheet { Name = "Unnamed", SheetNumber = n.ToString(CultureInfo.InvariantCulture) });
            if (symbol != null)
                document.AddNew(new FamilyInstance { Symbol = symbol, Location = new LocationPoint(XYZ.Zero), OwnerViewId = sheet.Id });
            return sheet;
        }

        internal override Parameter Builtin(BuiltInParameter id)
        {
            if (id == BuiltInParameter.SHEET_NUMBER)
                return Live(id, StorageType.String, () => SheetNumber, v => SheetNumber = (string)v);
            if (id == BuiltInParameter.SHEET_NAME)
                return Live(id, StorageType.String, () => Name, v => Name = (string)v);
            return base.Builtin(id);
        }
    }

    /// <summary>A view placed on a sheet; its box is the view's outline centred on the placement point.</summary>
    public class Viewport : Element
    {
        XYZ _center = XYZ.Zero;

        public Viewport() { Category = Category.GetCategory(null, BuiltInCategory.OST_Viewports); }

        public ElementId SheetId => OwnerViewId;
        public ElementId ViewId { get; set; } = ElementId.InvalidElementId;

        public Outline GetBoxOutline()
        {
            var o = (Document?.GetElement(ViewId) as View)?.Outline ?? new BoundingBoxUV();
            var half = new XYZ((o.Max.U - o.Min.U) / 2, (o.Max.V - o.Min.V) / 2, 0);
            return new Outline(_center - half, _center + half);
        }

        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            var o = GetBoxOutline();
            return new BoundingBoxXYZ { Min = o.MinimumPoint, Max = o.MaximumPoint };
        }

        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            if (!(document.GetElement(viewSheetId) is ViewSheet))
                throw new ArgumentException("viewSheetId is not a sheet.");
            if (!(document.GetElement(viewId) is View view) || view is ViewSheet)
                throw new ArgumentException("viewId is not a view that can be placed on a sheet.");
            if (document.Elements.OfType<Viewport>().Any(v => v.ViewId == viewId))
                throw new ArgumentException("The view is already placed on a sheet.");
            return document.AddNew(new Viewport { OwnerViewId = viewSheetId, ViewId = viewId, _center = point });
        }
    }

    public class Level : Element
    {
        public Level() { Category = Category.GetCategory(null, BuiltInCategory.OST_Levels); }

        public double Elevation { get; set; }

        public static Level Create(Document document, double elevation) =>
            document.AddNew(new Level { Elevation = elevation, Name = "Level " + (document.Elements.OfType<Level>().Count() + 1) });
    }

    public class Phase : Element { }

    public class Material : Element { }

    public class GraphicsStyle : Element { }

    public class ImageInstance : Element
    {
        public ImageInstance() { Category = Category.GetCategory(null, BuiltInCategory.OST_RasterImages); }
    }

    public class Group : Element
    {
        internal readonly List<ElementId> Members = new List<ElementId>();

        public IList<ElementId> GetMemberIds() => Members.ToList();

        internal override IEnumerable<XYZ> Points() =>
            base.Points().Concat(Members.Select(id => Document?.GetElement(id)).Where(e => e != null).SelectMany(e => e.Points()));
    }

    public class CurveElement : Element
    {
        public CurveElement() { Category = Category.GetCategory(null, BuiltInCategory.OST_Lines); }

        public Curve GeometryCurve { get => (Location as LocationCurve)?.Curve; set => Location = new LocationCurve(value); }
        /// <summary>The line style (a GraphicsStyle).</summary>
        public Element LineStyle { get; set; }

        internal override IEnumerable<GeometryObject> Shape() =>
            GeometryCurve == null ? base.Shape() : base.Shape().Concat(new[] { GeometryCurve });
    }

    public class DetailCurve : CurveElement { }

    public class TextElement : Element
    {
        public TextElement() { Category = Category.GetCategory(null, BuiltInCategory.OST_TextNotes); }

        public string Text { get; set; } = string.Empty;
        /// <summary>The anchor point; which corner it is follows the alignments.</summary>
        public XYZ Coord { get; set; } = XYZ.Zero;
        /// <summary>The text box width on paper.</summary>
        public double Width { get; set; }
        public HorizontalTextAlignment HorizontalAlignment { get; set; } = HorizontalTextAlignment.Left;
        public VerticalTextAlignment VerticalAlignment { get; set; } = VerticalTextAlignment.Top;
        /// <summary>The text type.</summary>
        public Element Symbol => Document?.GetElement(GetTypeId());

        /// <summary>The text box: width by lines times text size, scaled by the owner view's scale.</summary>
        internal override IEnumerable<XYZ> Points()
        {
            double s = (Document?.GetElement(OwnerViewId) as View)?.Scale ?? 1;
            double size = Symbol?.get_Parameter(BuiltInParameter.TEXT_SIZE)?.AsDouble() ?? 0;
            double w = Width * s, h = Text.Split('\r', '\n').Length * size * s;
            double x0 = HorizontalAlignment == HorizontalTextAlignment.Left ? Coord.X
                : HorizontalAlignment == HorizontalTextAlignment.Right ? Coord.X - w : Coord.X - w / 2;
            double y1 = VerticalAlignment == VerticalTextAlignment.Top ? Coord.Y
                : VerticalAlignment == VerticalTextAlignment.Bottom ? Coord.Y + h : Coord.Y + h / 2;
            return base.Points().Concat(new[] { new XYZ(x0, y1 - h, Coord.Z), new XYZ(x0 + w, y1, Coord.Z) });
        }
    }

    public class TextNote : TextElement
    {
        public static TextNote Create(Document document, ElementId viewId, XYZ position, double width, string text, ElementId typeId)
        {
            if (!(document.GetElement(viewId) is View))
                throw new ArgumentException("viewId is not a view.");
            if (!(document.GetElement(typeId) is TextNoteType))
                throw new ArgumentException("typeId is not a text note type.");
            if (string.IsNullOrEmpty(text))
                throw new ArgumentException("The text is empty.");
            var note = new TextNote { OwnerViewId = viewId, Coord = position, Width = width, Text = text };
            note.ChangeTypeId(typeId);
            return document.AddNew(note);
        }
    }

    public class Wall : Element
    {
        double _height;

        public Wall() { Category = Category.GetCategory(null, BuiltInCategory.OST_Walls); }

        public WallType WallType => TypeElement as WallType;
        public bool Flipped { get; private set; }

        /// <summary>A wall along the curve, its base at the level plus the offset.</summary>
        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            if (!(document.GetElement(wallTypeId) is WallType))
                throw new ArgumentException("wallTypeId is not a wall type.");
            var level = document.GetElement(levelId) as Level ?? throw new ArgumentException("levelId is not a level.");
            if (height <= 0)
                throw new ArgumentException("The height must be positive.");
            double dz = level.Elevation + offset - curve.GetEndPoint(0).Z;
            var wall = new Wall { LevelId = levelId, _height = height, Flipped = flip };
            wall.Location = new LocationCurve(curve.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, dz))));
            wall.ChangeTypeId(wallTypeId);
            return document.AddNew(wall);
        }

        internal override IEnumerable<XYZ> Points()
        {
            var pts = base.Points().ToList();
            return pts.Concat(pts.Select(p => p + XYZ.BasisZ * _height));
        }
    }

    public class Floor : Element
    {
        readonly List<CurveLoop> _profile = new List<CurveLoop>();

        public Floor() { Category = Category.GetCategory(null, BuiltInCategory.OST_Floors); }

        public FloorType FloorType => TypeElement as FloorType;
        public override bool HasPhases() => true;

        /// <summary>A floor on the level bounded by closed loops (the first is the outer one).</summary>
        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId)
        {
            if (!(document.GetElement(floorTypeId) is FloorType))
                throw new ArgumentException("floorTypeId is not a floor type.");
            if (!(document.GetElement(levelId) is Level))
                throw new ArgumentException("levelId is not a level.");
            if (profile.Count == 0 || profile.Any(l => l.NumberOfCurves() == 0
                    || !l.Last().GetEndPoint(1).IsAlmostEqualTo(l.First().GetEndPoint(0), 1e-6)))
                throw new ArgumentException("The profile must be closed curve loops.");
            var floor = new Floor { LevelId = levelId };
            floor._profile.AddRange(profile);
            floor.ChangeTypeId(floorTypeId);
            return document.AddNew(floor);
        }

        internal override IEnumerable<XYZ> Points() => base.Points().Concat(_profile.SelectMany(l => l).SelectMany(c => c.Tessellate()));
    }

    public class MEPSystem : Element { }

    /// <summary>Duct, pipe, conduit or cable tray: a straight run with a connector at each end.</summary>
    public class MEPCurve : Element
    {
        public MEPCurve() { ConnectorManager = new ConnectorManager(this); }

        public MEPSystem MEPSystem { get; internal set; }
        public ConnectorManager ConnectorManager { get; }
        public Level ReferenceLevel => Document?.GetElement(LevelId) as Level;
        public double Diameter { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        internal override Parameter Builtin(BuiltInParameter id)
        {
            switch (id)
            {
                case BuiltInParameter.RBS_CURVE_WIDTH_PARAM:
                    return Live(id, StorageType.Double, () => Width, v => Width = (double)v);
                case BuiltInParameter.RBS_CURVE_HEIGHT_PARAM:
                    return Live(id, StorageType.Double, () => Height, v => Height = (double)v);
                case BuiltInParameter.RBS_PIPE_DIAMETER_PARAM:
                case BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM:
                    return Live(id, StorageType.Double, () => Diameter, v => Diameter = (double)v);
                case BuiltInParameter.RBS_OFFSET_PARAM:
                    Func<double> offset = () => (Location as LocationCurve).Curve.Evaluate(0.5, true).Z - (ReferenceLevel?.Elevation ?? 0);
                    return Live(id, StorageType.Double, () => offset(), v => Location.Move(new XYZ(0, 0, (double)v - offset())));
            }
            return base.Builtin(id);
        }

        /// <summary>Adds a straight run from start to end; it joins the given connector or starts a new system.</summary>
        internal static T Place<T>(Document document, T curve, ElementId typeId, ElementId levelId, XYZ start, XYZ end, ElementId systemTypeId, Connector from)
            where T : MEPCurve
        {
            document.CheckModifiable();
            if (!(document.GetElement(typeId) is MEPCurveType))
                throw new ArgumentException("The type id is not an MEP curve type.");
            if (levelId != ElementId.InvalidElementId && !(document.GetElement(levelId) is Level))
                throw new ArgumentException("levelId is not a level.");
            curve.Location = new LocationCurve(Line.CreateBound(start, end));
            curve.LevelId = levelId;
            curve.ChangeTypeId(typeId);
            document.Add(curve);
            if (from != null)
            {
                curve.MEPSystem = from.MEPSystem;
                curve.ConnectorManager.Lookup(0).ConnectTo(from);
            }
            else if (systemTypeId != null && systemTypeId != ElementId.InvalidElementId)
            {
                var type = document.GetElement(systemTypeId) as MEPSystemType ?? throw new ArgumentException("systemTypeId is not a system type.");
                var system = new MEPSystem { Name = type.Name + " " + (document.Elements.OfType<MEPSystem>().Count() + 1) };
                system.ChangeTypeId(systemTypeId);
                curve.MEPSystem = document.Add(system);
            }
            return curve;
        }
    }

    public class ConnectorManager
    {
        internal ConnectorManager(MEPCurve owner)
        {
            Owner = owner;
            Connectors = new ConnectorSet(new[] { new Connector(owner, 0), new Connector(owner, 1) });
        }

        public Element Owner { get; }
        public ConnectorSet Connectors { get; }

        public Connector Lookup(int index) => Connectors.FirstOrDefault(c => c.Id == index);
    }

    public class ConnectorSet : IEnumerable<Connector>
    {
        readonly List<Connector> _connectors;

        internal ConnectorSet(IEnumerable<Connector> connectors) { _connectors = connectors.ToList(); }

        public int Size => _connectors.Count;

        public IEnumerator<Connector> GetEnumerator() => _connectors.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The end (Id 0 or 1) of an MEP curve and the connectors joined to it.</summary>
    public class Connector
    {
        readonly List<Connector> _refs = new List<Connector>();

        internal Connector(MEPCurve owner, int id)
        {
            Owner = owner;
            Id = id;
        }

        public int Id { get; }
        public Element Owner { get; }
        public XYZ Origin => (Owner.Location as LocationCurve)?.Curve.GetEndPoint(Id);
        public MEPSystem MEPSystem => (Owner as MEPCurve)?.MEPSystem;
        public bool IsConnected => _refs.Count > 0;
        public ConnectorSet AllRefs => new ConnectorSet(_refs);

        public void ConnectTo(Connector connector)
        {
            if (connector == this || _refs.Contains(connector))
                return;
            _refs.Add(connector);
            connector._refs.Add(this);
        }
    }
}
