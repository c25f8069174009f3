/*
 * Selects options in an HTML select list found in a named browser session. The binder's criteria
 * locate candidate elements, and an optional match number picks one of them, which must be a
 * select list. The selection mode then builds the options to mark. Existing selections on a
 * multi-select list are cleared unless the binder says to add to them. An optional delay is then
 * waited out with abort checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Dissection.Shelob.Cores.Selenium.HtmlElements;
using BelveNex.Plugins.Runtime;

using R = BelveNex.Resources.Plugins.Web.R;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium;

[ActivityRuntime(Executes = typeof(SelectListItemActivity))]
public class SelectListItemRuntime : ActivityRuntime
{
	#region implemented abstract members of ActivityRuntime

	protected override void ExecuteStep(ExecuteArgs args)
	{
		var binder = args.Binder as SelectListItemBinder;
		var actionParam = binder.ActionParam;

		var matchIndex = -1;

		if (binder.UseSpecificMatch)
		{
			matchIndex = binder.RMatchIndex;
		}

		var sessionName = binder.SessionName;
		var tag = binder.IsFindByTagEnabled ? binder.Tag : null;
		var id = binder.IsFindByIdEnabled ? binder.Id : null;
		var name = binder.IsFindByNameEnabled ? binder.Name : null;
		var content = binder.IsFindByContentEnabled ? binder.Content : null;
		// DomPath is passed on as the CSS selector but is not counted in the criteria check below,
		// so DomPath alone still throws NoCheckCriteriaSpecified.
		var cssSelector = !string.IsNullOrEmpty(binder.DomPath) ? binder.DomPath : null;
		var atts = new List<HtmlAttribute>();
		if (binder.IsFindByAttributeEnabled)
		{
			atts.AddRange(binder.Attributes);
		}

		if ((tag == null) && (id == null) && (name == null) && !atts.Any() && content == null)
		{
			throw new ActivityException(BrowserError.NoCheckCriteriaSpecified, R.ErrorBrowserNoCriteria);
		}

		var adapter = (BrowserAdapter) GetSession(sessionName);
		if (adapter is IeAdapter)
		{
			throw new ActivityException(BrowserError.IENotSupported, R.ErrorIENotSupported);
		}

		if (!adapter.IsValid)
		{
			throw new ActivityException(BrowserError.ElementAccessFail, R.ErrorBrowserClosed_f, sessionName);
		}

		Log(string.Format(R.ActivityRunningBrowserSelectListItem_f, binder.SessionName));
		Progress = 25;

		var foundElements = adapter.FindElements(cssSelector, id, name, tag, atts, content);
		if (foundElements.Length < 1)
			throw new ActivityException(BrowserError.ElementNotFound, R.ErrorBrowserNoMatches);

		if (binder.UseSpecificMatch)
		{
			// The match number is 1-based and may equal the count: with 3 matches, 3 selects index
			// 2 and 1 selects index 0. Zero is also accepted and, since it is not decremented,
			// selects the first element. Negative numbers and numbers above the count throw
			// NotEnoughMatch.
			if (matchIndex > foundElements.Length || matchIndex < 0)
				throw new ActivityException(BrowserError.NotEnoughMatch,
					R.ErrorBrowserNotEnoughMatches_f, matchIndex, foundElements.Length);

			if (matchIndex > 0)
				matchIndex--;

			foundElements = [foundElements[matchIndex]];
		}

		// More than one match is raised through Muffle; if execution continues, the first match is
		// used.
		if (foundElements.Length > 1)
			Muffle(() =>
			{
				throw new ActivityException(BrowserError.MultipleMatch, R.ErrorBrowserMultiMatches);
			});

		Progress = 50;

		// The as-cast gives null for an element that is not an IHtmlSelect. Both that case and an
		// IHtmlSelect whose ElementType is not Select end as ElementNotSelect.
		var element = foundElements[0] as IHtmlSelect;
		if ((element == null) || (element.ElementType != HtmlElementType.Select))
			throw new ActivityException(BrowserError.ElementNotSelect, R.ErrorBrowserNotList);

		if (IsTaskAborting)
			throw new AmAbortException();

		ThreadExecution.Execute(() =>
		{
			IHtmlElement itemFound = null;
			IEnumerable<IHtmlElement> itemsFound = null;
			var itemsToSelect = new List<IHtmlElement>();

			var isMultipleSelectionAvailable = element.HasAttribute("multiple");
			// A mode not handled below adds nothing to select.
			switch (binder.SelectionMode)
			{
				case ListItemSelectionMode.SelectFirstItemThatContains:
					// The contains modes use a case-insensitive, invariant-culture substring test
					// on each option's text, so "ber" matches "October".
					itemFound = element.Options.FirstOrDefault(o => o.Text.IndexOf(actionParam, StringComparison.InvariantCultureIgnoreCase) >= 0);
					if (itemFound == null)
						throw new ActivityException(BrowserError.ElementNotFound, string.Format(R.ErrorBrowserNoMatchingItem_f, actionParam));
					itemsToSelect.Add(itemFound);
					break;
				case ListItemSelectionMode.SelectLastItemThatContains:
					itemFound = element.Options.LastOrDefault(o => o.Text.IndexOf(actionParam, StringComparison.InvariantCultureIgnoreCase) >= 0);
					if (itemFound == null)
						throw new ActivityException(BrowserError.ElementNotFound, string.Format(R.ErrorBrowserNoMatchingItems_f, actionParam));
					itemsToSelect.Add(itemFound);
					break;
				// Multi-item modes need a multiple attribute on the select and throw before
				// searching without it.
				case ListItemSelectionMode.SelectMultipleItemThatContains:
					if (!isMultipleSelectionAvailable)
						throw new ActivityException(BrowserError.ElementDoesNotSupportMultiSelect, R.ErrorBrowserElementNotSupportMultiselect);
					itemsFound = element.Options.Where(o => o.Text.IndexOf(actionParam, StringComparison.InvariantCultureIgnoreCase) >= 0);
					if (!itemsFound.Any())
						throw new ActivityException(BrowserError.ElementNotFound, R.ErrorBrowserNoMatches);
					itemsToSelect.AddRange(itemsFound);
					break;
				case ListItemSelectionMode.SelectAllItems:
					if (!isMultipleSelectionAvailable)
						throw new ActivityException(BrowserError.ElementDoesNotSupportMultiSelect, R.ErrorBrowserElementNotSupportMultiselect);
					if (element.Options.Count > 0)
						itemsToSelect.AddRange(element.Options);
					break;
				case ListItemSelectionMode.SelectItemWithIndex:
					// The index is 1-based, so "2" selects Options[1]. An empty string passes the
					// digit test but fails parsing, as does a digit string too large for int; both
					// throw IndexOutOfRange. "0" and numbers above the option count throw too.
					if (actionParam.All(char.IsDigit))
					{
						if (int.TryParse(actionParam, out var index))
						{
							if ((index > 0) && (index <= element.Options.Count))
							{
								if ((0 < index) && (index <= element.Options.Count))
								{
									itemFound = element.Options[index - 1];
									itemsToSelect.Add(itemFound);
								}
							}
							else throw new ActivityException(BrowserError.IndexOutOfRange, R.ErrorBrowserIndexOutOfRange);
						}
						else throw new ActivityException(BrowserError.IndexOutOfRange, R.ErrorBrowserIndexOutOfRange);
					}
					else throw new ActivityException(BrowserError.IndexOutOfRange, R.ErrorBrowserActionParamNotIndex);
					break;
			}

			// On a single-select list no clearing happens here.
			if (!binder.AddToSelection && isMultipleSelectionAvailable)
			{
				//deselect all options first.
				element.Options.ForEach(o => ((HtmlSelectOption)o).Selected = false);
			}

			foreach (var toSelect in itemsToSelect)
			{
				((HtmlSelectOption)toSelect).Selected = true;
			}

			// The wait needs WaitFor and a non-empty DelayUnits. The duration comes from
			// RGetDelay, and DelayUnits is only echoed in the log. The log's unit follows
			// DelayMeasure, and any other value is logged as seconds.
			if (binder.WaitFor && !string.IsNullOrEmpty(binder.DelayUnits))
			{
				var span = binder.RGetDelay();

				switch (binder.DelayMeasure)
				{
					case DelayUnitMeasure.Milliseconds:
						Log(R.LogWaitingMilliseconds_f, binder.DelayUnits);
						break;
					case DelayUnitMeasure.Minutes:
						Log(R.LogWaitingMinutes_f, binder.DelayUnits);
						break;
					case DelayUnitMeasure.Hours:
						Log(R.LogWaitingHours_f, binder.DelayUnits);
						break;
					default:
						Log(R.LogWaitingSeconds_f, binder.DelayUnits);
						break;
				}

				var timer = Stopwatch.StartNew();
				// Sleeping in 100 ms slices with message pumping keeps the thread responsive and an
				// abort noticed; the wait may overrun the delay by up to one slice.
				while (timer.Elapsed < span)
				{
					PumpMessages();
					if (IsTaskAborting)
						throw new AmAbortException();
					Thread.Sleep(100);
				}
			}
		}, this);

		Progress = 90;
	}

	#endregion
}
