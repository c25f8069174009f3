/*
 * Runs the close-browser activity: it logs the step, sets progress to 50, looks up the browser
 * session by its binder name and then removes that name from the runtime's sessions.
 */
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Utilities;
using BelveNex.Resources.Plugins.Web;
using System;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium
{
    [ActivityRuntime(Executes = typeof(CloseActivity))]
    public class CloseRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            CloseBinder binder = (CloseBinder)args.Binder;
            Log(R.ActivityRunningBrowserClose);
            Progress = 50;

            string sessionName = binder.SessionName;
            BrowserAdapter browser = (BrowserAdapter)GetSession(sessionName);
            // The session is looked up before removal, and the cast to BrowserAdapter throws for a
            // session of another type, so such a session is never removed.
            RemoveSession(sessionName);
        }
    }
}
