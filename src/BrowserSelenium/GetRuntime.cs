/*
 * Finds elements in an existing browser session by tag, id, name, content and attributes,
 * optionally under a DOM path. It then writes one chosen property of the result, either from a
 * single match into a variable or from all matches into a dataset. The binder flags decide which
 * criteria are passed to FindElements: any criterion that is turned off is passed as null.
 * GetValue decides which element property becomes the output.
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
using System;
using System.Collections.Generic;
using System.Linq;
using ActivityResources = BelveNex.Resources.Plugins.Web.R;

#endregion

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium
{
    [ActivityRuntime(Executes = typeof(GetActivity))]
    public class GetRuntime : ActivityRuntime
    {
        #region Overrides

        protected override void ExecuteStep(ExecuteArgs args)
        {
            GetBinder binder = (GetBinder)args.Binder;

            String sessionName = binder.SessionName;
            // The match index is 1-based. For example, RMatchIndex 3 with five matches selects
            // controls[2].
            int matchAtIndex = -1;

            if (binder.UseSpecificMatch)
                matchAtIndex = binder.RMatchIndex;

            string tag = binder.IsFindByTagEnabled ? binder.Tag : null;
            string id = binder.IsFindByIdEnabled ? binder.Id : null;
            string name = binder.IsFindByNameEnabled ? binder.Name : null;
            string content = binder.IsFindByContentEnabled ? binder.Content : null;
            // The DOM path only narrows the search. It does not count as a criterion in the check
            // below, so a DOM path on its own is rejected.
            string domPath = !String.IsNullOrEmpty(binder.DomPath) ? binder.DomPath : null;

            List<HtmlAttribute> attrs = new List<HtmlAttribute>();

            if (binder.IsFindByAttributeEnabled)
                attrs.AddRange(binder.Attributes);

            // Both attribute names and values go through ExpandBelveNexString before matching, so
            // they can contain BelveNex string expressions.
            foreach (HtmlAttribute attr in attrs)
            {
                attr.Name = ExpandBelveNexString(attr.Name);
                attr.Value = ExpandBelveNexString(attr.Value);
            }

            if (tag == null && id == null && name == null && attrs.Any() == false &&
                content == null)
            {
                throw new ActivityException(BrowserError.Error_OneCriteriaMustBeDefined, ActivityResources.ErrorBrowserNoCriteria);
            }

            Log(ActivityResources.ActivityRunningBrowserMatching);
            Progress = 50;

            BrowserAdapter adapter = (BrowserAdapter)GetSession(sessionName);
            if (!adapter.IsValid)
                throw new ActivityException(BrowserError.SessionInvalid, ActivityResources.ErrorBrowserClosed_f, sessionName);

            IHtmlElement[] controls = adapter.FindElements(domPath, id, name, tag, attrs, content);

            if (controls.Length < 1)
                throw new ActivityException(BrowserError.Error_NoMatchingObjects, ActivityResources.ErrorBrowserNoMatches);

            if (binder.SingleMatch == true)
            {
                Progress = 75;

                string variableName = binder.RResultVariable;

                Log(ActivityResources.ActivityRunningBrowserGetSingle_f,
                    BrowserAction.GetAttrDescription(binder.AttributeType, binder.SpecificAttribute), variableName);

                if (binder.UseSpecificMatch)
                {
                    // With five matches, index 5 passes and becomes controls[4], while 6 is
                    // reported as not enough matches. Index 0 or a negative index passes this
                    // check but is rejected just below.
                    if (matchAtIndex > controls.Length)
                        throw new ActivityException(BrowserError.Error_MatchIndexOutOfRange_f, ActivityResources.ErrorBrowserNotEnoughMatches_f, matchAtIndex, controls.Length);

                    if (matchAtIndex > 0)
                        matchAtIndex--;
                    else
                        throw new ActivityException(BrowserError.Error_NoMatchingObjects, ActivityResources.ErrorBrowserNoMatches);

                    controls = new IHtmlElement[] { controls[matchAtIndex] };
                }

                // The too-many-matches error is handed to Muffle rather than thrown directly. If
                // Muffle returns, the first match is the one used.
                if (controls.Length > 1)
                    Muffle(() =>
                    {
                        throw new ActivityException(BrowserError.Error_TooManyMatches, ActivityResources.ErrorBrowserMultiMatches);
                    });

                UpdateVariable(variableName, GetValue(binder, controls[0]));
            }
            else
            {
                Progress = 60;

                string datasetName = binder.RResultDataset;

                Log(ActivityResources.ActivityRunningBrowserGetMulti_f,
                    BrowserAction.GetAttrDescription(binder.AttributeType, binder.SpecificAttribute), datasetName);

                DataSet ds = new DataSet("Value");

                // Each element becomes one row in the single Value column. Each row is added
                // inside Muffle, so a failure on one element is handled there separately.
                foreach (IHtmlElement control in controls)
                    Muffle(() =>
                        ds.Rows.Add(ds.CreateRow(GetValue(binder, control)))
                    );

                CreateDataset(datasetName, ds);
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// InnerHTML, TagName and OuterText map to element properties. Every other attribute type
        /// reads the attribute named by SpecificAttribute.
        /// </summary>
        private string GetValue(GetBinder binder, IHtmlElement el)
        {
            if (binder.AttributeType == HtmlAttributeType.InnerHTML)
                return el.InnerHTML;
            else if (binder.AttributeType == HtmlAttributeType.TagName)
                return el.Tag;
            else if (binder.AttributeType == HtmlAttributeType.OuterText)
                return el.Text;

            return el.GetAttribute(binder.SpecificAttribute);
        }

        #endregion
    }
}
