// Stand-in for the AutoCAD .NET API: namespaces the code names only in using lines (nothing of them is used),
// each with one placeholder type so the namespace exists.

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { None }
}

namespace Autodesk.AutoCAD.BoundaryRepresentation
{
    public class Brep
    {
    }
}

namespace Autodesk.AutoCAD.GraphicsSystem
{
    public class Manager
    {
    }
}
