/*
 * Attaches a title string to a property, exposed read-only through Title.
 */
using System;

namespace Daldevik.Core.Mvvm.Attribes;

[AttributeUsage(AttributeTargets.Property)]
public class FilterAtt : Attribute
{
    public FilterAtt(string title)
    {
        Title = title;
    }

    public string Title { get; }
}
