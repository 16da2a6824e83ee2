/*
 * Marker attribute for enum fields; GetModelType returns null for a member that carries it.
 */
using System;

namespace Daldevik.Database.Attribs
{
    [AttributeUsage(AttributeTargets.Field)]
    public class IgnoreTable : Attribute
    {

    }
}
