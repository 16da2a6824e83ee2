/*
 * Names a choice between running inside or outside a Revit transaction.
 */
using Autodesk.Revit.DB;

namespace Daldevik.Rvt.APIUtility
{
	public enum TransactionKind
	{
		WithTransaction,
		WithoutTransaction
	}
}
