/*
 * Duplicates the current tab of a valid browser session and waits for it to report ready. Each
 * poll pumps messages and checks for abort. An abort passes through unchanged, any other exception
 * during the wait becomes TabLoadFailed, and a wait that ends without IsReady becomes
 * OperationTimeout.
 */
using System;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Utilities;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Resources.Plugins.Web;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium
{
	[ActivityRuntime(Executes = typeof(DuplicateTabActivity))]
	public class DuplicateTabRuntime : ActivityRuntime
	{
		protected override void ExecuteStep(ExecuteArgs args)
		{
			var binder = (DuplicateTabBinder) args.Binder;
			Log(R.ActivityRunningBrowserDuplicateTab);
			Progress = 20;
			string sessionName = binder.SessionName;

			var browser = (BrowserAdapter) GetSession(sessionName);
			if (!browser.IsValid) throw new ActivityException(BrowserError.IsNotValid, R.ErrorBrowserClosed_f, sessionName);

			Progress = 50;
			browser.DuplicateTab();

			var repeater = new TimeConstrainedRepeater(TimeSpan.FromMilliseconds(500));
			bool success = false;

			try
			{
				success = repeater.DoWhile(() =>
				{
					PumpMessages();
					if (IsTaskAborting) throw new AmAbortException();
					if (Progress < 80) Progress += 5;
					return browser.IsReady;
				});
			}
			catch (Exception e) when (e is not AmAbortException)
			{
				throw new ActivityException(BrowserError.TabLoadFailed, R.ErrorBrowserPageLoadFailed);
			}

			if (!success) throw new ActivityException(BrowserError.OperationTimeout, R.ErrorBrowserWaitFailed);

			Progress = 90;
		}
	}
}
