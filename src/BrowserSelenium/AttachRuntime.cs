/*
 * Attaches a session to a browser window that is already open, rather than starting a new browser.
 * It checks the session name, browser type and match criteria, then walks the visible top-level
 * windows of that browser's processes and filters them by handle, window class and title. For each
 * window that passes, it builds a Selenium adapter, attaches it and checks the URL. The first
 * adapter that passes every check is registered as a session and kept in a field, so the task-end
 * handler can dispose it when close-after-completion is set.
 */
#region Using Directives

using BelveNex.Plugins;
using BelveNex.Plugins.Dissection;
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Dissection.Shelob.Adapters.Selenium;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Utilities;
using BelveNex.Utilities.WinApi;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ActivityResources = BelveNex.Resources.Plugins.Web.R;

#endregion

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium
{
    [ActivityRuntime(Executes = typeof(AttachActivity))]
    public class AttachRuntime : ActivityRuntime
    {
        /// <summary>
        /// Holds the adapter that matched, from the moment it is chosen until task end. It is
        /// shared with Runtime_OnTaskExecutionEnded, which disposes it, and it is set back to null
        /// wherever the adapter is disposed early.
        /// </summary>
        private BrowserAdapter matchingAdapter = null;

        protected override void ExecuteStep(ExecuteArgs args)
        {
            AttachBinder binder = (AttachBinder)args.Binder;

            // The handler is subscribed before any validation, so it also runs after a failed
            // attach. In that case it finds the field null and only unsubscribes.
            if (binder.IsCloseAfterCompletion == true)
                this.Runtime.OnTaskExecutionEnded += new AmRuntime.TaskExecutionEndedEventHandler(Runtime_OnTaskExecutionEnded);

            if (String.IsNullOrEmpty(binder.SessionName))
                throw new MissingRequiredParameterException("SessionName");

            if (ContainsSession(binder.SessionName))
                throw new SessionInUseException(binder.SessionName);

            // Only browser types that can be driven through Selenium can be attached. For example,
            // a type that is launched only through the shell stops here.
            if (!SeleniumAdapter.SupportsAutomationSelenium(binder.BrowserType))
                throw new ActivityException(BrowserError.Error_UnexpectedResult, ActivityResources.ErrorBrowserUnsupported);

            Regex regexWinTitle = null;
            Regex regexUrl = null;

            if (binder.MatchByWindowTitle)
                regexWinTitle = GetRegexFromExpression(binder.WindowTitle);

            if (binder.MatchByUrl)
                regexUrl = GetRegexFromExpression(binder.Url);

            int winHandle = binder.RWindowHandle;

            // At least one way to pick a window is required: a non-zero handle, a title pattern or
            // a URL pattern. If all three are absent, any visible browser window would match.
            if (winHandle == 0 && regexWinTitle == null && regexUrl == null)
                throw new ActivityException(BrowserError.Error_NotEnoughArguments, ActivityResources.ErrorBrowserMatchMissing);

            Progress = 25;

            // Any exception that escapes the window enumeration or the matching loop is turned
            // into a single creation error. Failures for a single window never reach this point,
            // because the inner catch handles them.
            try
            {
                // Only processes with a non-zero main window are kept. When MatchByWindowHandle is
                // set, a process is kept only if its main window equals the bound handle.
                var windowHandles = Process
                    .GetProcessesByName(BrowserAdapter.BrowserProcessNames[binder.BrowserType])
                    .Where(p => p.MainWindowHandle.ToInt32() != 0 && (!binder.MatchByWindowHandle || p.MainWindowHandle.ToInt32() == winHandle))
                    .Select(x => x.MainWindowHandle).ToList();

                foreach (var curWinPtr in windowHandles)
                {
                    if (!Windows.IsWindowVisible(curWinPtr))
                        continue;

                    string curWindowClass = Windows.GetWindowClassW(curWinPtr);

                    if (!SeleniumAdapter.IsBrowserWindowClass(curWindowClass))
                        continue;

                    string curWindowText = Windows.GetWindowTextW(curWinPtr) ?? String.Empty;

                    // The title is checked before an adapter is created, so windows with the wrong
                    // title cost no driver work. The URL can only be checked after attaching,
                    // because it comes from adapter.CurrentUrl.
                    if (binder.MatchByWindowTitle && regexWinTitle != null && !regexWinTitle.IsMatch(curWindowText))
                        continue;

                    Progress = 50;
                    // Create the adapter immediately
                    BrowserAdapter adapter = null;
                    try
                    {
                        adapter = SeleniumAdapter.Create(binder.BrowserType);

                        if (adapter.IsAttachable())
                            adapter.AttachTo(curWinPtr, binder.MatchByWindowTitle ? curWindowText : null, binder.MatchByUrl ? binder.Url : null);
                        else
                        {
                            adapter.Dispose();
                            continue;
                        }

                        if (binder.MatchByUrl && regexUrl != null && !regexUrl.IsMatch(adapter.CurrentUrl))
                        {
                            adapter.Dispose();
                            continue;
                        }
                    }
                    catch
                    {
                        // If creating, attaching or checking a window fails, its adapter is
                        // disposed and the loop moves on to the next window instead of failing the
                        // activity.
                        adapter?.Dispose();
                        continue;
                    }

                    // The first window that passes all filters wins, in the order in which the
                    // processes were listed.
                    matchingAdapter = adapter;
                    break;
                }
            }
            catch (Exception)
            {
                throw new ActivityException(BrowserError.Error_AutoObjectCreation, ActivityResources.ErrorBrowserAutoObjectCreateFailed);
            }

            if (matchingAdapter == null)
                throw new ActivityException(BrowserError.SessionInvalid, ActivityResources.ErrorBrowserWindowNotFound);

            Progress = 90;

            try
            {
                AddSession(binder.SessionName, matchingAdapter, false);
            }
            catch (Exception)
            {
                // AddSession failed or was overriden by another AddSession call entirely.  In the worst case here,
                // we didn't get a chance to dispose because the application was deactivated while we were still
                // trying to match - but can we even get notified in that case?  So our next success is getting a notification
                // to dispose
                matchingAdapter.Dispose();
                matchingAdapter = null;
                // The field is cleared before rethrowing, so the task-end handler will not dispose
                // the adapter again.
                throw;
            }
        }

        /// <summary>
        /// After a successful attach, the field still points to the adapter that the session uses.
        /// This handler therefore closes that browser connection when the task ends, and then
        /// unsubscribes itself.
        /// </summary>
        private void Runtime_OnTaskExecutionEnded()
        {
            if (matchingAdapter != null)
            {
                matchingAdapter.Dispose();
                matchingAdapter = null;
            }

            // Removing a newly constructed delegate works because delegates compare equal when
            // they have the same target and method.
            this.Runtime.OnTaskExecutionEnded -= new AmRuntime.TaskExecutionEndedEventHandler(Runtime_OnTaskExecutionEnded);
        }
    }
}
