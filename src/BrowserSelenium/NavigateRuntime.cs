/*
 * Sends a named browser session to a URL, then polls the adapter until it reports that the page is
 * ready. During the wait, progress moves up from 40 and the task can be aborted. If the repeater
 * gives up before IsReady becomes true, the activity fails with a timeout error.
 */
#region Using Directives

using BelveNex.Plugins;
using BelveNex.Plugins.Dissection;
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Utilities;
using BelveNex.Utilities.WinApi;
using System;
using ActivityResources = BelveNex.Resources.Plugins.Web.R;

#endregion

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium
{
    [ActivityRuntime(Executes = typeof(NavigateActivity))]
    public class NavigateRuntime : ActivityRuntime
    {
        #region Overrides

        protected override void ExecuteStep(ExecuteArgs args)
        {
            NavigateBinder binder = (NavigateBinder)args.Binder;

            string sessionName = binder.SessionName;
            string parsedUrl = binder.RUrl;

            Log(ActivityResources.ActivityRunningBrowserNavigate_f, parsedUrl);

            Progress = 30;
            BrowserAdapter adapter = (BrowserAdapter)GetSession(sessionName);

            // The session is checked before navigating, so a browser that has already closed gives
            // a session error naming the session.
            if (!adapter.IsValid)
                throw new ActivityException(BrowserError.SessionInvalid, ActivityResources.ErrorBrowserClosed_f, sessionName);

            Progress = 40;
            adapter.NavigateTo(parsedUrl);

            Log(ActivityResources.BrowserWaiting);

            // The repeater calls the lambda repeatedly and stops once it returns true. A false
            // result from DoWhile is reported as a timeout.
            TimeConstrainedRepeater repeater = new TimeConstrainedRepeater(TimeSpan.FromMilliseconds(500));
            bool successful = repeater.DoWhile(() =>
            {
                // Like buildText, this is resource intensive, and waiting can take a while,
                // so we want to just check this periodically and not pin it in a tight loop.
                if (IsTaskAborting) throw new AmAbortException();

                // Progress through 40 - 80 here, really abitrarily beyond navigate/focus activities
                if (Progress < 80)
                    Progress += 5;

                // Returning IsReady ends the wait as soon as the browser reports the page loaded.
                return adapter.IsReady;
            });

            if (!successful)
                throw new ActivityException(BrowserError.OperationTimedOut, ActivityResources.ErrorBrowserWaitFailed);
        }

        #endregion
    }
}
