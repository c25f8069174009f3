/*
 * Closes every browser tab except one in a named session. It looks up the session's adapter, stops
 * if the adapter is invalid, then calls CloseOtherTabs and reports progress at 20, 50 and 90.
 */
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Runtime;
using R = BelveNex.Resources.Plugins.Web.R;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium;

[ActivityRuntime(Executes = typeof(Dissection.Activities.BrowserSelenium.CloseOtherTabsActivity))]
public class CloseOtherTabsRuntime : ActivityRuntime
{
	#region implemented abstract members of ActivityRuntime

	protected override void ExecuteStep(ExecuteArgs args)
	{
		var activityBinder = (CloseOtherTabsBinder) args.Binder;

		Log(R.ActivityRunningBrowserCloseOtherTabs);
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

		adapter.CloseOtherTabs();

		Progress = 90;
	}

	#endregion
}
