/*
 * Turns a parameter value into text according to its storage type. Integers and raw doubles use
 * ToString, while doubles with projectUnits use AsValueString, which is formatted in the project's
 * units. StripUnits is applied to numeric text on request, never to strings. Element id values
 * become the referenced element's Name, falling back to the id's text.
 */
using Autodesk.Revit.DB;
using Daldevik.Utility.Extensions;

namespace RvtApiEx.Extension
{
    public static class ParameterEx
    {
        /// <summary>
        /// Parses parameter value regardless it's type directly into string: type safe
        /// </summary>
        public static string ParseParameter(this Parameter param, Document doc, bool projectUnits, bool stripUnits)
        {
            string text = null;
            // A null parameter yields an empty string rather than an exception.
            if (param == null)
                return string.Empty;

            switch (param.StorageType)
            {
                case StorageType.Integer:
                    text = param.AsInteger().ToString();
                    if (stripUnits) text = text.StripUnits();
                    break;

                case StorageType.String:
                    text = param.AsString();
                    break;

                case StorageType.Double:
                    if (projectUnits)
                    {
                        text = param.AsValueString();
                        if (stripUnits) text = text.StripUnits();
                    }
                    else
                    {
                        // The raw value is in Revit internal units, so a 1 m length prints as
                        // about 3.28 (feet).
                        text = param.AsDouble().ToString();
                        if (stripUnits) text = text.StripUnits();
                    }
                    break;

                case StorageType.ElementId:
                    ElementId id = param.AsElementId();
                    // An id that resolves to no element falls through to the id's own text.
                    if (id != null)
                    {
                        Element name = doc.GetElement(id);
                        if (name != null)
                        {
                            text = name.Name;
                            // These casts read the same Name property as the line above.
                            if (name is Material) text = (name as Material).Name;
                            if (name is Level) text = (name as Level).Name;
                            if (name is Autodesk.Revit.DB.Architecture.Room) text = (name as Autodesk.Revit.DB.Architecture.Room).Name;
                            if (name is Autodesk.Revit.DB.Mechanical.Space) text = (name as Autodesk.Revit.DB.Mechanical.Space).Name;
                            if (name is Phase) text = (name as Phase).Name;

                            if (text == null) text = name.Name;
                            // This returns directly, skipping the empty-string substitution at the
                            // end.
                            return text;
                        }
                    }
                    text = param.AsElementId().ToString();
                    break;

                // Other storage types, such as None, are read with AsString.
                default: text = param.AsString(); break;
            }
            if (text == null) return string.Empty;
            return text;
        }
    }
}
