/*
 * Copies the current page source of a named browser session into a workflow variable, after
 * checking that the browser is still valid; the variable name comes from the binder and is logged
 * before the session lookup.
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
    [ActivityRuntime(Executes = typeof(ExtractSourceActivity))]
    public class ExtractSourceRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ExtractSourceBinder binder = (ExtractSourceBinder)args.Binder;
            string sessionName = binder.SessionName;
            string resultVariableName = binder.RResultVariable;
            Log(R.ActivityRunningBrowserExtractSource_f, resultVariableName);
            Progress = 30;

            BrowserAdapter browser = (BrowserAdapter)GetSession(sessionName);
            // An invalid browser stops the step with the closed-browser error carrying the session
            // name, so the variable is left unchanged.
            if (!browser.IsValid)
                throw new ActivityException(BrowserError.BrowserClosed_f, R.ErrorBrowserClosed_f, sessionName);

            this.Progress = 60;
            UpdateVariable(resultVariableName, browser.Source);
        }
    }
}
