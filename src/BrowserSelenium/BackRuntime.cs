/*
 * Navigates a browser session back one page and waits for the page to become ready. The session
 * must still be valid, otherwise IsNotValid is raised with the session name. After Back, a
 * repeater polls IsReady and checks for abort on each poll, and a failed wait becomes
 * PageLoadFailed.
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
	[ActivityRuntime(Executes = typeof(BackActivity))]
	public class BackRuntime : ActivityRuntime
	{
		protected override void ExecuteStep(ExecuteArgs args)
		{
			var binder = (BackBinder) args.Binder;
			Log(R.ActivityRunningBrowserBack);
			Progress = 20;
			string sessionName = binder.SessionName;

			var browser = (BrowserAdapter) GetSession(sessionName);
			if (!browser.IsValid) throw new ActivityException(BrowserError.IsNotValid, R.ErrorBrowserClosed_f, sessionName);

			Progress = 50;
			browser.Back();
			Progress = 70;

			var repeater = new TimeConstrainedRepeater(TimeSpan.FromMilliseconds(500));
			bool success = repeater.DoWhile(() =>
			{
				if (IsTaskAborting) throw new AmAbortException();
				// From 70, progress climbs by 5 per poll to at most 80, then is set to 90 once the
				// page is ready.
				if (Progress < 80) Progress += 5;
				return browser.IsReady;
			});
			if (!success) throw new ActivityException(BrowserError.PageLoadFailed, R.ErrorBrowserWaitFailed);
			Progress = 90;
		}
	}
}
