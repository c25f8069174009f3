/*
 * Picks one list or drop-down element in a browser session using tag, id, name, attribute, content
 * and DOM-path criteria, then clicks one of its items chosen by text or by position and waits for
 * the page. ExecuteStep checks the criteria, the session type and its validity, and narrows the
 * matches to a single UL, OL or Select element. It then passes the item choice, click and waits to
 * ThreadExecution.Execute as one delegate. GetMenuItems flattens the element into its Li items,
 * and the delegate polls for readiness before an optional fixed delay, raising progress as it
 * goes.
 */
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Utilities;
using BelveNex.Resources.Plugins.Web;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium
{
    [ActivityRuntime(Executes = typeof(SelectMenuItemActivity))]
    public class SelectMenuItemRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            SelectMenuItemBinder binder = args.Binder as SelectMenuItemBinder;
            string action = binder.ActionParam;
            int matchNumber = -1;
            if (binder.UseSpecificMatch)
                matchNumber = binder.RMatchIndex;
            string sessionName = binder.SessionName;
            string tag         = binder.IsFindByTagEnabled ? binder.Tag : null;
            string id          = binder.IsFindByIdEnabled ? binder.Id : null;
            string name        = binder.IsFindByNameEnabled ? binder.Name : null;
            string content     = binder.IsFindByContentEnabled ? binder.Content : null;
            string domPath     = !string.IsNullOrEmpty(binder.DomPath) ? binder.DomPath : null;
            List<BelveNex.Plugins.Dissection.Shelob.HtmlAttribute> htmlAttributeList = new List<BelveNex.Plugins.Dissection.Shelob.HtmlAttribute>();
            if (binder.IsFindByAttributeEnabled)
                htmlAttributeList.AddRange(binder.Attributes);
            // Only tag, id, name, attributes and content count as criteria, so a DOM path alone
            // makes the step fail here.
            if (tag == null && id == null && (name == null && !htmlAttributeList.Any()) && content == null)
            {
                throw new ActivityException(BrowserError.NoCriteria, R.ErrorBrowserNoCriteria);
            }
            BrowserAdapter session = (BrowserAdapter)GetSession(sessionName);
            // The IE adapter is refused before the validity check, so an IE session fails with the
            // not-supported error even while it is still open.
            if (session is IeAdapter)
            {
                throw new ActivityException(BrowserError.IENotSupported, R.ErrorIENotSupported);
            }
            if (!session.IsValid)
            {
                throw new ActivityException(BrowserError.BrowserClosed_f, R.ErrorBrowserClosed_f, sessionName);
            }
            Log(string.Format(R.ActivityRunningBrowserSelectListItem_f, binder.SessionName));
            this.Progress = 25;
            IHtmlElement[] elements = session.FindElements(domPath, id, name, tag, htmlAttributeList, content);
            if (elements.Length < 1)
            {
                throw new ActivityException(BrowserError.NoMatches, R.ErrorBrowserNoMatches);
            }
            if (binder.UseSpecificMatch)
            {
                // The index is 1-based: with 3 matches, 2 picks elements[1], 4 fails, and 0 also
                // picks the first match.
                if (matchNumber > elements.Length || matchNumber < 0)
                {
                    throw new ActivityException(BrowserError.NotEnoughMatches_f, R.ErrorBrowserNotEnoughMatches_f, matchNumber, elements.Length);
                }
                if (matchNumber > 0)
                    --matchNumber;
                elements = new IHtmlElement[1] { elements[matchNumber] };
            }
            if (elements.Length > 1)
                Muffle(() =>
                {
                    throw new ActivityException(BrowserError.MultiMatches, R.ErrorBrowserMultiMatches);
                });
            this.Progress = 50;
            IHtmlElement element = elements[0];
            // Only UL, OL and Select elements are accepted; any other type, or a null match, fails
            // with the not-a-menu error.
            if (element == null || element.ElementType != HtmlElementType.UL && element.ElementType != HtmlElementType.Select && element.ElementType != HtmlElementType.OL)
            {
                throw new ActivityException(BrowserError.VariableIsNotMenu, R.ErrorBrowserNotMenu);
            }
            if (IsTaskAborting)
                throw new AmAbortException();
            ThreadExecution.Execute(() =>
            {
                IHtmlElement menuItem = null;
                List<IHtmlElement> menuItems = GetMenuItems(element);
                switch (binder.SelectionMode)
                {
                    case MenuItemSelectionMode.FirstByText:
                        // Text matching is a case-insensitive substring test, so an action of
                        // "save" matches an item reading "Save As"; FirstByText takes the earliest
                        // such item in document order and LastByText the latest.
                        menuItem = menuItems.FirstOrDefault(a => a.Text.IndexOf(action, StringComparison.InvariantCultureIgnoreCase) >= 0);
                        if (menuItem == null)
                        {
                            throw new ActivityException(BrowserError.NoMatches, string.Format(R.ErrorBrowserNoMatchingItem_f, action));
                        }
                        break;
                    case MenuItemSelectionMode.LastByText:
                        menuItem = menuItems.LastOrDefault(o => o.Text.IndexOf(action, StringComparison.InvariantCultureIgnoreCase) >= 0);
                        if (menuItem == null)
                        {
                            throw new ActivityException(BrowserError.NoMatches, string.Format(R.ErrorBrowserNoMatchingItems_f, action));
                        }
                        break;
                    case MenuItemSelectionMode.OccurenceByIndex:
                        // The action must be a 1-based index within the item count: with 5 items,
                        // "3" selects menuItems[2], while "0" or "6" fail as out of range. "-1"
                        // fails the digit test and reports that the action is not an index, and an
                        // empty action passes All but fails TryParse, so it is reported as out of
                        // range.
                        if (action.All(Char.IsDigit))
                        {
                            int index;
                            if (int.TryParse(action, out index) && index > 0 && index <= menuItems.Count)
                            {
                                if (index <= menuItems.Count)
                                    menuItem = menuItems[index - 1];
                            }
                            else
                            {
                                throw new ActivityException(BrowserError.IndexOutOfRange, R.ErrorBrowserIndexOutOfRange);
                            }
                        }
                        else
                        {
                            throw new ActivityException(BrowserError.IndexOutOfRange, R.ErrorBrowserActionParamNotIndex);
                        }
                        break;
                }
                // A selection mode outside the three handled cases leaves menuItem null and ends
                // here with the element-not-found error.
                if (menuItem == null)
                {
                    throw new ActivityException(BrowserError.ElementNotFound, R.ErrorBrowserElementNotFound);
                }
                menuItem.Click();
                TimeConstrainedRepeater timeConstrainedRepeater = new TimeConstrainedRepeater(TimeSpan.FromMilliseconds(500.0));
                // Readiness is polled only when the session is not ready right after the click.
                // Each poll pumps messages, honours an abort and adds 5 to progress up to 80, so
                // starting from 50 it reaches 80 after six polls.
                bool isReady = session.IsReady;
                if (!isReady)
                {
                    try
                    {
                        isReady = timeConstrainedRepeater.DoWhile<bool>(() =>
                        {
                            PumpMessages();
                            if (IsTaskAborting)
                                throw new AmAbortException();
                            if (this.Progress < 80)
                                this.Progress += 5;
                            return session.IsReady;
                        });
                    }
                    catch (Exception e) when (e is not AmAbortException)
                    {
                        // Any failure while polling, other than an abort raised inside the loop, is
                        // reported as a page load failure.
                        throw new ActivityException(BrowserError.PageLoadFailed, R.ErrorBrowserPageLoadFailed);
                    }
                    // If the repeater finishes without the session reporting ready, the step fails
                    // with the wait-failed error rather than the page-load error used for a
                    // failure during polling.
                    if (!isReady)
                    {
                        throw new ActivityException(BrowserError.WaitFailed, R.ErrorBrowserWaitFailed);
                    }
                }
                menuItems.Clear();
                // The extra delay runs only when WaitFor is set and DelayUnits is not empty, and
                // the message logged depends on DelayMeasure, with seconds used for any other
                // unit.
                if (!binder.WaitFor || string.IsNullOrEmpty(binder.DelayUnits))
                    return;
                TimeSpan timeSpan = binder.RGetDelay();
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
                Stopwatch stopwatch = Stopwatch.StartNew();
                // The delay is spent in 100 ms sleeps, so messages keep being pumped and an abort
                // is noticed within about one step; a 2-second delay takes about 20 iterations
                // while progress climbs to at most 90.
                while (stopwatch.Elapsed < timeSpan)
                {
                    PumpMessages();
                    if (IsTaskAborting)
                        throw new AmAbortException();
                    if (this.Progress < 90)
                        this.Progress += 5;
                    Thread.Sleep(100);
                }
            }, this);
            // Progress is left at 90, not 100, once ThreadExecution.Execute returns.
            this.Progress = 90;
        }

        /// <summary>
        /// Recursively collects Li elements in document order: the children of None, Dd, OL, Select
        /// and UL elements are searched, an Li is added without looking inside it, and any other
        /// type adds nothing. A UL holding three Li items yields those three in order.
        /// </summary>
        private List<IHtmlElement> GetMenuItems(IHtmlElement element)
        {
            List<IHtmlElement> menuItems = new List<IHtmlElement>();
            switch (element.ElementType)
            {
                case HtmlElementType.None:
                case HtmlElementType.Dd:
                case HtmlElementType.OL:
                case HtmlElementType.Select:
                case HtmlElementType.UL:
                    foreach (IHtmlElement childElement in element.ChildElements)
                        menuItems.AddRange(GetMenuItems(childElement));
                    break;
                case HtmlElementType.Li:
                    menuItems.Add(element);
                    break;
            }
            return menuItems;
        }
    }
}
