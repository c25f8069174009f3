namespace BelveNex.Plugins.Dissection.Runtime.Activities.Browser {
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Text.RegularExpressions;
	using BelveNex.Plugins.Dissection.Binders.Browser;
	using BelveNex.Plugins.Dissection.Shelob;
	using BelveNex.Plugins.Dissection.Shelob.Adapters;
	using BelveNex.Plugins.Runtime;
	using BelveNex.Plugins.Types;
	using BelveNex.Resources.Plugins.Web;
	using BelveNex.Utilities.WinApi;

	/// <summary>
	/// 	Structure representing the AttachBinder activityruntime class
	/// </summary>
	[ActivityRuntime(Executes = typeof(BelveNex.Plugins.Dissection.Activities.Browser.AttachActivity))]
	[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
	public class AttachRuntime : ActivityRuntime {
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
			AttachBinder binder = (AttachBinder)args.Binder;

			// Make sure the session hasn't already been defined
			String sessName = binder.SessionName;
			// Checked before any window search, so a name already in use fails fast without
			// creating an adapter.
			if(this.ContainsSession(sessName)) {
				throw new SessionInUseException(sessName);
			}

			BrowserType browserType = binder.BrowserType;

			// Only browsers the adapter can belvenex can be attached, because the match by address
			// needs a live adapter.
			if(!BrowserAdapter.SupportsAutomation(browserType)) {
				throw new ActivityException(BrowserError.BrowserUnsupported, R.ErrorBrowserUnsupported);
			}

			// Check the class if using automation
			String winClass = BrowserAdapter.GetWindowClass(browserType);
			// A handle of zero means no handle criterion; only a positive value restricts the
			// match.
			Int32 matchWinHandle = binder.RWindowHandle;
			Regex matchWinTitle = null;
			Regex matchUrl = null;
			if(binder.MatchByWindowTitle) matchWinTitle = GetRegexFromExpression(binder.WindowTitle);
			if(binder.MatchByUrl) matchUrl = GetRegexFromExpression(binder.Url);

			// At least one of handle, title or address must be given, otherwise the first visible
			// browser window would be taken.
			if(matchWinHandle == 0 && matchWinTitle == null && matchUrl == null) {
				throw new ActivityException(BrowserError.MatchingMissing, R.ErrorBrowserMatchMissing);
			}
			this.Progress = 25;

			// Now we can try to find the window
			BrowserAdapter matchingAdapter = null;
			// Tests run cheapest first: visibility, title, class, handle. An adapter is only
			// created for the address test, which needs it.
			Windows.EnumWindows(
				delegate(IntPtr hwnd, Int32 lParam) {
					if(!Windows.IsWindowVisible(hwnd)) return true;
					String wTitle = Windows.GetWindowTextW(hwnd) ?? String.Empty;
					if(matchWinTitle != null && !matchWinTitle.IsMatch(wTitle)) return true;
					// A null class from the adapter skips the class test, so any window class is
					// accepted.
					if(winClass != null && !String.Equals(winClass, Windows.GetWindowClassW(hwnd))) return true;
					if(matchWinHandle > 0 && ((Int32)hwnd != matchWinHandle)) return true;
					if(matchUrl != null) {
						// An adapter built for a window whose address does not match is disposed.
						BrowserAdapter adapter = BrowserAdapter.Create(hwnd);
						if(matchUrl.IsMatch(adapter.CurrentUrl ?? String.Empty)) {
							this.Progress = 50;
							matchingAdapter = adapter;
							// Returning false stops the enumeration so the first match wins and is
							// not replaced by a later window.
							return false;
						}
						adapter.Dispose();
					} else {
						this.Progress = 50;
						matchingAdapter = BrowserAdapter.Create(hwnd);
						// we have to stop enumerating windows, since returning true will move to next window and re-set the match
						return false;
					}
					return true;
				},
				IntPtr.Zero
			);
			// No window passed every criterion, or the enumeration ended without a match.
			if(matchingAdapter == null) {
				throw new ActivityException(BrowserError.WindowNotFound, R.ErrorBrowserWindowNotFound);
			}
			this.Progress = 90;

			// Register browser instance for the session's use
			if(sessName != null) {
				try {
					this.AddSession(sessName, matchingAdapter, false);
				}
				catch {
					// On a failed registration the adapter is released here, since no session owns
					// it yet.
					matchingAdapter.Dispose();
					throw;
				}
			}
		}
	}
}
