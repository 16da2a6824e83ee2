using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Daldevik.Utility;
using RvtApiEx;

namespace Daldevik.Rvt.APIUtility
{
	/// <summary>
	/// Runs code asked for by the modeless pane against the active document. Revit only accepts
	/// API calls from its own context, so each body is queued and the ExternalEvent is raised; the
	/// returned task completes when Revit runs this handler.
	/// </summary>
	public class RvtModlessCommand : IExternalEventHandler, IDisposable
	{
		readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

		/// <summary>
		/// Created in API context by RvtApi.RvtSys.Setup_ExternalEventHandler.
		/// </summary>
		public ExternalEvent ExternalEvent { get; set; }

		/// <summary>
		/// The body always gets a transaction named <paramref name="name"/> (null only without an
		/// active document). WithTransaction starts it and commits it afterwards if the body left
		/// it open; WithoutTransaction leaves it unstarted, so the body opens its own transactions
		/// and its RollBack calls on it do nothing. An exception rolls back what is still open and
		/// gives a failed report.
		/// </summary>
		public Task<ServiceReport> Execute(string name, Action<Transaction> body, TransactionKind kind)
		{
			var done = new TaskCompletionSource<ServiceReport>();
			_queue.Enqueue(() => done.SetResult(Run(name, body, kind)));
			ExternalEvent.Raise();
			return done.Task;
		}

		/// <summary>
		/// Revit runs this in API context: every body queued since the last run.
		/// </summary>
		public void Execute(UIApplication app)
		{
			while (_queue.TryDequeue(out var run))
				run();
		}

		public string GetName() => nameof(RvtModlessCommand);

		ServiceReport Run(string name, Action<Transaction> body, TransactionKind kind)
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
			return report;
		}

		public void Dispose()
		{
			ExternalEvent?.Dispose();
		}
	}
}
