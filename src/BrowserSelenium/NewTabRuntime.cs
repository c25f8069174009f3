/*
 * Opens a new tab in a named browser session. When a URL is set, it navigates there and can wait
 * until the adapter reports ready. Progress goes to 20 and 50, climbs toward 80 while waiting,
 * then ends at 90.
 */
using System;
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Utilities;
using R = BelveNex.Resources.Plugins.Web.R;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium;

[ActivityRuntime(Executes = typeof(NewTabActivity))]
public class NewTabRuntime : ActivityRuntime
{
	#region implemented abstract members of ActivityRuntime

	protected override void ExecuteStep(ExecuteArgs args)
	{
		var activityBinder = (NewTabBinder) args.Binder;

		Log(R.ActivityRunningBrowserNewTab);
		Progress = 20;

		var sessionName = activityBinder.SessionName;

		var adapter = (BrowserAdapter) GetSession(sessionName);
		if (!adapter.IsValid)
		{
			throw new ActivityException(BrowserError.ElementAccessFail, R.ErrorBrowserClosed_f, sessionName);
		}

		Progress = 50;

		// The new tab is given an empty string. The binder's URL is loaded by a separate call, and
		// a blank or whitespace URL skips both the navigation and the wait.
		adapter.NewTab("");

		if (!string.IsNullOrWhiteSpace(activityBinder.Url))
		{
			adapter.NavigateTo(activityBinder.Url);
			if (activityBinder.FinishLoading)
			{
				Log(R.BrowserWaiting);
				var tcr = new TimeConstrainedRepeater(TimeSpan.FromMilliseconds(500));
				var successful = false;

				try
				{
					successful = tcr.DoWhile(() =>
					{
						PumpMessages();

						if (IsTaskAborting)
						{
							throw new AmAbortException();
						}

						// Starting from 50, progress rises by 5 per poll until it reaches 80 after
						// six polls, then holds there.
						if (Progress < 80)
						{
							Progress += 5;
						}

						return adapter.IsReady;
					});
				}
				catch (Exception e) when (e is not AmAbortException)
				{
					throw new ActivityException(BrowserError.NavigationFailed, R.ErrorBrowserPageLoadFailed);
				}

				if (!successful)
				{
					throw new ActivityException(BrowserError.OperationTimeout, R.ErrorBrowserWaitFailed);
				}
			}
		}

		Progress = 90;
	}

	#endregion
}
