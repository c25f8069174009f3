/*
 * Switches a named browser session to another tab using the binder's SearchBy mode and Value,
 * after confirming the session is still valid; progress moves through 20, 50 and then 90.
 */
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Utilities;
using BelveNex.Resources.Plugins.Web;
using System;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium
{
    [ActivityRuntime(Executes = typeof(SwitchTabActivity))]
    public class SwitchTabRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            SwitchTabBinder binder = (SwitchTabBinder)args.Binder;
            Log(R.ActivityRunningBrowserSwitchTab);
            Progress = 20;

            string sessionName = binder.SessionName;
            BrowserAdapter browser = (BrowserAdapter)GetSession(sessionName);
            // A closed or invalid browser stops the step before any switch is tried, with an error
            // that names the session.
            if (!browser.IsValid)
                throw new ActivityException(BrowserError.BrowserClosed_f, R.ErrorBrowserClosed_f, sessionName);

            this.Progress = 50;
            browser.SwitchTab(binder.SearchBy, binder.Value);
            
            this.Progress = 90;
        }
    }
}
