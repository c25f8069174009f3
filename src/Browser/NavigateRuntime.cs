namespace BelveNex.Plugins.Dissection.Runtime.Activities.Browser {
	using System;
	using BelveNex.Plugins.Dissection.Binders.Browser;
	using BelveNex.Plugins.Dissection.Shelob.Adapters;
	using BelveNex.Plugins.Runtime;
	using BelveNex.Plugins.Utilities;
	using BelveNex.Resources.Plugins.Web;

	/// <summary>
	/// 	Structure representing the NavigateBinder activityruntime class
	/// </summary>
	[ActivityRuntime(Executes = typeof(BelveNex.Plugins.Dissection.Activities.Browser.NavigateActivity))]
	public class NavigateRuntime : ActivityRuntime {
		/// <summary>
		/// 	Called by the Activity Manager when executing the activity.
		/// </summary>
		/// <remarks>
		/// 	This method should be used to implement the behavior of the activity when executed or run..
		/// </remarks>
		/// <param name = "args">Both passed-in and return values for the ExecuteStep method</param>
		/// <exception cref="AmAbortException">If a task abort has been requested in the middle of execution, then this <see cref="AmAbortException"/> will be thrown.
		/// </exception> 
		/// <exception cref = "BelveNex.Plugins.BelveNexException">
		/// 	Throws a specialized exception if a non-recoverable error occurs during execution
		/// 	The exception language Id correlates to an error that appears in the activity error console.
		/// </exception>
		protected override void ExecuteStep(ExecuteArgs args) {
			NavigateBinder binder = (NavigateBinder)args.Binder;

			String sessName = binder.SessionName;
			String url = binder.RUrl;
			this.Log(R.ActivityRunningBrowserNavigate_f, url);

			this.Progress = 30;
			BrowserAdapter adapter = (BrowserAdapter)this.GetSession(sessName);

			this.Progress = 40;
			// Navigation only starts the load; readiness is polled below.
			adapter.NavigateTo(url);

			// Wait for browser to finish loading
			this.Log(R.BrowserWaiting);
			// The repeater polls about every 500 ms until IsReady or its time limit ends.
			var repeater = new TimeConstrainedRepeater(TimeSpan.FromMilliseconds(500));
			Boolean result = repeater.DoWhile(delegate() {
				// Abort is checked on each poll so a long load can be cancelled.
				if(this.IsTaskAborting) throw new AmAbortException();
				// Progress rises by 5 per poll but stops at 80, from 40 in eight polls.
				if(this.Progress < 80) this.Progress += 5;
				// Wait for the bar to load it's state
				return adapter.IsReady;
			});
			// A false result means the page never reported ready within the limit.
			if(!result) throw new ActivityException(BrowserError.WaitFailed, R.ErrorBrowserWaitFailed);
		}
	}
}
