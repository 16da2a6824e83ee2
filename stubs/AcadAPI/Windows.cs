// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Windows): the main window handle and palette sets
// that hold their visuals and report showing and hiding.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>A host window; its handle is zero unless a host sets one.</summary>
    public class Window
    {
        public IntPtr Handle { get; set; }
    }

    [Flags]
    public enum DockSides { None = 0, Left = 1, Right = 2, Top = 4, Bottom = 8 }

    public enum StateEventIndex { Hide = 0, Show = 1, ThemeChange = 2, ShowAuto = 3, HideAuto = 4 }

    public class PaletteSetStateEventArgs : EventArgs
    {
        public PaletteSetStateEventArgs(StateEventIndex newState) { NewState = newState; }
        public StateEventIndex NewState { get; }
    }

    public delegate void PaletteSetStateEventHandler(object sender, PaletteSetStateEventArgs e);

    /// <summary>One visual of a palette set (held as object, so palette sets load where WPF is missing).</summary>
    public class Palette
    {
        internal Palette(string name, object visual) { Name = name; Visual = visual; }
        public string Name { get; }
        public object Visual { get; }
    }

    public class PaletteSet
    {
        readonly List<Palette> _palettes = new List<Palette>();
        bool _visible;

        public PaletteSet(string name, string cmd, Guid toolID)
        {
            Name = name;
            Command = cmd;
            Id = toolID;
        }

        public string Name { get; }
        public string Command { get; }
        public Guid Id { get; }
        public DockSides Dock { get; set; }
        public DockSides DockEnabled { get; set; }
        public System.Drawing.Size MinimumSize { get; set; }
        public bool KeepFocus { get; set; }
        public IList<Palette> Palettes => _palettes.AsReadOnly();

        public event PaletteSetStateEventHandler StateChanged;

        /// <summary>Raises StateChanged (Show or Hide) when the value changes.</summary>
        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                StateChanged?.Invoke(this, new PaletteSetStateEventArgs(value ? StateEventIndex.Show : StateEventIndex.Hide));
            }
        }

        public Palette AddVisual(string name, Visual control, bool bActivate)
        {
            var palette = new Palette(name, control);
            _palettes.Add(palette);
            return palette;
        }
    }
}
