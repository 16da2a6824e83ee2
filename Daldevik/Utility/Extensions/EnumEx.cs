/*
 * Turns strings and types into enum values, reads display text from Description attributes, and
 * splits a flags value into the member values it contains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

namespace Daldevik.Utility.Extensions
{
    public static class EnumEx
    {
        /// <summary>
        /// Parsing ignores case and throws for text that names no member.
        /// </summary>
        public static T ToEnum<T>(this string val)
        {
            return (T)Enum.Parse(typeof(T), val, true);
        }
        [DebuggerStepThrough]
        public static T ToEnum<T>(this string val, T def)
        {
            try {
                if (string.IsNullOrEmpty(val)) return def;
                // IsDefined matches names case-sensitively, so "red" for a member named Red
                // returns the default even though the parse below would ignore case.
                if(!Enum.IsDefined(typeof(T), val)) return def;
                return (T)Enum.Parse(typeof(T), val, true);
            }
            catch (Exception ex)
            {
                // A T that is not an enum makes IsDefined throw; the failure is logged at Warning
                // level under Debug state and the default is returned.
                Log.LogException(ex, Severity.Warning, "", DebugLog.Debug);
                return def;
            }
        }
        public static string GetDescription(this Enum value)
        {
            // The value must be a single named member: a combined flags value turns into text such
            // as "A, B", for which GetField finds no field.
            var attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false);

            string description = "";
            if (attributes != null && attributes.Length > 0)
            {
                description = attributes[0].Description;
            }
            else
            {
                // Without the attribute, underscores become spaces, so a member Not_Set reads "Not
                // Set".
                description = value.ToString().Replace("_", " ");
            }

            return description;
        }

        public static T GetEnum<T>(this Type t) where T : Enum
        {
            // Picks the member whose name equals the type's simple name, so typeof(Circle) yields
            // T.Circle; First throws when no member matches.
            return Enum.GetValues(typeof(T)).Cast<T>().First(o=>o.ToString() == t.Name);
        }

        public static List<x> GetFlags<T, x>(this T enumModel) where T : Enum  where x: Enum
        {
            var enums = Enum.GetValues(typeof(x)).Cast<x>();
            var selection = new List<x>();
            foreach (var item in enums)
            {
                // Enum.HasFlag throws when the two values differ in type, so T and x must be the
                // same enum at run time; a member with value zero always passes.
                if (enumModel.HasFlag(item))
                {
                    selection.Add(item);
                }
            }
            return selection;
        }

        public static List<x> GetFlags<x>(this x enumModel) where x : Enum
        {
            var enums = Enum.GetValues(typeof(x)).Cast<x>();
            var selection = new List<x>();
            foreach (var item in enums)
            {
                // Each member whose bits are all set in enumModel is kept, in GetValues order; a
                // zero-valued member is always included.
                if (enumModel.HasFlag(item))
                {
                    selection.Add(item);
                }
            }
            return selection;
        }
    
    }
}
