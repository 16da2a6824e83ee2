using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Internal;
using System;
using System.Drawing;

namespace Daldevik.Acad.Core.API
{
    /// <summary>
    /// The markup image shown as AutoCAD transient graphics: Image is drawn from Origin along U
    /// (its width) and V (its height; negative, so the image hangs down from Origin). AutoCAD draws it
    /// through the Sub* calls below, made when the transient is added or updated.
    /// </summary>
    public class AcadDaldevikTransient : Drawable
    {
        public AcadDaldevikTransient(Point3d origin, Vector3d u, Vector3d v, Bitmap image) : base(IntPtr.Zero, false)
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

        public override bool IsPersistent => false;
        public override ObjectId Id => ObjectId.Null;

        protected override int SubSetAttributes(DrawableTraits traits) => (int)DrawableAttributes.None;

        /// <summary>
        /// The same image in every viewport, so no ViewportDraw is needed.
        /// </summary>
        protected override bool SubWorldDraw(WorldDraw wd)
        {
            wd.Geometry.Image(Utils.ConvertBitmapToAcGiImageBGRA32(Image), Origin, U, V,
                IsTransparent ? TransparencyMode.Transparency8Bit : TransparencyMode.TransparencyOff);
            return true;
        }

        protected override void SubViewportDraw(ViewportDraw vd)
        {
        }

        protected override int SubViewportDrawLogicalFlags(ViewportDraw vd) => 0;
    }
}
