using System;

namespace Daldevik.Database.SQLite
{
    /// <summary>
    /// The kind of change reported when a table is modified.
    /// </summary>
    public enum NotifyTableChangedAction {
		Insert,
		Update,
		Delete
	}
	/// <summary>
	/// These are flags, so the options can be combined with OR.
	/// </summary>
	[Flags]
	public enum CreateFlags
	{
		/// <summary>
		/// Use the default creation options.
		/// </summary>
		None = 0,

		/// <summary>
		/// Create a primary key for a property named Id
		/// </summary>
		ImplicitPK = 1,

		/// <summary>
		/// Create indices for properties marked as Indexed
		/// (or ending in Id). This avoids the need for manually
		/// create indices, but prevents explicit creation.
		/// </summary>
		ImplicitIndex = 1 << 1,

		/// <summary>
		/// Combine AllImplicit flags.
		/// </summary>
		AllImplicit = ImplicitPK | ImplicitIndex,

		/// <summary>
		/// Make the primary key auto-incrementing
		/// </summary>
		AutoIncPK = 1 << 2,

		/// <summary>
		/// Create a table using the FTS3 module
		/// EXPERIMENTAL
		/// </summary>
		FullTextSearch3 = 1 << 8,

		/// <summary>
		/// Create a table using the FTS4 module
		/// EXPERIMENTAL
		/// </summary>
		FullTextSearch4 = 1 << 9				
	}

	/// <summary>
	/// Control connection properties and opening behavior.
	/// </summary>
	[Flags]
	public enum SQLiteOpenFlags
	{
		ReadOnly = 0x00000001,
		ReadWrite = 0x00000002,
		Create = 0x00000004,

		NoMutex = 0x00008000,
		FullMutex = 0x00010000,

		SharedCache = 0x00020000,
		PrivateCache = 0x00040000,

		/// <summary>
		/// The protection values occupy bits 20 to 22. They are mutually exclusive values, not
		/// separate flags.
		/// </summary>
		ProtectionCompleteUntilFirstUserAuthentication	= 3 << 20,
		ProtectionComplete                         		= 1 << 20,
		ProtectionCompleteUnlessOpen                   	= 2 << 20,
		ProtectionNone                                 	= 4 << 20
	}

	public enum CreateTableResult
	{
		Created,
		Migrated,
	}
}
