/*
 * Marker attribute that EnumManager uses to pick out table classes in the assembly.
 */
using System;

namespace Daldevik.Database.Attribs
{
    [AttributeUsage(System.AttributeTargets.Class)]
    public class SQLTable : Attribute
    {

    }
}
