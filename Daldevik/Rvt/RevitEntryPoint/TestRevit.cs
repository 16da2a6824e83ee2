/*
 * Declares an empty class whose only member is a constructor that does nothing.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using DrawingPath = System.Drawing.Drawing2D.GraphicsPath;

namespace Daldevik.Rvt.RevitEntryPoint
{
    public class TestRevit
    {
        public TestRevit()
        {
            
        }
    }
}
