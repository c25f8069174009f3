/*
 * Reloads the current page of a named browser session, then polls the adapter's IsReady through a
 * TimeConstrainedRepeater. An abort raised during polling ends the step, and a failed wait raises
 * an OperationTimeout error.
 */
using System;
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Utilities;
using R = BelveNex.Resources.Plugins.Web.R;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium;

[ActivityRuntime(Executes = typeof(RefreshActivity))]
public class RefreshRuntime : ActivityRuntime
{
	#region implemented abstract members of ActivityRuntime

	protected override void ExecuteStep(ExecuteArgs args)
	{
		var activityBinder = (RefreshBinder) args.Binder;

		Log(R.ActivityRunningBrowserRefresh);
		Progress = 20;

		var sessionName = activityBinder.SessionName;

		var adapter = (BrowserAdapter) GetSession(sessionName);
		if (!adapter.IsValid)
		{
			throw new ActivityException(BrowserError.ElementAccessFail, R.ErrorBrowserClosed_f, sessionName);
		}

		Progress = 50;

		adapter.Refresh();

		Progress = 70;

		// Progress enters this loop at 70 and rises by 5 per poll only while below 80, so it stops
		// at 80 after two polls (70, 75, 80).
		var tcr = new TimeConstrainedRepeater(TimeSpan.FromMilliseconds(500));
		var successful = tcr.DoWhile(() =>
		{
			// Checked on each poll so an abort ends the wait instead of polling on.
			if (IsTaskAborting)
			{
				throw new AmAbortException();
			}

			if (Progress < 80)
			{
				Progress += 5;
			}

			return adapter.IsReady;
		});

		// A false result from DoWhile becomes an OperationTimeout error.
		if (!successful)
		{
			throw new ActivityException(BrowserError.OperationTimeout, R.ErrorBrowserWaitFailed);
		}

		Progress = 90;
	}

	#endregion
}
