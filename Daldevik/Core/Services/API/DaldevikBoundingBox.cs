using System.Windows;

namespace Daldevik.Core.Services.API
{
    /// <summary>
    /// An axis-aligned box given by its lower-left and upper-right corners.
    /// </summary>
    public class DaldevikBoundingBox
    {
        public DaldevikBoundingBox(Point minPoint, Point maxPoint)
        {
            MinPoint = minPoint;
            MaxPoint = maxPoint;
        }

        public Point MinPoint { get; }
        public Point MaxPoint { get; }
    }
}
