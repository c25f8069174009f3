/*
 * Closes a tab in a named browser session. It looks up the session's adapter, stops with an error
 * if the adapter is invalid, then calls CloseTab and reports progress at 20, 50 and 90.
 */
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Runtime;
using R = BelveNex.Resources.Plugins.Web.R;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium;

[ActivityRuntime(Executes = typeof(CloseTabActivity))]
public class CloseTabRuntime : ActivityRuntime
{
	#region implemented abstract members of ActivityRuntime

	protected override void ExecuteStep(ExecuteArgs args)
	{
		var activityBinder = (CloseTabBinder) args.Binder;

		Log(R.ActivityRunningBrowserCloseTab);
		Progress = 20;

		var sessionName = activityBinder.SessionName;

		// The cast needs the session to hold a BrowserAdapter; any other session object throws
		// InvalidCastException here.
		var adapter = (BrowserAdapter) GetSession(sessionName);
		if (!adapter.IsValid)
		{
			throw new ActivityException(BrowserError.ElementAccessFail, R.ErrorBrowserClosed_f, sessionName);
		}

		Progress = 50;

		adapter.CloseTab();

		Progress = 90;
	}

	#endregion
}
