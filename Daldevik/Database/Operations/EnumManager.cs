/*
 * Maps between the table enum and the model classes marked with SQLTable. The matching is done by
 * name, using reflection over the executing assembly. StoreAsText is the SQLite-net attribute that
 * stores these enum values as text columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevik.Database.Abstracts;
using Daldevik.Database.SQLite;
using SQLite;
using Daldevik.Utility.Extensions;

namespace Daldevik.Database.Operations
{
    public static class EnumManager
    {
        /// <summary>
        /// Returns one enum value for each SQLTable class found in the assembly.
        /// </summary>
        public static List<DataBaseTables> Get_TableEnums()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetTypes()
                .Where(o => o.GetCustomAttributes(typeof(Attribs.SQLTable)).Any())
                .Select(o => o.GetEnum<DataBaseTables>()).ToList();
        }

        #region Enums

        [Flags, StoreAsText]
        public enum DataBaseTables : long
        {
            PdfDocument,
            PdfPage,
            Issue,
            [Attribs.IgnoreTable]
            FilterItem,
            SnapShot,
            SvgStyle,
        }

        [Flags, StoreAsText]
        public enum Language : long
        {
            English,
            Slovenian
        }



        #endregion

        public static System.Type GetModelType(this DataBaseTables dbEnum)
        {
            // For DataBaseTables.PdfPage this reads the enum field named "PdfPage", so any
            // attribute on it can be inspected.
            var field = dbEnum.GetType().GetField(dbEnum.ToString());
            var typeIgnore = field?.GetCustomAttribute<Attribs.IgnoreTable>();
      
            //if it has an ignore attribute, return null
            if(typeIgnore != null) { return null; }

            // Matches the class name exactly against the enum name. First throws if no marked
            // class has that name.
            return System.Reflection.Assembly.GetExecutingAssembly().GetTypes()
                .Where(o => o.GetCustomAttributes(typeof(Attribs.SQLTable)).Any())
                .Where(o => o.Name == dbEnum.ToString()).First();

        }
        /// <summary>
        /// Splits the value into its flags and looks up a class for each one by name. IgnoreTable
        /// is not consulted here, so every flag needs a matching SQLTable class, or First throws.
        /// </summary>
        public static IEnumerable<System.Type> GetModelTypes<T>(this Enum dbEnum) where T : Enum
        {
            var structures = new List<Type>();
            var enumNames = dbEnum.GetFlags<Enum, T>();
            var types = System.Reflection.Assembly.GetExecutingAssembly().GetTypes()
                .Where(o => o.GetCustomAttributes(typeof(Attribs.SQLTable)).Any());
            foreach (var step in enumNames)
            {
                structures.Add(types.Where(o => o.Name == step.ToString()).First());
            }
            return structures;
        }

    }
}
