// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.GraphicsInterface and .Internal): transient graphics
// kept per document in a list (the stand-in draws nothing on screen).
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public abstract class Drawable
    {
    }

    public enum TransientDrawingMode { DirectTopmost, Highlight }

    public class TransientManager
    {
        readonly List<Drawable> _transients = new List<Drawable>();

        /// <summary>The transient manager of the active document; null while no document is open.</summary>
        public static TransientManager CurrentTransientManager =>
            ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.TransientManager;

        /// <summary>The transients shown now, in the order they were added.</summary>
        public IList<Drawable> Transients => _transients.AsReadOnly();

        public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            if (drawable == null || _transients.Contains(drawable))
                return false;
            _transients.Add(drawable);
            return true;
        }

        public bool EraseTransient(Drawable drawable, IntegerCollection viewportNumbers) => _transients.Remove(drawable);
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        /// <summary>Nothing is buffered: the stand-in's transients are only kept in lists.</summary>
        public static void FlushGraphics()
        {
        }
    }
}
