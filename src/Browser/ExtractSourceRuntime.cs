namespace BelveNex.Plugins.Dissection.Runtime.Activities.Browser {
	using System;
	using BelveNex.Plugins.Dissection.Binders.Browser;
	using BelveNex.Plugins.Dissection.Shelob.Adapters;
	using BelveNex.Plugins.Runtime;
	using BelveNex.Resources.Plugins.Web;

	/// <summary>
	/// 	Structure representing the ExtractSourceBinder activityruntime class
	/// </summary>
	[ActivityRuntime(Executes = typeof(BelveNex.Plugins.Dissection.Activities.Browser.ExtractSourceActivity))]
	public class ExtractSourceRuntime : ActivityRuntime {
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
			ExtractSourceBinder binder = (ExtractSourceBinder)args.Binder;

			String sessName = binder.SessionName;
			// The source is stored whole in one variable, so large pages give large values.
			String resVarName = binder.RResultVariable;
			this.Log(R.ActivityRunningBrowserExtractSource_f, resVarName);

			this.Progress = 30;
			// The session lookup is done before the page source is read, so an unknown session
			// fails without touching the variable.
			BrowserAdapter adapter = (BrowserAdapter)this.GetSession(sessName);

			this.Progress = 60;
			// Source is the document as the adapter reports it now, which may differ from what the
			// server first sent.
			this.UpdateVariable(resVarName, adapter.Source);
		}
	}
}
