/*
 * Writes a new value into one or more elements of a browser session's page. ExecuteStep builds
 * find criteria from the binder and requires at least one enabled criterion. It asks the session's
 * BrowserAdapter for matching elements, then narrows them to one element unless every match is to
 * be set. Each target goes to SetValue, which decides whether the value lands in the inner HTML,
 * the text or a named attribute.
 */
using System;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Dissection.Activities.Browser;
using BelveNex.Plugins.Dissection.Binders.Browser;
using BelveNex.Resources.Plugins.Web;
using BelveNex.Plugins.Utilities;
using System.Collections.Generic;
using System.Linq;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Dissection.Shelob;
using BelveNex.Plugins.Dissection;
using BelveNex.Plugins.Dissection.Actions;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Browser
{
	[ActivityRuntime(Executes = typeof(SetActivity))]
	public class SetRuntime : ActivityRuntime
	{
		/// <summary>
		/// The target is chosen by AttributeType: InnerHtml and InnerText replace the element's
		/// content, and any other type writes the attribute named by SpecificAttribute.
		/// </summary>
		private void SetValue(SetBinder binder, string value, IHtmlElement el) {
			if (binder.AttributeType == HtmlAttributeType.InnerHtml)
				el.InnerHTML = value;
			else if (binder.AttributeType == HtmlAttributeType.InnerText)
				el.Text = value;
			else
				el.SetAttribute(binder.SpecificAttribute, value);
		}
		protected override void ExecuteStep(ExecuteArgs args)
		{
			var binder = (SetBinder) args.Binder;
			string session = binder.SessionName;
			// -1 stands for no specific match; it is only read inside the UseSpecificMatch branch,
			// and that same flag overwrites it on the next line.
			int specificIndex = -1;
			if (binder.UseSpecificMatch) specificIndex = binder.RMatchIndex;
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

			List<HtmlAttribute> attributes = new List<HtmlAttribute>();
			if (binder.IsFindByAttributeEnabled) attributes.AddRange(binder.Attributes);
			// Attribute names and values go through ExpandBelveNexString before the search, so
			// FindElements receives the expanded text.
			foreach (var attr in attributes) {
				attr.Name = ExpandBelveNexString(attr.Name);
				attr.Value = ExpandBelveNexString(attr.Value);
			}

			// DomPath is not counted here, so a path with every other criterion disabled still
			// fails with FindCriteriaNotSet.
			if (tag == null && id == null && name == null && attributes.Any() == false && content == null) {
				throw new ActivityException(BrowserError.FindCriteriaNotSet, R.ErrorBrowserNoCriteria);
			}

			string value = binder.NewValue;
			bool all = binder.SetAllMatches;

			Log(R.ActivityRunningBrowserSet_f, BrowserLegacyAction.GetAttrDescription(binder.AttributeType, binder.SpecificAttribute), value);
			Progress = 50;
			var browser = (BrowserAdapter) GetSession(session);

			var controls = browser.FindElements(path, id, name, tag, attributes, content);
			if (controls.Length < 1) throw new ActivityException(BrowserError.FindNoMatches, R.ErrorBrowserNoMatches);
			Progress = 70;

			if (all)
			{
				// If this is a Set All, just set the value for each element found, ignoring all other conditions
				foreach (var control in controls)
					Muffle(() => SetValue(binder, value, control));
			}
			else
			{
				if (binder.UseSpecificMatch)
				{
					// RMatchIndex is read as 1-based: with 3 matches, 3 picks controls[2], and 4
					// throws. Both 0 and 1 pick the first element, and a negative index throws.
					if (specificIndex > controls.Length || specificIndex < 0)
						throw new ActivityException(BrowserError.NotEnoughMatches, R.ErrorBrowserNotEnoughMatches_f, specificIndex, controls.Length);

					if (specificIndex > 0)
						specificIndex--;

					controls = new IHtmlElement[] { controls[specificIndex] };
				}
				// More than one element can only remain here when no specific match was requested,
				// because that branch leaves exactly one; the multiple-match error is raised
				// inside Muffle.
				if (controls.Length > 1) //Post-specific matching
				{
					Muffle(() =>
					{
						throw new ActivityException(BrowserError.FindMultiMatches, R.ErrorBrowserMultiMatches);
					});
				}

				SetValue(binder, value, controls[0]);
			}
		}
	}
}
