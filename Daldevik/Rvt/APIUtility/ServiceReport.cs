namespace Daldevik.Rvt.APIUtility
{
	/// <summary>
	/// The outcome of a Revit operation run from the pane. A failure message has the form
	/// "Title || text", which PlaceFamily2 splits into the alert's title and text.
	/// </summary>
	public class ServiceReport
	{
		public bool IsFailed { get; private set; }

		public string ErrorMessage { get; private set; }

		/// <summary>
		/// What the operation produced, e.g. the placed FamilyInstance.
		/// </summary>
		public object Model { get; set; }

		public void Failed(string msg)
		{
			IsFailed = true;
			ErrorMessage = msg;
		}
	}
}
