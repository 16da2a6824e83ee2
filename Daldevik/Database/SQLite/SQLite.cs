using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace Daldevik.Database.SQLite
{
#region Constants and Enums

    /// <summary>
    /// Flags passed to the connection constructor or when calling CreateTable.
    /// </summary>
    [Flags]
    public enum CreateFlags
    {
        /// <summary>
        /// Indicates that no special options are set.
        /// </summary>
        None = 0,
        /// <summary>
        /// Implicitly turns properties ending in the string 'ID' into Primary Keys.  Not required when using the <see cref="PrimaryKeyAttribute"/> attribute.
        /// </summary>
        ImplicitPK = 0x1,
        /// <summary>
        /// Implicitly turns properties ending in the name of other classes into columns that relate to the those classes primary keys.  For example:
        /// if you define a class with a property MyId and your classes Primary Key is MyId, the implicit index will link those two properties during CreateTable.  Not required when using the <see cref="PrimaryKeyAttribute"/> attribute.
        /// </summary>
        ImplicitIndex = 0x2,
        /// <summary>
        /// Performs both ImplicitPK and ImplicitIndex during CreateTable.
        /// </summary>
        AllImplicit = ImplicitPK | ImplicitIndex,
        /// <summary>
        /// Automatically sets the PrimaryKey property to be autoincremented. For sqlite this a combination of the INTEGER and PRIMARY KEY directives on the columns you've specified.
        /// </summary>
        AutoIncPK = 0x4,
        /// <summary>
        /// Creates the virtual table using FTS3
        /// </summary>
        FullTextSearch3 = 0x100,
        /// <summary>
        /// Creates the virtual table using FTS4
        /// </summary>
        FullTextSearch4 = 0x200
    }

    /// <summary>
    /// Represents the result of a CreateTable call.
    /// </summary>
    public enum CreateTableResult
    {
        /// <summary>
        /// The table was created.
        /// </summary>
        Created,
        /// <summary>
        /// The table already existed and doesn't have any migrations pending.
        /// </summary>
        Migrated
    }

    /// <summary>
    /// Type of change made to a database table.
    /// </summary>
    public enum NotifyTableChangedAction
    {
        /// <summary>
        /// A row was inserted into the table.
        /// </summary>
        Insert,
        /// <summary>
        /// A row in the table was updated.
        /// </summary>
        Update,
        /// <summary>
        /// A row was removed from the table (i.e. deleted).
        /// </summary>
        Delete
    }

    /// <summary>
    /// Flags to pass to SQLiteConnection constructor
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        /// <summary>
        /// Access flags are combined with |. For example, ReadWrite | Create = 0x6.
        /// </summary>
        ReadOnly = 0x00000001, /// <summary>
                               /// The database is opened for reading only.
                               /// </summary>
        ReadWrite = 0x00000002, /// <summary>
                                /// The database is opened for reading and writing if possible, or reading only if
                                /// the file is write protected by the operating system.
                                /// </summary>
        Create = 0x00000004, /// <summary>
                             /// The database is created if it does not already exist
                             /// </summary>
        NoMutex = 0x00008000, /// <summary>
                              /// The new database connection will use the "multi-thread" threading mode.
                              /// </summary>
        FullMutex = 0x00010000, /// <summary>
                                /// The new database connection wil use the "serialized" threading mode.
                                /// </summary>
        SharedCache = 0x00020000, /// <summary>
                                  /// The database will be opened using a shared cache
                                  /// </summary>
        PrivateCache = 0x00040000, /// <summary>
                                   /// The database will be opened using a private cache
                                   /// </summary>
        ProtectionComplete = 0x00100000, ProtectionCompleteUnlessOpen = 0x00200000,
        /// <summary>
        /// This equals the two preceding protection values ORed together, so the protection values
        /// form a numeric field. Test them by equality after masking, not by single bits.
        /// </summary>
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
        ProtectionNone = 0x00400000
    }

#endregion
}
