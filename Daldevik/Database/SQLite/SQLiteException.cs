/*
 * Defines exceptions that carry an SQLite result code. Their constructors are protected, so
 * instances come only from the static New factories. The not-null variant also records which
 * mapped columns are not nullable yet hold null on the object being written, provided both the
 * mapping and the object are given; otherwise Columns stays null. Columns is a deferred LINQ
 * query, so the values are read when it is enumerated, not when the exception is built.
 */
using System;
using SQLite;
using System.Linq;

namespace Daldevik.Database.SQLite
{
    public class SQLiteException : Exception
    {
        public SQLite3.Result Result { get; private set; }

        protected SQLiteException (SQLite3.Result r, string message) : base(message)
        {
            Result = r;
        }

        public static SQLiteException New (SQLite3.Result r, string message)
        {
            return new SQLiteException (r, message);
        }
    }

    public class NotNullConstraintViolationException : SQLiteException
    {
        public System.Collections.Generic.IEnumerable<TableMapping.Column> Columns { get; protected set; }

        protected NotNullConstraintViolationException (SQLite3.Result r, string message)
            : this (r, message, null, null)
        {
        }

        protected NotNullConstraintViolationException (SQLite3.Result r, string message, TableMapping mapping, object obj)
            : base (r, message)
        {
            if (mapping != null && obj != null) {
                this.Columns = from c in mapping.Columns
                               where !c.IsNullable && c.GetValue(obj) == null
                               select c;
            }
        }

        /// <summary>
        /// new hides the base New, so calling New on this type returns the derived exception.
        /// </summary>
        public static new NotNullConstraintViolationException New (SQLite3.Result r, string message)
        {
            return new NotNullConstraintViolationException (r, message);
        }

        public static NotNullConstraintViolationException New (SQLite3.Result r, string message, TableMapping mapping, object obj)
        {
            return new NotNullConstraintViolationException (r, message, mapping, obj);
        }

        public static NotNullConstraintViolationException New (SQLiteException exception, TableMapping mapping, object obj)
        {
            return new NotNullConstraintViolationException (exception.Result, exception.Message, mapping, obj);
        }
    }
}
