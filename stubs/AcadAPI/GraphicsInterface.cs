// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.GraphicsInterface and .Internal): transient graphics
// kept per document in a list. Adding or updating a transient makes the draw calls on it (SetAttributes,
// WorldDraw, then ViewportDraw if WorldDraw returns false) and keeps what it drew (images with position, u, v
// and transparency); nothing reaches a screen.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>A managed drawable has no native object: subclasses pass a pointer (IntPtr.Zero) to the base.</summary>
    public abstract class Drawable
    {
        protected Drawable(IntPtr unmanagedPointer, bool autoDelete)
        {
        }

        public abstract bool IsPersistent { get; }
        public abstract ObjectId Id { get; }

        public int SetAttributes(DrawableTraits traits) => SubSetAttributes(traits);
        public bool WorldDraw(WorldDraw wd) => SubWorldDraw(wd);
        public void ViewportDraw(ViewportDraw vd) => SubViewportDraw(vd);

        protected abstract int SubSetAttributes(DrawableTraits traits);
        protected abstract bool SubWorldDraw(WorldDraw wd);
        protected abstract void SubViewportDraw(ViewportDraw vd);
        protected abstract int SubViewportDrawLogicalFlags(ViewportDraw vd);
    }

    public enum DrawableAttributes { None = 0 }

    public enum TransparencyMode { TransparencyOff, Transparency8Bit }

    public class DrawableTraits
    {
        internal DrawableTraits()
        {
        }
    }

    public class WorldDraw
    {
        internal WorldDraw()
        {
        }

        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }

    public class ViewportDraw
    {
        internal ViewportDraw()
        {
        }
    }

    /// <summary>Keeps the primitives drawn on it.</summary>
    public class Geometry
    {
        readonly List<DrawnImage> _images = new List<DrawnImage>();

        internal Geometry()
        {
        }

        /// <summary>The images drawn, in order.</summary>
        public IList<DrawnImage> Images => _images.AsReadOnly();

        /// <summary>Returns false: drawing is never aborted.</summary>
        public bool Image(ImageBGRA32 imageSource, Point3d position, Vector3d u, Vector3d v, TransparencyMode transparencyMode)
        {
            _images.Add(new DrawnImage(imageSource, position, u, v, transparencyMode));
            return false;
        }
    }

    public class WorldGeometry : Geometry
    {
        internal WorldGeometry()
        {
        }
    }

    /// <summary>Not in the AutoCAD API: one Geometry.Image call as the stand-in keeps it.</summary>
    public class DrawnImage
    {
        internal DrawnImage(ImageBGRA32 image, Point3d position, Vector3d u, Vector3d v, TransparencyMode transparencyMode)
        {
            Image = image;
            Position = position;
            U = u;
            V = v;
            TransparencyMode = transparencyMode;
        }

        public ImageBGRA32 Image { get; }
        public Point3d Position { get; }
        public Vector3d U { get; }
        public Vector3d V { get; }
        public TransparencyMode TransparencyMode { get; }
    }

    /// <summary>Pixels as 32-bit blue, green, red, alpha, row by row from the top.</summary>
    public class ImageBGRA32
    {
        public ImageBGRA32(uint width, uint height, IntPtr imageData)
        {
            Width = width;
            Height = height;
            ImageData = imageData;
        }

        public uint Width { get; }
        public uint Height { get; }
        public IntPtr ImageData { get; }
    }

    public enum TransientDrawingMode { DirectTopmost, Highlight }

    public class TransientManager
    {
        readonly List<Drawable> _transients = new List<Drawable>();
        readonly Dictionary<Drawable, WorldDraw> _drawn = new Dictionary<Drawable, WorldDraw>();

        /// <summary>The transient manager of the active document; null while no document is open.</summary>
        public static TransientManager CurrentTransientManager =>
            ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.TransientManager;

        /// <summary>The transients shown now, in the order they were added.</summary>
        public IList<Drawable> Transients => _transients.AsReadOnly();

        /// <summary>What a shown transient drew when it was last added or updated.</summary>
        public WorldDraw Drawn(Drawable drawable) => _drawn[drawable];

        public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            if (drawable == null || _transients.Contains(drawable))
                return false;
            _transients.Add(drawable);
            Draw(drawable);
            return true;
        }

        public void UpdateTransient(Drawable drawable, IntegerCollection viewportNumbers)
        {
            if (_transients.Contains(drawable))
                Draw(drawable);
        }

        public bool EraseTransient(Drawable drawable, IntegerCollection viewportNumbers)
        {
            _drawn.Remove(drawable);
            return _transients.Remove(drawable);
        }

        void Draw(Drawable drawable)
        {
            var wd = new WorldDraw();
            drawable.SetAttributes(new DrawableTraits());
            if (!drawable.WorldDraw(wd))
                drawable.ViewportDraw(new ViewportDraw());
            _drawn[drawable] = wd;
        }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        /// <summary>Nothing is buffered: a transient is drawn when it is added or updated.</summary>
        public static void FlushGraphics()
        {
        }

        /// <summary>Copies the bitmap's pixels into new memory (never freed by the stand-in).</summary>
        public static GraphicsInterface.ImageBGRA32 ConvertBitmapToAcGiImageBGRA32(Bitmap bitmap)
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var pixels = new byte[data.Stride * data.Height];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                IntPtr imageData = Marshal.AllocHGlobal(pixels.Length);
                Marshal.Copy(pixels, 0, imageData, pixels.Length);
                return new GraphicsInterface.ImageBGRA32((uint)bitmap.Width, (uint)bitmap.Height, imageData);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
