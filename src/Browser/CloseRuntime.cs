namespace BelveNex.Plugins.Dissection.Runtime.Activities.Browser {
	using System;
	using BelveNex.Plugins.Dissection.Binders.Browser;
	using BelveNex.Plugins.Dissection.Shelob.Adapters;
	using BelveNex.Plugins.Runtime;
	using BelveNex.Resources.Plugins.Web;

	/// <summary>
	/// 	Structure representing the CloseBinder activityruntime class
	/// </summary>
	[ActivityRuntime(Executes = typeof(BelveNex.Plugins.Dissection.Activities.Browser.CloseActivity))]
	public class CloseRuntime : ActivityRuntime {
		/// <summary>
		/// 	Called by the Activity Manager when executing the activity.
		/// </summary>
		/// <remarks>
		/// 	This method should be used to implement the behavior of the activity when executed or run.
		/// </remarks>
		/// <param name = "args">Both passed-in and return values for the ExecuteStep method</param>
		/// <exception cref = "BelveNex.Plugins.Runtime.AmAbortException">
		/// 	If a task abort has been requested in the middle of execution, then this <see cref = "AmAbortException" />
		/// 	will be thrown.
		/// </exception> 
		/// <exception cref = "BelveNex.Plugins.BelveNexException">
		/// 	Throws a specialized exception if a non-recoverable error occurs during execution
		/// 	The exception language Id correlates to an error that appears in the activity error console.
		/// </exception>
		protected override void ExecuteStep(ExecuteArgs args) {
			CloseBinder binder = (CloseBinder)args.Binder;

			this.Log(R.ActivityRunningBrowserClose);
			this.Progress = 50;
			String sessName = binder.SessionName;
			// The session must exist; the cast assumes it holds a BrowserAdapter, as stored by
			// Open or Attach.
			BrowserAdapter adapter = (BrowserAdapter)this.GetSession(sessName);
			// The window is closed before the session is removed, so a failed close leaves the
			// session in place for another try.
			adapter.CloseWindow();
			this.RemoveSession(sessName);
		}
	}
}
