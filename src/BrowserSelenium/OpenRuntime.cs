#region Using Directives

using BelveNex.Plugins;
using BelveNex.Plugins.Dissection;
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Dissection.Shelob.Adapters.Selenium;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Plugins.Utilities;
using BelveNex.Utilities.WinApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ActivityResources = BelveNex.Resources.Plugins.Web.R;

#endregion

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium
{
    /// <summary>
    /// Starts a browser and, for browsers belvenexd through Selenium, registers it as a session and
    /// can report its window details.
    /// </summary>
    [ActivityRuntime(Executes = typeof(OpenActivity))]
    public class OpenRuntime : ActivityRuntime
    {
        /// <summary>
        /// Kept in a field so the task-end and process-exit handlers can dispose it.
        /// </summary>
        private BrowserAdapter adapter = null;
        #region Overrides

        protected override void ExecuteStep(ExecuteArgs args)
        {
            OpenBinder binder = (OpenBinder)args.Binder;
            
            string datasetName = null;
            string classVar = null;
            string titleVar = null;
            string idVar = null;
            
            if (binder.IsCloseAfterCompletion == true)
                this.Runtime.OnTaskExecutionEnded += new AmRuntime.TaskExecutionEndedEventHandler(Runtime_OnTaskExecutionEnded);
            if (binder.IsRecorderStep == true)
                AppDomain.CurrentDomain.ProcessExit += new System.EventHandler(ProcessOnExited); 

            // The default browser isn't a session, so there's no way to close it and so on
            if (SeleniumAdapter.SupportsAutomationSelenium(binder.BrowserType))
            {
                if (binder.PopulateDataset)
                    datasetName = binder.Dataset;

                if (binder.PopulateWindowClass)
                    classVar = binder.WindowClass;

                if (binder.PopulateWindowTitle)
                    titleVar = binder.WindowTitle;

                if (binder.PopulateWindowHandle)
                    idVar = binder.WindowHandle;

                // The session name is only checked for browsers that become sessions.
                if (ContainsSession(binder.SessionName))
                    throw new SessionInUseException(binder.SessionName);
            }

            // Parse out supported protocols based on URL
            string url = SeleniumAdapter.FormalizeUrl(binder.Url);

            Progress = 10;
            Log(ActivityResources.ActivityRunningBrowserOpen_f, url, BrowserAdapter.GetName(binder.BrowserType));

            // Special case, default browser is still processed by ShellExecute

            if (binder.BrowserType == BrowserType.Default)
            {
                Progress = 50;

                try
                {
                    // ShellExecute opens the URL in the system default browser. No session or
                    // window details are produced.
                    Process.Start(url);
                }
                catch (Exception e)
                {
                    throw new ActivityException(BrowserError.Error_BrowserExecutionFailure, ActivityResources.ErrorBrowserDefaultExecFailed_f, e.Message);
                }
            }
            else if (binder.BrowserType == BrowserType.InternetExplorer)
            {
                Progress = 50;

                try
                {
                    // Internet Explorer is only launched, with no adapter and no session.
                    Process.Start(BrowserAdapter.GetBrowserPath(binder.BrowserType), url);
                }
                catch (Exception e)
                {
                    throw new ActivityException(BrowserError.Error_BrowserExecutionFailure, ActivityResources.ErrorBrowserExecFailed_f, e.Message);
                }
            }
            else
            {
                Progress = 25;

                if (!BrowserAdapter.IsBrowserInstalled(binder.BrowserType))
                    throw new ActivityException(BrowserError.Error_BrowserNotFound, ActivityResources.ErrorBrowserNotFound);

                try
                {
                    adapter = SeleniumAdapter.Create(binder.BrowserType);

                    // Edge/Chromium: apply IE-mode setting before the driver launches the browser.
                    if (adapter is EdgeAdapterSelenium edgeAdapter)
                        edgeAdapter.IeModeEnabled = binder.IsIEModeEnabled;

                    List<string> validExtensions = null;
                    if (binder.RExtensions?.Length > 0)
                    {
                        // The callback logs a warning for each duplicate extension that was found.
                        validExtensions = SeleniumAdapter.ValidateExtensions(binder.RExtensions,
                            extName => Log(LogType.Warning, string.Format(ActivityResources.ExtensionFileDuplicated, extName)));
                    }

                    adapter.Open(binder.LoadProfile ? binder.RUserProfile : null, binder.SessionName, validExtensions?.ToArray());

                }
                catch (BelveNexException)
                {
                    // BelveNex errors are rethrown unchanged; other exceptions are turned into a
                    // generic creation error.
                    throw;
                }
                catch (Exception)
                {
                    throw new ActivityException(BrowserError.Error_AutoObjectCreation, ActivityResources.ErrorBrowserAutoObjectCreateFailed);
                }

                try
                {
                    // Navigation happens after Open succeeds, so the browser already exists when the
                    // URL loads.
                    adapter.NavigateTo(url);
                    Log(ActivityResources.BrowserWaiting);

                    if (binder.FinishLoading == true)
                    {
                        TimeConstrainedRepeater repeater = new TimeConstrainedRepeater(TimeSpan.FromMilliseconds(500));

                        bool successful = false;

                        try
                        {
                            successful = repeater.DoWhile(() =>
                            {
                                // Like buildText, this is resource intensive, and waiting can take a while,
                                // so we want to just check this periodically and not pin it in a tight loop.
                                PumpMessages();
                                if (IsTaskAborting) throw new AmAbortException();

                                // Progress through 40 - 80 here, really abitrarily beyond navigate/focus activities
                                // With our timeout, this makes sense as an estimate and gives our UI indication
                                // that it's doing something
                                if (Progress < 80)
                                    Progress += 5;

                                return adapter.IsReady;
                            });
                        }
                        catch (Exception e) when (e is not AmAbortException)
                        {
                            // A wait that throws, other than for an abort, is reported as a
                            // page-load failure.
                            throw new ActivityException(BrowserError.Error_WaitExceptionOccured, ActivityResources.ErrorBrowserPageLoadFailed);
                        }

                        if (!successful)
                            throw new ActivityException(BrowserError.OperationTimedOut, ActivityResources.ErrorBrowserWaitFailed);
                    }

                    Progress = 90;

                    // Window details are read only for Selenium browsers, after any wait.
                    IntPtr winHandle = adapter.WindowHandle;
                    string winClass = Windows.GetWindowClassW(adapter.WindowHandle);
                    string winText = Windows.GetWindowTextW(adapter.WindowHandle);

                    // Each output is written only if its Populate option gave a target name.
                    if (idVar != null) UpdateVariable(idVar, winHandle);
                    if (classVar != null) UpdateVariable(classVar, winClass);
                    if (titleVar != null) UpdateVariable(titleVar, winText);

                    if (datasetName != null)
                    {
                        // One row whose column order matches CreateRow: handle, class, title.
                        DataSet parameters = new DataSet("WindowHandle", "WindowClass", "WindowTitle");
                        parameters.Rows.Add(parameters.CreateRow(winHandle, winClass, winText));
                        CreateDataset(datasetName, parameters);
                    }

                    // Registered last, so an earlier failure never leaves a half-configured
                    // session behind.
                    AddSession(binder.SessionName, adapter, false);
                }
                catch
                {
                    // Navigation, the wait, an output or AddSession failed, or the task was aborted:
                    // no session owns the adapter, so it is disposed and the field cleared.
                    CloseAdapter();
                    throw;
                }
            }
        }

        private void ProcessOnExited(object sender, System.EventArgs e)
        {
            CloseAdapter();
        }

        #endregion

        private void Runtime_OnTaskExecutionEnded()
        {
            CloseAdapter();
            this.Runtime.OnTaskExecutionEnded -= new AmRuntime.TaskExecutionEndedEventHandler(Runtime_OnTaskExecutionEnded);
        }

        /// <summary>
        /// Disposes at most once. The null check makes repeated calls from task end and process
        /// exit harmless.
        /// </summary>
        private void CloseAdapter()
        {
            if (adapter != null)
            {
                adapter.Dispose();
                adapter = null;
            }
        }
    }
}
