// Stand-in for the Revit API (Autodesk.Revit.DB documents): the in-memory element store, family editing,
// transactions with failure processing and rollback, element collectors and filters (OfClass refusing the classes
// Revit's filter refuses, a null view id refused), ray casting, units.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB
{
    /// <summary>A project or family document: its elements by id, the open transaction and the active view.</summary>
    public class Document : IDisposable
    {
        readonly List<Element> _elements = new List<Element>();
        readonly Dictionary<int, Element> _byId = new Dictionary<int, Element>();
        int _nextId = 1;
        Units _units = new Units(UnitSystem.Metric);

        internal Document(Application application, string pathName, bool isFamilyDocument)
        {
            Application = application;
            PathName = pathName ?? string.Empty;
            IsFamilyDocument = isFamilyDocument;
            Create = new Creation.Document(this);
            if (isFamilyDocument)
                FamilyCreate = new Creation.FamilyItemFactory(this);
        }

        public Application Application { get; }
        public string PathName { get; }
        public bool IsFamilyDocument { get; }
        public Family OwnerFamily { get; internal set; }
        public bool IsModifiable => OpenTransaction != null;
        /// <summary>Read-only documents refuse transactions (settable by a host).</summary>
        public bool IsReadOnly { get; set; }
        public View ActiveView { get; internal set; }
        public Creation.Document Create { get; }
        /// <summary>Creation calls of a family document (null in a project).</summary>
        public Creation.FamilyItemFactory FamilyCreate { get; }

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        internal bool IsOpen { get; set; }
        internal Transaction OpenTransaction { get; set; }
        internal IEnumerable<Element> Elements => _elements;
        internal UI.Selection.Selection UiSelection { get; set; }
        internal List<UI.UIView> UiViews { get; } = new List<UI.UIView>();

        public Element GetElement(ElementId id) => id != null && _byId.TryGetValue(id.IntegerValue, out var e) ? e : null;

        public Units GetUnits() => _units;
        public void SetUnits(Units units) => _units = units;

        /// <summary>Boxes and parameters are computed when read, so there is nothing to update.</summary>
        public void Regenerate() { }

        /// <summary>Stand-in hook: puts a new element in the document (gives it an id); an open transaction can roll it back.</summary>
        public T Add<T>(T element) where T : Element
        {
            if (element.Document != null)
                throw new ArgumentException("The element already belongs to a document.");
            element.Document = this;
            element.Id = new ElementId(_nextId++);
            _elements.Add(element);
            _byId[element.Id.IntegerValue] = element;
            OpenTransaction?.Added(element);
            return element;
        }

        /// <summary>Reports a failure to the open transaction; it is processed when the transaction commits.</summary>
        public void PostFailure(FailureMessage message)
        {
            CheckModifiable();
            OpenTransaction.Posted.Add(message);
        }

        /// <summary>Opens the family's definition as a family document (created empty on first use).</summary>
        public Document EditFamily(Family loadedFamily)
        {
            if (loadedFamily == null || loadedFamily.Document != this)
                throw new ArgumentException("The family is not loaded in this document.");
            if (loadedFamily.IsInPlace)
                throw new ArgumentException("An in-place family cannot be edited this way.");
            if (IsModifiable)
                throw new InvalidOperationException("EditFamily cannot be called while the document is modifiable.");
            var definition = loadedFamily.Definition;
            if (definition == null)
            {
                loadedFamily.Definition = definition = new Document(Application, loadedFamily.Name + ".rfa", true);
                definition.OwnerFamily = definition.Add(new Family { Name = loadedFamily.Name, FamilyCategory = loadedFamily.FamilyCategory });
            }
            if (!definition.IsOpen)
                Application?.Opened(definition, false);
            return definition;
        }

        public bool Close() => Close(true);

        /// <summary>Raises DocumentClosing, then leaves the application's documents (raising DocumentClosed).</summary>
        public bool Close(bool saveModified)
        {
            if (IsModifiable)
                throw new InvalidOperationException("The document has an open transaction.");
            if (!IsOpen)
                throw new InvalidOperationException("The document is already closed.");
            DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(this));
            Application?.Closed(this);
            IsOpen = false;
            return true;
        }

        public void Dispose() { }

        internal T AddNew<T>(T element) where T : Element
        {
            CheckModifiable();
            return Add(element);
        }

        internal void Remove(Element element)
        {
            _elements.Remove(element);
            _byId.Remove(element.Id.IntegerValue);
            element.Document = null;
        }

        internal void CheckModifiable()
        {
            if (OpenTransaction == null)
                throw new ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
        }
    }

    public class DocumentSet : IEnumerable<Document>
    {
        internal readonly List<Document> Items = new List<Document>();

        public int Size => Items.Count;
        public bool IsEmpty => Items.Count == 0;
        public bool Contains(Document document) => Items.Contains(document);

        public IEnumerator<Document> GetEnumerator() => Items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ElementSet { }

    public class CategorySet { }

    public class Units
    {
        public Units(UnitSystem unitSystem) { UnitSystem = unitSystem; }

        internal UnitSystem UnitSystem { get; }
    }

    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId) { TypeId = typeId ?? string.Empty; }

        public string TypeId { get; }

        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : !(b is null) && a.TypeId == b.TypeId;
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
        public override bool Equals(object obj) => obj is ForgeTypeId o && o.TypeId == TypeId;
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Number { get; } = new ForgeTypeId("autodesk.spec:number-2.0.0");
    }

    /// <summary>Lengths are held in feet; metric documents show millimetres, imperial ones inches.</summary>
    public static class UnitFormatUtils
    {
        static readonly Dictionary<string, double> s_perFoot = new Dictionary<string, double>
        {
            ["mm"] = 304.8, ["cm"] = 30.48, ["m"] = 0.3048, ["ft"] = 1, ["in"] = 12
        };

        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing)
        {
            if (specTypeId != SpecTypeId.Length)
                return value.ToString("0.###", CultureInfo.InvariantCulture);
            return units.UnitSystem == UnitSystem.Imperial
                ? (value * 12).ToString("0.###", CultureInfo.InvariantCulture) + "\""
                : (value * 304.8).ToString("0.###", CultureInfo.InvariantCulture) + " mm";
        }

        public static bool TryParse(Units units, ForgeTypeId specTypeId, string stringToParse, out double value) =>
            TryParse(units, specTypeId, stringToParse, out value, out _);

        /// <summary>Reads "12", "300 mm", "1.5 m", "4'", "1'-6\"", "3/32\"" or "1 1/2\"" into feet (plain numbers in the document's unit).</summary>
        public static bool TryParse(Units units, ForgeTypeId specTypeId, string stringToParse, out double value, out string message)
        {
            value = 0;
            message = string.Empty;
            var s = (stringToParse ?? string.Empty).Trim();
            if (specTypeId == SpecTypeId.Number)
            {
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    return true;
                message = "\"" + stringToParse + "\" is not a number.";
                return false;
            }
            if (specTypeId != SpecTypeId.Length)
            {
                message = "The spec " + specTypeId + " cannot be parsed.";
                return false;
            }
            bool negative = s.StartsWith("-");
            if (negative)
                s = s.Substring(1).Trim();
            var m = Regex.Match(s, @"^(\d*\.?\d+)\s*(mm|cm|m|ft|in)?$", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                string unit = m.Groups[2].Success ? m.Groups[2].Value.ToLowerInvariant() : units.UnitSystem == UnitSystem.Imperial ? "ft" : "mm";
                value = Number(m.Groups[1].Value) / s_perFoot[unit];
            }
            else
            {
                m = Regex.Match(s, @"^(?:(?<f>\d*\.?\d+)\s*'\s*-?\s*)?(?:(?<i>\d*\.?\d+)(?:\s+(?<n>\d+)\s*/\s*(?<d>\d+))?|(?<n>\d+)\s*/\s*(?<d>\d+))?\s*(?<q>"")?$");
                bool inches = m.Groups["i"].Success || m.Groups["n"].Success;
                if (!m.Success || !(m.Groups["f"].Success || m.Groups["q"].Success) || !(m.Groups["f"].Success || inches)
                    || (m.Groups["d"].Success && Number(m.Groups["d"].Value) == 0))
                {
                    message = "\"" + stringToParse + "\" is not a valid length.";
                    return false;
                }
                double f = m.Groups["f"].Success ? Number(m.Groups["f"].Value) : 0;
                double i = m.Groups["i"].Success ? Number(m.Groups["i"].Value) : 0;
                double frac = m.Groups["n"].Success ? Number(m.Groups["n"].Value) / Number(m.Groups["d"].Value) : 0;
                value = f + (i + frac) / 12;
            }
            if (negative)
                value = -value;
            return true;
        }

        static double Number(string s) => double.Parse(s, CultureInfo.InvariantCulture);
    }

    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation) =>
            LocationOf(document, elementToMove).Move(translation);

        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle) =>
            LocationOf(document, elementToRotate).Rotate(axis, angle);

        static Location LocationOf(Document document, ElementId id)
        {
            document.CheckModifiable();
            var element = document.GetElement(id) ?? throw new ArgumentException("The element is not in the document.");
            return element.Location ?? throw new ArgumentException("The element has no location and cannot be moved.");
        }
    }

    // ---- transactions and failures ----

    public class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }

        internal FailureDefinitionId(string description, FailureSeverity severity) : this(Guid.NewGuid())
        {
            Description = description;
            Severity = severity;
        }

        public Guid Guid { get; }
        internal string Description { get; } = string.Empty;
        internal FailureSeverity Severity { get; } = FailureSeverity.Warning;

        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => a is null ? b is null : !(b is null) && a.Guid == b.Guid;
        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
        public override bool Equals(object obj) => obj is FailureDefinitionId o && o.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public static class BuiltInFailures
    {
        public static class OverlapFailures
        {
            public static FailureDefinitionId DuplicateInstances { get; } =
                new FailureDefinitionId("There are identical instances in the same place.", FailureSeverity.Warning);
        }

        public static class EditingFailures
        {
            public static FailureDefinitionId BorrowElementsAtRisk { get; } =
                new FailureDefinitionId("Borrowed elements are at risk.", FailureSeverity.Warning);
        }

        public static class SlabShapeFailures
        {
            public static FailureDefinitionId SlabShapeEditFailed { get; } =
                new FailureDefinitionId("The slab shape edit failed.", FailureSeverity.Error);
        }

        public static class SketchFailures
        {
            public static FailureDefinitionId VarSketchInElementFailure { get; } =
                new FailureDefinitionId("The sketch of the element is invalid.", FailureSeverity.Error);
        }

        public static class SheetFailures
        {
            public static FailureDefinitionId SheetNumberDuplicated { get; } =
                new FailureDefinitionId("The sheet number is already in use.", FailureSeverity.Error);
        }

        public static class GeneralFailures
        {
            public static FailureDefinitionId NameNotUnique { get; } =
                new FailureDefinitionId("The name is already in use.", FailureSeverity.Error);
        }

        public static class CopyPasteFailures
        {
            public static FailureDefinitionId CannotCopyDuplicates { get; } =
                new FailureDefinitionId("Duplicates were not copied.", FailureSeverity.Warning);

            public static FailureDefinitionId ElementRenamedOnPaste { get; } =
                new FailureDefinitionId("Pasted elements were renamed.", FailureSeverity.Warning);
        }
    }

    public class FailureMessage
    {
        internal readonly List<ElementId> Failing = new List<ElementId>();

        public FailureMessage(FailureDefinitionId id) { Id = id; }

        internal FailureDefinitionId Id { get; }

        public FailureMessage SetFailingElement(ElementId id)
        {
            Failing.Add(id);
            return this;
        }
    }

    public class FailureMessageAccessor
    {
        readonly FailureMessage _message;

        internal FailureMessageAccessor(FailureMessage message) { _message = message; }

        internal bool Handled { get; set; }

        public FailureDefinitionId GetFailureDefinitionId() => _message.Id;
        public FailureSeverity GetSeverity() => _message.Id.Severity;
        public string GetDescriptionText() => _message.Id.Description;
        public ICollection<ElementId> GetFailingElementIds() => _message.Failing.ToList();
    }

    public class FailuresAccessor
    {
        readonly Document _document;
        readonly List<FailureMessageAccessor> _messages;

        internal FailuresAccessor(Document document, IEnumerable<FailureMessage> messages)
        {
            _document = document;
            _messages = messages.Select(m => new FailureMessageAccessor(m)).ToList();
        }

        public Document GetDocument() => _document;

        /// <summary>The failures not yet deleted or resolved.</summary>
        public IList<FailureMessageAccessor> GetFailureMessages() => _messages.Where(m => !m.Handled).ToList();

        public FailureSeverity GetSeverity() =>
            _messages.Where(m => !m.Handled).Select(m => m.GetSeverity()).DefaultIfEmpty(FailureSeverity.None).Max();

        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure.GetSeverity() != FailureSeverity.Warning)
                throw new ArgumentException("The failure is not a warning.");
            failure.Handled = true;
        }

        public void ResolveFailure(FailureMessageAccessor failure) => failure.Handled = true;
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureHandlingOptions
    {
        internal FailureHandlingOptions() { }

        IFailuresPreprocessor _preprocessor;

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            _preprocessor = preprocessor;
            return this;
        }

        public IFailuresPreprocessor GetFailuresPreprocessor() => _preprocessor;
    }

    /// <summary>
    /// One change set on a document. Commit hands the failures (posted ones and identical instances placed
    /// twice) to the preprocessor; a rollback, or an error left unresolved, removes what the transaction added.
    /// </summary>
    public class Transaction : IDisposable
    {
        readonly Document _document;
        readonly List<Element> _added = new List<Element>();
        internal readonly List<FailureMessage> Posted = new List<FailureMessage>();
        FailureHandlingOptions _options = new FailureHandlingOptions();
        TransactionStatus _status = TransactionStatus.Uninitialized;
        string _name;

        public Transaction(Document document) : this(document, null) { }

        public Transaction(Document document, string name)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
            _name = name;
        }

        public string GetName() => _name;
        public TransactionStatus GetStatus() => _status;
        public bool HasStarted() => _status == TransactionStatus.Started;
        public bool HasEnded() => _status == TransactionStatus.Committed || _status == TransactionStatus.RolledBack;
        public FailureHandlingOptions GetFailureHandlingOptions() => _options;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) => _options = options;

        public TransactionStatus Start(string name)
        {
            _name = name;
            return Start();
        }

        public TransactionStatus Start()
        {
            if (HasStarted())
                throw new InvalidOperationException("The transaction has already started.");
            if (string.IsNullOrEmpty(_name))
                throw new InvalidOperationException("A transaction needs a name.");
            if (_document.OpenTransaction != null)
                throw new InvalidOperationException("Another transaction is already open on the document.");
            if (_document.IsReadOnly)
                throw new InvalidOperationException("The document is read-only.");
            _added.Clear();
            Posted.Clear();
            _document.OpenTransaction = this;
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (!HasStarted())
                throw new InvalidOperationException("The transaction has not been started.");
            var failures = Posted.Concat(Duplicates()).ToList();
            if (failures.Count > 0)
            {
                var accessor = new FailuresAccessor(_document, failures);
                var result = _options.GetFailuresPreprocessor()?.PreprocessFailures(accessor) ?? FailureProcessingResult.Continue;
                if (result == FailureProcessingResult.ProceedWithRollBack || accessor.GetSeverity() >= FailureSeverity.Error)
                    return RollBack();
            }
            _document.OpenTransaction = null;
            return _status = TransactionStatus.Committed;
        }

        /// <summary>Removes the elements added since Start; on a transaction that is not open it does nothing.</summary>
        public TransactionStatus RollBack()
        {
            if (!HasStarted())
                return _status;
            foreach (var e in _added.Where(e => e.Document == _document))
                _document.Remove(e);
            _document.OpenTransaction = null;
            return _status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (HasStarted())
                RollBack();
        }

        internal void Added(Element element) => _added.Add(element);

        /// <summary>A warning for each new instance that sits exactly on another instance of the same type.</summary>
        IEnumerable<FailureMessage> Duplicates()
        {
            var instances = _document.Elements.OfType<FamilyInstance>().Where(i => i.Location is LocationPoint).ToList();
            foreach (var added in _added.OfType<FamilyInstance>().Where(i => i.Document == _document && i.Location is LocationPoint))
            {
                var t = added.GetTotalTransform();
                if (instances.Any(o => o != added && o.Symbol == added.Symbol && o.OwnerViewId == added.OwnerViewId
                        && o.GetTotalTransform().Origin.IsAlmostEqualTo(t.Origin, 1e-6) && o.GetTotalTransform().BasisX.IsAlmostEqualTo(t.BasisX, 1e-6)))
                    yield return new FailureMessage(BuiltInFailures.OverlapFailures.DuplicateInstances).SetFailingElement(added.Id);
            }
        }
    }

    // ---- collectors, filters and ray casting ----

    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document _document;
        readonly List<Func<Element, bool>> _tests = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document) { _document = document ?? throw new ArgumentNullException(nameof(document)); }

        /// <summary>
        /// With a view: the elements it owns and, unless it is a sheet, the model elements that have geometry.
        /// As in Revit, a null view id is refused (the whole document takes the constructor without one).
        /// </summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            if (viewId == null)
                throw new ArgumentNullException(nameof(viewId));
            var view = document.GetElement(viewId) as View ?? throw new ArgumentException("viewId is not a view.");
            _tests.Add(e => e.OwnerViewId == viewId || (!(view is ViewSheet) && !e.ViewSpecific && !(e is ElementType) && !(e is View)
                && e.get_BoundingBox(null) != null));
        }

        FilteredElementCollector With(Func<Element, bool> test)
        {
            _tests.Add(test);
            return this;
        }

        /// <summary>As Revit, refuses the API-only subclasses of CurveElement (such as DetailCurve): collect CurveElement and cast.</summary>
        public FilteredElementCollector OfClass(Type type) =>
            typeof(CurveElement).IsAssignableFrom(type) && type != typeof(CurveElement)
                ? throw new ArgumentException("Input type(" + type.Name + ") is of an element type that exists in the API, but not in Revit's native object model. Try using CurveElement instead.")
                : With(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => With(e => e.Category?.BuiltInCategory == category);
        public FilteredElementCollector OwnedByView(ElementId viewId) => With(e => e.OwnerViewId == viewId);
        public FilteredElementCollector WherePasses(ElementFilter filter) => With(filter.PassesFilter);
        public FilteredElementCollector WhereElementIsElementType() => With(e => e is ElementType);
        public FilteredElementCollector WhereElementIsNotElementType() => With(e => !(e is ElementType));

        public Element FirstElement() => this.FirstOrDefault();
        public int GetElementCount() => this.Count();
        public IList<Element> ToElements() => this.ToList();
        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
        public FilteredElementIterator GetElementIterator() => new FilteredElementIterator(this.ToList());

        public IEnumerator<Element> GetEnumerator() => _document.Elements.ToList().Where(e => _tests.All(t => t(e))).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FilteredElementIterator : IEnumerator<Element>
    {
        readonly IList<Element> _elements;
        int _index = -1;

        internal FilteredElementIterator(IList<Element> elements) { _elements = elements; }

        public Element Current => _index >= 0 && _index < _elements.Count ? _elements[_index] : null;
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++_index < _elements.Count;
        public void Reset() => _index = -1;
        public void Dispose() { }
    }

    public abstract class ElementFilter
    {
        public bool PassesFilter(Element element) => Passes(element);

        internal abstract bool Passes(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        readonly ElementId _category;

        public ElementCategoryFilter(BuiltInCategory category) { _category = new ElementId(category); }

        internal override bool Passes(Element element) => element?.Category?.Id == _category;
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type _type;

        public ElementClassFilter(Type type) { _type = type; }

        internal override bool Passes(Element element) => _type.IsInstanceOfType(element);
    }

    public class LogicalOrFilter : ElementFilter
    {
        readonly List<ElementFilter> _filters;

        public LogicalOrFilter(IList<ElementFilter> filters) { _filters = filters.ToList(); }

        internal override bool Passes(Element element) => _filters.Any(f => f.Passes(element));
    }

    /// <summary>Passes elements whose model box meets the outline.</summary>
    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        readonly Outline _outline;
        readonly double _tolerance;

        public BoundingBoxIntersectsFilter(Outline outline) : this(outline, 0) { }
        public BoundingBoxIntersectsFilter(Outline outline, double tolerance) { _outline = outline; _tolerance = tolerance; }

        internal override bool Passes(Element element)
        {
            var box = element?.get_BoundingBox(null);
            return box != null && _outline.Intersects(new Outline(box.Min, box.Max), _tolerance);
        }
    }

    public class Reference
    {
        internal Reference(ElementId elementId, XYZ globalPoint)
        {
            ElementId = elementId;
            GlobalPoint = globalPoint;
        }

        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; }
    }

    public class ReferenceWithContext
    {
        readonly Reference _reference;

        internal ReferenceWithContext(Reference reference, double proximity)
        {
            _reference = reference;
            Proximity = proximity;
        }

        /// <summary>Distance from the ray origin to the hit.</summary>
        public double Proximity { get; }
        public Reference GetReference() => _reference;
    }

    /// <summary>Casts rays against the model boxes of the target elements.</summary>
    public class ReferenceIntersector
    {
        readonly Func<Element, bool> _target;
        readonly View3D _view;

        public ReferenceIntersector(View3D view) : this(e => true, FindReferenceTarget.Element, view) { }

        public ReferenceIntersector(ElementFilter filter, FindReferenceTarget targetType, View3D view)
            : this(filter.PassesFilter, targetType, view) { }

        public ReferenceIntersector(ICollection<ElementId> targetElementIds, FindReferenceTarget targetType, View3D view)
            : this(e => targetElementIds.Contains(e.Id), targetType, view) { }

        ReferenceIntersector(Func<Element, bool> target, FindReferenceTarget targetType, View3D view)
        {
            _target = target;
            TargetType = targetType;
            _view = view ?? throw new ArgumentNullException(nameof(view));
        }

        public FindReferenceTarget TargetType { get; set; }
        public bool FindReferencesInRevitLinks { get; set; }

        /// <summary>Every target box the ray meets in front of its origin (a box holding the origin is met at 0).</summary>
        public IList<ReferenceWithContext> Find(XYZ origin, XYZ direction)
        {
            var dir = direction.Normalize();
            var hits = new List<ReferenceWithContext>();
            foreach (var e in _view.Document.Elements.ToList())
            {
                if (e is ElementType || e is View || e.ViewSpecific || !_target(e))
                    continue;
                var box = e.get_BoundingBox(null);
                double? t = box == null ? null : Enter(box, origin, dir);
                if (t.HasValue)
                    hits.Add(new ReferenceWithContext(new Reference(e.Id, origin + dir * t.Value), t.Value));
            }
            return hits.OrderBy(h => h.Proximity).ToList();
        }

        static double? Enter(BoundingBoxXYZ box, XYZ o, XYZ d)
        {
            double near = double.NegativeInfinity, far = double.PositiveInfinity;
            double[] os = { o.X, o.Y, o.Z }, ds = { d.X, d.Y, d.Z }, mins = { box.Min.X, box.Min.Y, box.Min.Z }, maxs = { box.Max.X, box.Max.Y, box.Max.Z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-12)
                {
                    if (os[i] < mins[i] - 1e-9 || os[i] > maxs[i] + 1e-9)
                        return null;
                    continue;
                }
                double t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far + 1e-9 || far < 0)
                return null;
            return Math.Max(near, 0);
        }
    }
}
