/*
 * Marker attribute for properties; it holds no data.
 */
using System;

namespace Daldevik.Database.Attribs
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PropTrack : Attribute
    {
        public PropTrack() { }
    }
}
