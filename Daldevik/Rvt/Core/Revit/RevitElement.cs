/*
 * Lists element kinds with None as the zero default; some members carry Description attributes
 * that hold readable text naming the types they cover.
 */
using System.ComponentModel;

namespace Daldevik.Rvt.Core.Revit
{
    public enum RevitElement
    {
        None,
        [Description("Basic Wall, Curtain Wall,Stacked Wall")]
        Walls,
        Floors,
        CableTrays,
        [Description("Rectangular Duct")]
        Ducts,
        [Description("Conduit with Fittings, Conduit without Fittings")]
        Conduits,
        [Description("Pipe Types")]
        Pipes,
        Railing,
        [Description("Detail Lines")]
        DetailCurves,
        Text
    }
}
