using System;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Daldevik.Utility;
using RvtApiEx;

namespace Daldevik.Rvt.APIUtility
{
	/// <summary>
	/// Runs code asked for by the modeless pane against the active document. Revit itself only
	/// accepts API calls from its own context (an ExternalEvent raised from the pane); the API
	/// this assembly is built on has no such event, so the body runs at once on the caller's
	/// thread and the returned task is already complete.
	/// </summary>
	public class RvtModlessCommand : IDisposable
	{
		/// <summary>
		/// The body always gets a transaction named <paramref name="name"/> (null only without an
		/// active document). WithTransaction starts it and commits it afterwards if the body left
		/// it open; WithoutTransaction leaves it unstarted, so the body opens its own transactions
		/// and its RollBack calls on it do nothing. An exception rolls back what is still open and
		/// gives a failed report.
		/// </summary>
		public Task<ServiceReport> Execute(string name, Action<Transaction> body, TransactionKind kind)
		{
			var report = new ServiceReport();
			Transaction transaction = null;
			try
			{
				Document doc = RvtApi.UiApp == null ? null : RvtApi.Doc;
				if (doc != null)
					transaction = new Transaction(doc, name);
				if (kind == TransactionKind.WithTransaction)
				{
					if (transaction == null)
						throw new InvalidOperationException("No active document.");
					transaction.Start();
				}

				body(transaction);

				if (transaction != null && transaction.HasStarted())
					transaction.Commit();
			}
			catch (Exception ex)
			{
				Log.LogException(ex, Severity.Warning, "Error {" + name + "}", DebugLog.Release);
				report.Failed(name + " || " + ex.Message);
			}
			finally
			{
				transaction?.Dispose();
			}
			return Task.FromResult(report);
		}

		public void Dispose()
		{
		}
	}
}
