/*
 * Clicks or double-clicks one element in a browser session's page and can then wait until the page
 * reports ready. Find criteria are read from the binder and at least one must be enabled. The
 * matches are narrowed to a single element by the optional 1-based match index, and the click then
 * runs through ThreadExecution.
 */
using System;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Dissection.Activities.Browser;
using BelveNex.Plugins.Dissection.Binders.Browser;
using System.Runtime.InteropServices;
using System.Threading;
using BelveNex.Resources.Plugins.Web;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using System.Collections.Generic;
using System.Linq;
using BelveNex.Plugins.Dissection.Shelob;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Browser
{
	[ActivityRuntime(Executes = typeof(TriggerActivity))]
	public class TriggerRuntime : ActivityRuntime
	{
		[DllImport("user32.dll")]
		private static extern uint GetDoubleClickTime();

		protected override void ExecuteStep(ExecuteArgs args)
		{
			var binder = (TriggerBinder) args.Binder;
			int specificIndex = -1;
			if (binder.UseSpecificMatch) specificIndex = binder.RMatchIndex;
			string session = binder.SessionName;
			string tag = null;
			if (binder.IsFindByTagEnabled) tag = binder.Tag;
			string id = null;
			if (binder.IsFindByIdEnabled) id = binder.Id;
			string name = null;
			if (binder.IsFindByNameEnabled) name = binder.Name;
			string content = null;
			if (binder.IsFindByContentEnabled) content = binder.Content;
			string path = null;
			if (!string.IsNullOrEmpty(binder.DomPath)) path = binder.DomPath;
			bool waitForInput = binder.WaitForInput;

			List<HtmlAttribute> attributes = new List<HtmlAttribute>();
			if (binder.IsFindByAttributeEnabled) attributes.AddRange(binder.Attributes);
			foreach (var attr in attributes) {
				attr.Name = ExpandBelveNexString(attr.Name);
				attr.Value = ExpandBelveNexString(attr.Value);
			}

			// DomPath alone does not satisfy this check.
			if (tag == null && id == null && name == null && attributes.Any() == false && content == null) {
				throw new ActivityException(BrowserError.FindCriteriaNotSet, R.ErrorBrowserNoCriteria);
			}


			Log(R.ActivityRunningBrowserTrigger);
			Progress = 30;

			var browser = (BrowserAdapter) GetSession(session);

			var controls = browser.FindElements(path, id, name, tag, attributes, content);
			if (controls.Length < 1) throw new ActivityException(BrowserError.FindNoMatches, R.ErrorBrowserNoMatches);

			if (binder.UseSpecificMatch)
			{
				// Same 1-based match index as in SetRuntime: 0 and 1 both pick the first element,
				// and a negative index or one larger than the match count throws NotEnoughMatches.
				if (specificIndex > controls.Length || specificIndex < 0)
					throw new ActivityException(BrowserError.NotEnoughMatches, R.ErrorBrowserNotEnoughMatches_f, specificIndex, controls.Length);

				if (specificIndex > 0)
					specificIndex--;

				controls = new IHtmlElement[] { controls[specificIndex] };
			}
			// More than one element can only remain when no specific match was requested; the
			// error is raised inside Muffle.
			if (controls.Length > 1) //Post-specific matching
			{
				Muffle(() => {
					throw new ActivityException(BrowserError.FindMultiMatches, R.ErrorBrowserMultiMatches);
				});
			}

			// The click always targets controls[0], which after the narrowing above is the chosen
			// match or the first of several.
			ThreadExecution.Execute(() =>
			{
				if (binder.DoubleClick)
					controls[0].DoubleClick();
				else
					controls[0].Click();
			}, this);

			if (waitForInput)
			{
				Log(R.BrowserWaiting);
				// This wait has no timeout of its own: it ends only when IsReady turns true or the
				// task aborts, sleeping 500 ms before each check.
				while (!IsTaskAborting)
				{
					Thread.Sleep(500);
					try
					{
						if (browser.IsReady) {break;}
					}
					catch {
						// An exception of any type from IsReady ends the wait as PageLoadFailed.
						throw new ActivityException(BrowserError.PageLoadFailed, R.ErrorBrowserWaitFailed);}

					// Starting from 30, progress climbs by 5 per unready check up to 80.
					if (Progress < 80) Progress += 5;
				}
				// An abort during the wait surfaces as AmAbortException instead of a normal
				// return.
				if (IsTaskAborting) throw new AmAbortException();
			}
		}
	}
}
