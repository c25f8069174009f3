namespace BelveNex.Plugins.Dissection.Runtime.Activities.Browser {
	using System;
	using BelveNex.Plugins.Dissection.Binders.Browser;
	using BelveNex.Plugins.Dissection.Shelob.Adapters;
	using BelveNex.Plugins.Runtime;
	using BelveNex.Resources.Plugins.Web;

	/// <summary>
	/// 	Structure representing the GetUrlBinder activityruntime class
	/// </summary>
	[ActivityRuntime(Executes = typeof(BelveNex.Plugins.Dissection.Activities.Browser.GetUrlActivity))]
	public class GetUrlRuntime : ActivityRuntime {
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
			GetUrlBinder binder = (GetUrlBinder)args.Binder;
			String sessName = binder.SessionName;
			// The result variable name is read before lookup so it can appear in the log even if
			// the session lookup fails.
			String resVarName = binder.RResultVariable;
			this.Log(R.ActivityRunningBrowserGetUrl_f, sessName, resVarName);

			this.Progress = 30;
			// Looking up a missing session fails here, before any variable is changed.
			BrowserAdapter adapter = (BrowserAdapter)this.GetSession(sessName);

			this.Progress = 40;
			// The address is read live from the browser at this moment, not from the last Navigate
			// step.
			this.UpdateVariable(resVarName, adapter.CurrentUrl);
		}
	}
}
