using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using System.Drawing;

namespace Daldevik.Acad.Core.API
{
    /// <summary>
    /// The markup image shown as AutoCAD transient graphics: Image is drawn from Origin along U
    /// (its width) and V (its height; negative, so the image hangs down from Origin).
    /// </summary>
    public class AcadDaldevikTransient : Drawable
    {
        public AcadDaldevikTransient(Point3d origin, Vector3d u, Vector3d v, Bitmap image)
        {
            Origin = origin;
            U = u;
            V = v;
            Image = image;
        }

        public Point3d Origin { get; }
        public Vector3d U { get; }
        public Vector3d V { get; }
        public Bitmap Image { get; }

        /// <summary>
        /// Lets the drawing show through the image (blend or highlight on).
        /// </summary>
        public bool IsTransparent { get; set; }
    }
}
