/*
 * Declares the embedded COM types for the sheet set component library: the event codes it reports,
 * a component that names its type, an enumerator over components, an event sink, and the base
 * persist interface that reaches the owning database.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ACSMCOMPONENTS24Lib
{
	/// <summary>
	/// Members take implicit values 0 through 27 in declaration order, so the order must match the
	/// codes the COM side sends.
	/// </summary>
	[TypeIdentifier("7cc328b4-eb05-4611-b602-d23eaead2b2e", "ACSMCOMPONENTS24Lib.AcSmEvent")]
	public enum AcSmEvent
	{
		SHEET_ADDED,
		SHEET_DELETED,
		SHEET_SUBSET_CREATED,
		SHEET_SUBSET_DELETED,
		SHEET_SELECTION_SET_CREATED,
		SHEET_SELECTION_SET_DELETED,
		SHEET_VIEW_CREATED,
		SHEET_VIEW_DELETED,
		SHEET_VIEW_CATEGORY_CREATED,
		SHEET_VIEW_CATEGORY_DELETED,
		MODEL_RESOURCE_ADDED,
		MODEL_RESOURCE_DELETED,
		CALLOUT_BLOCK_ADDED,
		CALLOUT_BLOCK_DELETED,
		SHEETS_RENUMBERED,
		ACSM_DATABASE_CREATED,
		ACSM_DATABASE_OPENED,
		ACSM_DATABASE_IS_CLOSING,
		ACSM_DATABASE_WATCH_ERROR,
		ACSM_DATABASE_LOCKED,
		ACSM_DATABASE_UNLOCKED,
		ACSM_DATABASE_CHANGED,
		ACSM_DATABASE_INITNEW_BEGIN,
		ACSM_DATABASE_INITNEW_FAILED,
		ACSM_DATABASE_INITNEW_COMPLETE,
		ACSM_DATABASE_LOAD_BEGIN,
		ACSM_DATABASE_LOAD_FAILED,
		ACSM_DATABASE_LOAD_COMPLETE
	}

	/// <summary>
	/// For these IUnknown interfaces the method order fixes the vtable slots, so methods must not
	/// be reordered or inserted.
	/// </summary>
	[ComImport]
	[Guid("50348BBF-D25A-4D6B-96AD-325E35219313")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeIdentifier]
	public interface IAcSmComponent : IAcSmPersist
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetTypeName();
	}

	[ComImport]
	[Guid("18509CA0-169A-4554-B954-96179381382E")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeIdentifier]
	public interface IAcSmEnumComponent
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IAcSmComponent Next();
	}

	[ComImport]
	[Guid("281DC0F8-F04D-42AE-8889-C7F2A8F18101")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeIdentifier]
	public interface IAcSmEvents
	{
		/// <summary>
		/// Callback receiving an event code and the component it concerns, passed as its persist
		/// interface.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnChanged([In] AcSmEvent eventcode, [In] [MarshalAs(UnmanagedType.Interface)] IAcSmPersist comp);
	}

	[ComImport]
	[Guid("1A9F1E7F-3134-4B11-AB65-9CA5730EF89B")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeIdentifier]
	public interface IAcSmPersist
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		AcSmDatabase GetDatabase();
	}

}
