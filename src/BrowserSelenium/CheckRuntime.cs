/*
 * Sets, clears or toggles one checkbox in a browser session's page. At least one find criterion
 * must be enabled, and the session must be valid and must not be an IeAdapter. The matches are
 * narrowed to one element, which must be a checkbox input. Whether to click is decided inside
 * ThreadExecution according to CheckActionMode.
 */
using System;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using System.Collections.Generic;
using BelveNex.Plugins.Dissection.Shelob;
using System.Linq;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Resources.Plugins.Web;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium
{
	[ActivityRuntime(Executes = typeof(CheckActivity))]
	public class CheckRuntime : ActivityRuntime
	{
		protected override void ExecuteStep(ExecuteArgs args)
		{
			var binder = (CheckBinder) args.Binder;
			int specificIndex = -1;
			if (binder.UseSpecificMatch) specificIndex = binder.RMatchIndex;
			string sessionName = binder.SessionName;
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
			foreach (var attr in attributes) {
				attr.Name = ExpandBelveNexString(attr.Name);
				attr.Value = ExpandBelveNexString(attr.Value);
			}

			if (tag == null && id == null && name == null && attributes.Any() == false && content == null) {
				throw new ActivityException(BrowserError.FindCriteriaNotSet, R.ErrorBrowserNoCriteria);
			}

			var browser = (BrowserAdapter) GetSession(sessionName);
			// The IE check runs before the validity check, so an IE session gets IENotSupported
			// even when it is no longer valid.
			if (browser is IeAdapter) throw new ActivityException(BrowserError.IENotSupported, R.ErrorIENotSupported);
			if (!browser.IsValid) throw new ActivityException(BrowserError.IsNotValid, R.ErrorBrowserClosed_f, sessionName);

			Log(R.ActivityRunningBrowserCheck_f);
			Progress = 25;

			var controls = browser.FindElements(path, id, name, tag, attributes, content);
			if (controls.Length < 1) throw new ActivityException(BrowserError.FindNoMatches, R.ErrorBrowserNoMatches);

			if (binder.UseSpecificMatch)
			{
				// RMatchIndex is 1-based, with 0 also picking the first match; negative values or
				// values above the match count throw NotEnoughMatches.
				if (specificIndex > controls.Length || specificIndex < 0)
					throw new ActivityException(BrowserError.NotEnoughMatches, R.ErrorBrowserNotEnoughMatches_f, specificIndex, controls.Length);

				if (specificIndex > 0)
					specificIndex--;

				controls = new IHtmlElement[] { controls[specificIndex] };
			}
			if (controls.Length > 1) //Post-specific matching
			{
				Muffle(() =>
				{
					throw new ActivityException(BrowserError.FindMultiMatches, R.ErrorBrowserMultiMatches);
				});
			}

			Progress = 50;
			var input = controls[0] as IHtmlInput;
			// The chosen element must implement IHtmlInput with the CheckBox type; any other
			// element fails with AttributeNotCheckbox.
			if (input == null || input.InputType != HtmlInputType.CheckBox)
				throw new ActivityException(BrowserError.AttributeNotCheckbox, R.ErrorBrowserNotCheckbox);

			if (IsTaskAborting) throw new AmAbortException();

			ThreadExecution.Execute(() =>
			{
				// Check and Uncheck click only when the box is not yet in the wanted state.
				// CheckIf and UncheckIf behave the same way but also need EvaluateIfExpression to
				// be true; for example, CheckIf on an unchecked box with a false expression leaves
				// it unchecked. Inside this lambda, break and return have the same effect.
				switch (binder.CheckActionMode)
				{
				case CheckAction.Check:	if (input.Checked) break; goto case CheckAction.Toggle;
				case CheckAction.Uncheck: if (!input.Checked) break; goto case CheckAction.Toggle;
				case CheckAction.CheckIf: if (input.Checked) return; goto case CheckAction.Toggle;
				case CheckAction.UncheckIf: if (!input.Checked) return; goto case CheckAction.Toggle;
				case CheckAction.Toggle:
					// Toggle is also the shared path of the other cases, so the expression is only
					// evaluated for the two conditional modes, and a plain Toggle always clicks.
					if (binder.CheckActionMode == CheckAction.CheckIf || binder.CheckActionMode == CheckAction.UncheckIf) {
						if (!EvaluateIfExpression(binder.Expression)) break;
					}
					input.Click();
					break;
				}
			}, this);
			Progress = 90;
		}
	}
}
