namespace BelveNex.Plugins.Dissection.Runtime.Activities.Browser {
	using System;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Text.RegularExpressions;
	using BelveNex.Plugins.Dissection.Binders.Browser;
	using BelveNex.Plugins.Dissection.Shelob;
	using BelveNex.Plugins.Dissection.Shelob.Adapters;
	using BelveNex.Plugins.Runtime;
	using BelveNex.Plugins.Types;
	using BelveNex.Plugins.Utilities;
	using BelveNex.Resources.Plugins.Web;
	using BelveNex.Utilities.WinApi;

	/// <summary>
	/// 	Structure representing the OpenBinder activityruntime class
	/// </summary>
	[ActivityRuntime(Executes = typeof(BelveNex.Plugins.Dissection.Activities.Browser.OpenActivity))]
	public class OpenRuntime : ActivityRuntime {
		/// <summary>
		/// 	Called by the Activity Manager when executing the activity.
		/// </summary>
		/// <remarks>
		/// 	This method should be used to implement the behavior of the activity when executed or run.
		/// </remarks>
		/// <param name = "args">Both passed-in and return values for the ExecuteStep method</param>
		/// <exception cref = "BelveNex.Plugins.Runtime.AmAbortException">
		/// 	If a task abort has been requested in the middle of execution, then this <see cref = "AmAbortException" />
		/// 	will be thrown.
		/// </exception> 
		/// <exception cref = "BelveNex.Plugins.BelveNexException">
		/// 	Throws a specialized exception if a non-recoverable error occurs during execution
		/// 	The exception language Id correlates to an error that appears in the activity error console.
		/// </exception>
		protected override void ExecuteStep(ExecuteArgs args) {
			OpenBinder binder = (OpenBinder)args.Binder;
			String outputDs = null;
			String outputClassVar = null;
			String outputTitleVar = null;
			String outputHandleVar = null;

			// Output variables and the session check only apply to automatable browsers; Default
			// and path-launched browsers ignore them.
			if(BrowserAdapter.SupportsAutomation(binder.BrowserType)) {
				if(binder.PopulateDataset) outputDs = binder.Dataset;
				if(binder.PopulateWindowClass) outputClassVar = binder.WindowClass;
				if(binder.PopulateWindowTitle) outputTitleVar = binder.WindowTitle;
				if(binder.PopulateWindowHandle) outputHandleVar = binder.WindowHandle;

				// Make sure the session hasn't already been defined
				if(this.ContainsSession(binder.SessionName)) {
					throw new SessionInUseException(binder.SessionName);
				}
			}

			// Add http:// if it's missing
			String url = binder.Url;
			if(!Regex.IsMatch(url, @"^[A-Za-z\+\.\-]+://")) url = "http://" + url;

			this.Progress = 10;
			this.Log(R.ActivityRunningBrowserOpen_f, url, BrowserAdapter.GetName(binder.BrowserType));
			if(binder.BrowserType == BrowserType.Default) {
				this.Progress = 50;
				try {
					// Default opens the address with the shell handler; no session is created.
					Process.Start(url);
				}
				catch(Exception e) {
					throw new ActivityException(BrowserError.DefaultExecFailed, R.ErrorBrowserDefaultExecFailed_f, e.Message);
				}
			} else if(BrowserAdapter.SupportsAutomation(binder.BrowserType)) {
				this.Progress = 25;
				BrowserAdapter adapter;
				try {
					adapter = BrowserAdapter.Create(binder.BrowserType);
					adapter.Open();
				}
				catch(BelveNexException) {
					// Product exceptions pass through unchanged; any other failure becomes a
					// creation error.
					throw;
				}
				catch(Exception) {
					throw new ActivityException(BrowserError.AutoObjectCreateFailed, R.ErrorBrowserAutoObjectCreateFailed);
				}
				if(adapter != null) {
					try {
						adapter.NavigateTo(url);

						// Wait for browser to finish loading
						this.Log(R.BrowserWaiting);
						// Without FinishLoading the window details are read at once, possibly before
						// the page is loaded.
						if(binder.FinishLoading) {
							var repeater = new TimeConstrainedRepeater(TimeSpan.FromMilliseconds(500));
							Boolean result = false;
							try {
								result = repeater.DoWhile(
									delegate() {
										// Messages are pumped on each poll so the browser can keep
										// loading while this thread waits.
										this.PumpMessages();
										if(this.IsTaskAborting) throw new AmAbortException();
										if(this.Progress < 80) this.Progress += 5;
										// Wait for the bar to load it's state
										return adapter.IsReady;
									}
								);
							}
							catch(Exception e) when(e is not AmAbortException) {
								throw new ActivityException(BrowserError.PageLoadFailed, R.ErrorBrowserPageLoadFailed);
							}

							if(!result) throw new ActivityException(BrowserError.WaitFailed, R.ErrorBrowserWaitFailed);
						}

						this.Progress = 90;
						IntPtr hWnd = adapter.WindowHandle;
						String wClass = Windows.GetWindowClassW(adapter.WindowHandle);
						String wTitle = Windows.GetWindowTextW(adapter.WindowHandle);

						// Variables and dataset are written before the session is added, so a failed
						// registration still leaves them set.
						if(outputHandleVar != null) this.UpdateVariable(outputHandleVar, hWnd);
						if(outputClassVar != null) this.UpdateVariable(outputClassVar, wClass);
						if(outputTitleVar != null) this.UpdateVariable(outputTitleVar, wTitle);

						if(outputDs != null) {
							var ds = new DataSet(new[] { "WindowHandle", "WindowClass", "WindowTitle" });
							ds.Rows.Add(ds.CreateRow(hWnd, wClass, wTitle));
							this.CreateDataset(outputDs, ds);
						}

						// Register browser for the session's use
						this.AddSession(binder.SessionName, adapter, false);
					}
					catch {
						// The adapter is disposed if navigation, the wait, an output or registration
						// fails, since no session owns it.
						adapter.Dispose();
						throw;
					}
				}
			} else {
				this.Progress = 50;
				try {
					// Browsers without automation are started from their executable path with the
					// address as argument; no session is kept.
					Process.Start(BrowserAdapter.GetBrowserPath(binder.BrowserType), url);
				}
				catch(Exception e) {
					throw new ActivityException(BrowserError.DefaultExecFailed, R.ErrorBrowserExecFailed_f, e.Message);
				}
			}
		}
	}
}
