// Stand-in for the Revit API (Autodesk.Revit.UI, .UI.Events, .UI.Selection): the add-in interfaces, an application
// that records ribbon tabs, panels and buttons and registered dockable panes and raises the UI events, external
// events whose handlers run on the next Idling, UI documents with their open views and zoom, a selection with a queue
// of points the user will pick, and TaskDialog. As Revit, it takes Idling subscriptions only in API context (at
// startup through UIControlledApplication, and while it raises Idling, where the external events run too).
// A host creates `new UIApplication(new Application("2024"))` and `new UIControlledApplication(uiApp)`, then calls
// RaiseIdling/RaiseApplicationClosing, DockablePane.Show/Hide, OpenAndActivateDocument and Selection.PickedPoints.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FrameworkElement = System.Windows.FrameworkElement;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public enum TaskDialogResult { None, Ok, Cancel, Retry, Yes, No, Close, CommandLink1, CommandLink2, CommandLink3, CommandLink4 }

    public enum DockPosition { Floating, Tabbed, Top, Left, Right, Bottom }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    /// <summary>An event that code outside API context raises; Revit runs its handler when it is next idle.</summary>
    public class ExternalEvent : IDisposable
    {
        static readonly List<ExternalEvent> s_raised = new List<ExternalEvent>();
        readonly IExternalEventHandler _handler;
        bool _disposed;

        ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) =>
            new ExternalEvent(handler ?? throw new ArgumentNullException(nameof(handler)));

        /// <summary>Asks for the handler to run once at the next Idling; a second raise before then is Pending.</summary>
        public ExternalEventRequest Raise()
        {
            lock (s_raised)
            {
                if (_disposed)
                    return ExternalEventRequest.Denied;
                if (s_raised.Contains(this))
                    return ExternalEventRequest.Pending;
                s_raised.Add(this);
                return ExternalEventRequest.Accepted;
            }
        }

        public void Dispose()
        {
            lock (s_raised)
            {
                _disposed = true;
                s_raised.Remove(this);
            }
        }

        /// <summary>Runs the handlers raised so far, each once, in the order raised.</summary>
        internal static void RunRaised(UIApplication app)
        {
            List<ExternalEvent> raised;
            lock (s_raised)
            {
                raised = s_raised.ToList();
                s_raised.Clear();
            }
            foreach (var e in raised)
                e._handler.Execute(app);
        }
    }

    public class ExternalCommandData
    {
        /// <summary>Stand-in constructor: what a host passes to a command it runs.</summary>
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
        public View View => Application.ActiveUIDocument?.ActiveView;
    }

    public static class TaskDialog
    {
        /// <summary>Writes the dialog to the console; the user closes it.</summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine("[" + title + "] " + mainInstruction);
            return TaskDialogResult.Close;
        }
    }

    /// <summary>The running Revit UI: ribbon, dockable panes, the active document and the UI events.</summary>
    public class UIApplication
    {
        readonly List<string> _tabs = new List<string>();
        readonly List<RibbonPanel> _panels = new List<RibbonPanel>();
        readonly Dictionary<DockablePaneId, DockablePane> _panes = new Dictionary<DockablePaneId, DockablePane>();
        readonly List<Document> _windows = new List<Document>();
        Document _active;

        public UIApplication(Application application)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));
            application.Ui = this;
        }

        public Application Application { get; }

        /// <summary>The host's main window (the current process's main window unless a host sets another).</summary>
        public IntPtr MainWindowHandle { get; set; } = MainWindowOfProcess();

        /// <summary>The document in the active window; when that one closes, the last other document shown.</summary>
        public UIDocument ActiveUIDocument
        {
            get
            {
                _windows.RemoveAll(d => !Application.Documents.Contains(d));
                if (_active != null && !Application.Documents.Contains(_active))
                    _active = _windows.LastOrDefault();
                return _active == null ? null : new UIDocument(_active);
            }
        }

        /// <summary>Stand-in hook: the names of the tabs created so far.</summary>
        public IList<string> RibbonTabNames => _tabs.ToList();

        internal EventHandler<IdlingEventArgs> _idling;
        bool _inApiContext;

        /// <summary>Refused outside API context, as in Revit.</summary>
        public event EventHandler<IdlingEventArgs> Idling
        {
            add { CheckApiContext(); _idling += value; }
            remove { CheckApiContext(); _idling -= value; }
        }
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;
        public event EventHandler<ApplicationClosingEventArgs> ApplicationClosing;
        public event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged;

        /// <summary>Stand-in hook: Revit went idle (the sender of Idling is this UIApplication); the external
        /// events raised so far run after the Idling handlers, all in API context.</summary>
        public void RaiseIdling()
        {
            _inApiContext = true;
            try
            {
                _idling?.Invoke(this, new IdlingEventArgs());
                ExternalEvent.RunRaised(this);
            }
            finally
            {
                _inApiContext = false;
            }
        }

        void CheckApiContext()
        {
            if (!_inApiContext)
                throw new InvalidOperationException("Attempting to (un)register an event handler outside of API context.");
        }

        /// <summary>Stand-in hook: Revit is closing.</summary>
        public void RaiseApplicationClosing() => ApplicationClosing?.Invoke(this, new ApplicationClosingEventArgs());

        /// <summary>Opens the project (or takes the open one) and makes its window the active one.</summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            var document = Application.OpenDocumentFile(fileName);
            var previous = _active?.ActiveView;
            Activate(document);
            if (document.ActiveView != null && document.ActiveView != previous)
                ViewActivated?.Invoke(this, new ViewActivatedEventArgs(document, previous, document.ActiveView));
            return new UIDocument(document);
        }

        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName))
                throw new ArgumentNullException(nameof(tabName));
            if (_tabs.Contains(tabName))
                throw new ArgumentException("The tab " + tabName + " already exists.");
            _tabs.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!_tabs.Contains(tabName))
                throw new ArgumentException("The tab " + tabName + " does not exist.");
            if (_panels.Any(p => p.Tab == tabName && p.Name == panelName))
                throw new ArgumentException("The panel " + panelName + " already exists in " + tabName + ".");
            var panel = new RibbonPanel(tabName, panelName);
            _panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => _panels.Where(p => p.Tab == tabName).ToList();

        /// <summary>Asks the provider to set the pane up, then keeps the pane (shown when visible by default).</summary>
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException(nameof(provider));
            if (_panes.ContainsKey(id))
                throw new ArgumentException("A dockable pane with this id is already registered.");
            var data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            _panes[id] = new DockablePane(this, id, title, data.FrameworkElement, data.InitialState, data.VisibleByDefault);
        }

        public DockablePane GetDockablePane(DockablePaneId id) =>
            _panes.TryGetValue(id, out var pane) ? pane : throw new InvalidOperationException("No dockable pane is registered with this id.");

        internal void Activate(Document document)
        {
            _active = document;
            _windows.Remove(document);
            _windows.Add(document);
        }

        internal void OnViewActivated(Document document, View previous, View current) =>
            ViewActivated?.Invoke(this, new ViewActivatedEventArgs(document, previous, current));

        internal void OnFrameVisibility(DockablePaneId id, bool shown) =>
            DockableFrameVisibilityChanged?.Invoke(this, new DockableFrameVisibilityChangedEventArgs(id, shown));

        static IntPtr MainWindowOfProcess()
        {
            try
            {
                return Process.GetCurrentProcess().MainWindowHandle;
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }
    }

    /// <summary>What an add-in sees at startup; it shares the ribbon, panes and events of its UIApplication.</summary>
    public class UIControlledApplication
    {
        readonly UIApplication _ui;

        /// <summary>Stand-in constructor: the startup view of a running UIApplication.</summary>
        public UIControlledApplication(UIApplication uiApplication)
        {
            _ui = uiApplication ?? throw new ArgumentNullException(nameof(uiApplication));
            ControlledApplication = new ControlledApplication(uiApplication.Application);
        }

        public ControlledApplication ControlledApplication { get; }
        public IntPtr MainWindowHandle => _ui.MainWindowHandle;

        /// <summary>Taken at startup, where the add-in runs in API context.</summary>
        public event EventHandler<IdlingEventArgs> Idling { add => _ui._idling += value; remove => _ui._idling -= value; }

        public event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged
        {
            add => _ui.DockableFrameVisibilityChanged += value;
            remove => _ui.DockableFrameVisibilityChanged -= value;
        }

        /// <summary>Stand-in hook: raises Idling (its sender is the UIApplication).</summary>
        public void RaiseIdling() => _ui.RaiseIdling();

        public void CreateRibbonTab(string tabName) => _ui.CreateRibbonTab(tabName);
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => _ui.CreateRibbonPanel(tabName, panelName);
        public List<RibbonPanel> GetRibbonPanels(string tabName) => _ui.GetRibbonPanels(tabName);
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) => _ui.RegisterDockablePane(id, title, provider);
        public DockablePane GetDockablePane(DockablePaneId id) => _ui.GetDockablePane(id);
    }

    /// <summary>A document's UI: active view, open views and selection (kept on the document).</summary>
    public class UIDocument
    {
        public UIDocument(Document document) { Document = document ?? throw new ArgumentNullException(nameof(document)); }

        public Document Document { get; }
        public UIApplication Application => Document.Application?.Ui;
        public Selection.Selection Selection => Document.UiSelection ?? (Document.UiSelection = new Selection.Selection());

        /// <summary>Setting it opens the view (if needed), makes this document active and raises ViewActivated.</summary>
        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                if (value == null || value.Document != Document)
                    throw new ArgumentException("The view is not in this document.");
                if (value.IsTemplate)
                    throw new ArgumentException("A view template cannot be activated.");
                var previous = Document.ActiveView;
                if (!Document.UiViews.Any(v => v.ViewId == value.Id))
                    Document.UiViews.Add(new UIView(value));
                Document.ActiveView = value;
                Application?.Activate(Document);
                Application?.OnViewActivated(Document, previous, value);
            }
        }

        public View ActiveGraphicalView => Document.ActiveView;

        public IList<UIView> GetOpenUIViews() => Document.UiViews.ToList();

        /// <summary>Switches the view at once (Revit does it at the next idle).</summary>
        public void RequestViewChange(View view) => ActiveView = view;

        /// <summary>Places one instance at each queued pick point, in its own transaction; no pick cancels.</summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            if (Document.IsModifiable)
                throw new InvalidOperationException("The document has an open transaction.");
            var picks = Selection.PickedPoints;
            if (picks.Count == 0)
                throw new Exceptions.OperationCanceledException("The user cancelled the placement.");
            using (var t = new Transaction(Document, "Place " + familySymbol.Name))
            {
                t.Start();
                familySymbol.Activate();
                while (picks.Count > 0)
                    Document.Create.NewFamilyInstance(picks.Dequeue(), familySymbol, ActiveView?.GenLevel, StructuralType.NonStructural);
                t.Commit();
            }
        }
    }

    /// <summary>An open view window: its screen rectangle and the model (or sheet) corners it shows.</summary>
    public class UIView
    {
        readonly View _view;
        XYZ _corner0, _corner1;

        internal UIView(View view)
        {
            _view = view;
            ViewId = view.Id;
            ZoomToFit();
        }

        public ElementId ViewId { get; }

        /// <summary>Stand-in hook: the window's screen rectangle.</summary>
        public Rectangle WindowRectangle { get; set; } = new Rectangle(0, 0, 1280, 720);

        public Rectangle GetWindowRectangle() =>
            new Rectangle(WindowRectangle.Left, WindowRectangle.Top, WindowRectangle.Right, WindowRectangle.Bottom);

        /// <summary>The lower-left and upper-right corners shown.</summary>
        public IList<XYZ> GetZoomCorners() => new List<XYZ> { _corner0, _corner1 };

        /// <summary>Shows the rectangle, widened on one axis to the window's aspect ratio.</summary>
        public void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2)
        {
            XYZ r = _view.RightDirection, u = _view.UpDirection, mid = (viewCorner1 + viewCorner2) / 2, d = viewCorner2 - viewCorner1;
            double hw = Math.Abs(d.DotProduct(r)) / 2, hh = Math.Abs(d.DotProduct(u)) / 2;
            double w = WindowRectangle.Right - WindowRectangle.Left, h = WindowRectangle.Bottom - WindowRectangle.Top;
            if (w > 0 && h > 0 && (hw > 0 || hh > 0))
            {
                if (hw / hh < w / h)
                    hw = hh * w / h;
                else
                    hh = hw * h / w;
            }
            _corner0 = mid - r * hw - u * hh;
            _corner1 = mid + r * hw + u * hh;
        }

        /// <summary>A sheet shows what it owns; another view shows its crop box.</summary>
        public void ZoomToFit()
        {
            BoundingBoxXYZ box = null;
            if (_view is ViewSheet && _view.Document != null)
                box = BoundingBoxXYZ.Of(_view.Document.Elements.Where(e => e.OwnerViewId == ViewId).Select(e => e.get_BoundingBox(_view))
                    .Where(b => b != null).SelectMany(b => new[] { b.Min, b.Max }));
            if (box == null)
                box = BoundingBoxXYZ.Of(_view.CropBox.Corners().Select(_view.CropBox.Transform.OfPoint));
            ZoomAndCenterRectangle(box.Min, box.Max);
        }
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid value) { Guid = value; }

        public Guid Guid { get; }

        public static bool operator ==(DockablePaneId a, DockablePaneId b) => a is null ? b is null : !(b is null) && a.Guid == b.Guid;
        public static bool operator !=(DockablePaneId a, DockablePaneId b) => !(a == b);
        public override bool Equals(object obj) => obj is DockablePaneId o && o.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; } = DockPosition.Floating;
        public DockablePaneId TabBehind { get; set; }
        public int MinimumWidth { get; set; }
        public Rectangle FloatingRectangle { get; set; }

        public void SetFloatingRectangle(Rectangle rect) => FloatingRectangle = rect;
    }

    public class DockablePaneProviderData
    {
        public FrameworkElement FrameworkElement { get; set; }
        public DockablePaneState InitialState { get; set; } = new DockablePaneState();
        public bool VisibleByDefault { get; set; } = true;
    }

    /// <summary>A registered pane; Show and Hide raise DockableFrameVisibilityChanged when the state changes.</summary>
    public class DockablePane
    {
        readonly UIApplication _ui;
        readonly string _title;
        bool _shown;

        internal DockablePane(UIApplication ui, DockablePaneId id, string title, object content, DockablePaneState initialState, bool shown)
        {
            _ui = ui;
            Id = id;
            _title = title;
            Content = content;
            InitialState = initialState;
            _shown = shown;
        }

        public DockablePaneId Id { get; }
        /// <summary>Stand-in hook: the provider's FrameworkElement (held as object so the pane loads without WPF).</summary>
        public object Content { get; }
        /// <summary>Stand-in hook: the state the provider asked for.</summary>
        public DockablePaneState InitialState { get; }

        public string GetTitle() => _title;
        public bool IsShown() => _shown;
        public void Show() => SetShown(true);
        public void Hide() => SetShown(false);

        void SetShown(bool shown)
        {
            if (_shown == shown)
                return;
            _shown = shown;
            _ui.OnFrameVisibility(Id, shown);
        }
    }

    public class RibbonPanel
    {
        readonly List<RibbonItem> _items = new List<RibbonItem>();
        readonly List<IList<RibbonItem>> _stacks = new List<IList<RibbonItem>>();

        internal RibbonPanel(string tab, string name)
        {
            Tab = tab;
            Name = name;
        }

        internal string Tab { get; }
        public string Name { get; }

        /// <summary>Stand-in hook: the groups added by AddStackedItems.</summary>
        public IList<IList<RibbonItem>> StackedGroups => _stacks.ToList();

        public RibbonItem AddItem(RibbonItemData itemData) => Add(itemData);
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2) => Stack(item1, item2);
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3) => Stack(item1, item2, item3);
        public IList<RibbonItem> GetItems() => _items.ToList();

        IList<RibbonItem> Stack(params RibbonItemData[] data)
        {
            var items = data.Select(Add).ToList();
            _stacks.Add(items);
            return items;
        }

        RibbonItem Add(RibbonItemData data)
        {
            if (_items.Any(i => i.Name == data.Name))
                throw new ArgumentException("An item named " + data.Name + " is already in the panel.");
            var item = data.CreateItem();
            _items.Add(item);
            return item;
        }
    }

    public abstract class RibbonItemData
    {
        internal RibbonItemData(string name) { Name = name; }

        public string Name { get; }
        public string Text { get; set; }

        internal abstract RibbonItem CreateItem();
    }

    public abstract class ButtonData : RibbonItemData
    {
        internal ButtonData(string name, string text) : base(name) { Text = text; }

        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }

        internal override RibbonItem CreateItem() => new PushButton(this);
    }

    public class RibbonItem
    {
        internal RibbonItem(string name, string text)
        {
            Name = name;
            ItemText = text;
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class RibbonButton : RibbonItem
    {
        internal RibbonButton(ButtonData data) : base(data.Name, data.Text)
        {
            Image = data.Image;
            LargeImage = data.LargeImage;
        }

        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    /// <summary>A button that runs ClassName from AssemblyName, enabled by AvailabilityClassName.</summary>
    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
        internal IdlingEventArgs() { }
    }

    public class ApplicationClosingEventArgs : EventArgs
    {
        internal ApplicationClosingEventArgs() { }
    }

    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document document, View previous, View current)
        {
            Document = document;
            PreviousActiveView = previous;
            CurrentActiveView = current;
        }

        public Document Document { get; }
        public View PreviousActiveView { get; }
        public View CurrentActiveView { get; }
    }

    public class DockableFrameVisibilityChangedEventArgs : EventArgs
    {
        internal DockableFrameVisibilityChangedEventArgs(DockablePaneId paneId, bool shown)
        {
            PaneId = paneId;
            DockableFrameShown = shown;
        }

        public DockablePaneId PaneId { get; }
        public bool DockableFrameShown { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        readonly List<ElementId> _ids = new List<ElementId>();

        internal Selection() { }

        /// <summary>Stand-in hook: the points the user will pick, in order.</summary>
        public Queue<XYZ> PickedPoints { get; } = new Queue<XYZ>();

        public ICollection<ElementId> GetElementIds() => _ids.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            _ids.Clear();
            _ids.AddRange(elementIds);
        }

        public XYZ PickPoint() => PickPoint(string.Empty);

        /// <summary>The next queued point; with none queued the user cancels.</summary>
        public XYZ PickPoint(string statusPrompt)
        {
            if (PickedPoints.Count == 0)
                throw new Exceptions.OperationCanceledException("The user aborted the pick operation.");
            return PickedPoints.Dequeue();
        }
    }
}
