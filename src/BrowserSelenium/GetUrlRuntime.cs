/*
 * Reads the current URL of a named browser session into a variable. Before reading, it fails with
 * a session-invalid error if the adapter reports that it is no longer valid.
 */
#region Using Directives

using BelveNex.Plugins;
using BelveNex.Plugins.Dissection;
using BelveNex.Plugins.Dissection.Actions;
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Plugins.Utilities;
using BelveNex.Utilities.WinApi;
using System;
using System.Windows.Forms;
using ActivityResources = BelveNex.Resources.Plugins.Web.R;

#endregion

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium
{
    [ActivityRuntime(Executes = typeof(GetUrlActivity))]
    public class GetUrlRuntime : ActivityRuntime
    {
        #region Overrides

        protected override void ExecuteStep(ExecuteArgs args)
        {
            GetUrlBinder binder = (GetUrlBinder)args.Binder;

            String sessionName = binder.SessionName;
            String resultVariable = binder.RResultVariable;

            Log(ActivityResources.ActivityRunningBrowserGetUrl_f, sessionName, resultVariable);
            Progress = 30;

            // The session is cast to BrowserAdapter. IsValid is checked first, so a closed browser
            // is reported with the session name instead of failing inside CurrentUrl.
            BrowserAdapter adapter = (BrowserAdapter)GetSession(sessionName);
            if (!adapter.IsValid)
                throw new ActivityException(BrowserError.SessionInvalid, ActivityResources.ErrorBrowserClosed_f, sessionName);

            Progress = 40;

            UpdateVariable(resultVariable, adapter.CurrentUrl);
        }

        #endregion
    }
}
