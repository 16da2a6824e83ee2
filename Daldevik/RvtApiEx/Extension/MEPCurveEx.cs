using Autodesk.Revit.DB;
using System.Linq;

namespace RvtApiEx.Extension
{
    public static class MEPCurveEx
    {
        /// <summary>
        /// The curve's free connector nearest the point, so a new run drawn from there joins it.
        /// Null when both ends are already connected.
        /// </summary>
        public static Connector GetMepCurveConnector(this MEPCurve mepCurve, XYZ point)
        {
            return mepCurve.ConnectorManager.Connectors.Cast<Connector>()
                .Where(o => !o.IsConnected)
                .OrderBy(o => o.Origin.DistanceTo(point))
                .FirstOrDefault();
        }
    }
}
