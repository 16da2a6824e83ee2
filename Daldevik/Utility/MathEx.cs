/*
 * Geometry helpers for WPF matrices and rectangles: reading a rotation angle, taking the bounding
 * union of two rectangles, finding a center point, and converting between degrees and radians.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Daldevik.Utility
{
    public static class MathEx
    {
        public static float GetRotation(this Matrix mat, bool returnRadian)
        {
            // Atan2 returns -π..π from the M21 and M11 entries, so the degree result lies in
            // -180..180; the identity matrix gives 0.
            double ang = Math.Atan2(mat.M21, mat.M11);
            if (!returnRadian)
            {
                ang = ToDegree(ang);
            }
            return (float)ang;
        }
        public static Rect MergRectangle(this Rect source, Rect tempBox)
        {
            // A rectangle counts as empty only when both sides are zero, and then the other is
            // returned; a zero-width line still takes part in the union.
            if (source.Width == 0 && source.Height == 0) return tempBox;
            if (tempBox.Width == 0 && tempBox.Height == 0) return source;
            double left = Math.Min(source.Left, tempBox.Left);
            double top = Math.Min(source.Top, tempBox.Top);
            double right = Math.Max(source.Right, tempBox.Right);
            double bot = Math.Max(source.Bottom, tempBox.Bottom);

            // For (0,0,10,10) and (5,5,10,10) the union is (0,0,15,15).
            return new Rect(new Point(left, top), new Point(right, bot));
        }
        public static Point GetCenter(this Rect rec)
        {
            // Rect(0,0,10,4) centers at (5,2).
            return new Point((rec.BottomRight.X + rec.TopLeft.X) / 2, (rec.BottomRight.Y + rec.TopLeft.Y) / 2);
        }
        public static double ToDegree(this double radian)
        {
            // π gives 180.
            return (radian * 180) / Math.PI;
        }
        public static double ToRadian(this double degree)
        {
            return (degree * Math.PI) / 180;
        }
    }
}
