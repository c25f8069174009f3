/*
 * Waits for a browser session to report ready, then optionally waits a fixed number of seconds
 * more. The repeater, created with a 500 ms interval, polls browser.IsReady and a failed wait
 * becomes PageLoadFailed. The same repeater is then switched to one-second steps with a timeout of
 * RDelayTime seconds.
 */
using System;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Dissection.Activities.Browser;
using BelveNex.Plugins.Dissection.Binders.Browser;
using System.Threading;
using BelveNex.Plugins.Utilities;
using BelveNex.Resources.Plugins.Web;
using BelveNex.Plugins.Dissection.Shelob.Adapters;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Browser
{
	[ActivityRuntime(Executes = typeof(StateActivity))]
	public class StateRuntime : ActivityRuntime
	{
		protected override void ExecuteStep(ExecuteArgs args)
		{
			var binder = (StateBinder) args.Binder;
			string session = binder.SessionName;

			Log(R.ActivityRunningBrowserState);
			Progress = 30;

			var browser = (BrowserAdapter) GetSession(session);
			var repeater = new TimeConstrainedRepeater(TimeSpan.FromMilliseconds(500));
			bool success = repeater.DoWhile(() =>
			{
				if (IsTaskAborting) throw new AmAbortException();
				// Starting from 30, progress rises by 5 per poll and stops at 90.
				if (Progress < 90) Progress += 5;
				return browser.IsReady;
			});
			if (!success) throw new ActivityException(BrowserError.PageLoadFailed, R.ErrorBrowserWaitFailed);

			int customDelay = binder.RDelayTime;
			if (customDelay > 0)
			{
				Log(R.ActivityRunningBrowserStateCustomWait_f, customDelay);
				repeater.Delay = TimeSpan.FromSeconds(1);
				repeater.Timeout = TimeSpan.FromSeconds(customDelay);
				repeater.DoWhile(() =>
				{
					if (IsTaskAborting) throw new AmAbortException();
					if (Progress < 90) Progress += 5;
					// Always false, so this wait ends only at the timeout or on abort; its result
					// is ignored and the step completes normally.
					return false;
				});
			}
		}
	}
}
