namespace BelveNex.Plugins.Dissection.Runtime.Activities.Browser {
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using BelveNex.Plugins.Dissection.Actions;
	using BelveNex.Plugins.Dissection.Binders.Browser;
	using BelveNex.Plugins.Dissection.Shelob;
	using BelveNex.Plugins.Dissection.Shelob.Adapters;
	using BelveNex.Plugins.Runtime;
	using BelveNex.Plugins.Types;
	using BelveNex.Resources.Plugins.Web;

	/// <summary>
	/// 	Structure representing the GetBinder activityruntime class
	/// </summary>
	[ActivityRuntime(Executes = typeof(BelveNex.Plugins.Dissection.Activities.Browser.GetActivity))]
	public class GetRuntime : ActivityRuntime {
		/// <summary>
		/// Picks the value to read by attribute type; any other type reads the named attribute,
		/// which may be null.
		/// </summary>
		private String GetValue(GetBinder binder, IHtmlElement el) {
			if(binder.AttributeType == HtmlAttributeType.InnerHtml)
				return el.InnerHTML;
			if(binder.AttributeType == HtmlAttributeType.Tag)
				return el.Tag;
			if(binder.AttributeType == HtmlAttributeType.Inner)
				return el.Text;
			return el.GetAttribute(binder.SpecificAttribute);
		}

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
		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "elMatch")]
		protected override void ExecuteStep(ExecuteArgs args) {
			GetBinder binder = (GetBinder)args.Binder;

			String sessName = binder.SessionName;
			// -1 means no specific match; a specific index is 1-based.
			Int32 matchIndex = -1;
			if(binder.UseSpecificMatch) matchIndex = binder.RMatchIndex;

			String tag = binder.IsFindByTagEnabled ? binder.Tag : null;
			String id = binder.IsFindByIdEnabled ? binder.Id : null;
			String name = binder.IsFindByNameEnabled ? binder.Name : null;
			String content = binder.IsFindByContentEnabled ? binder.Content : null;
			String domPath = !String.IsNullOrEmpty(binder.DomPath) ? binder.DomPath : null;
			var attList = new System.Collections.Generic.List<HtmlAttribute>();
			if(binder.IsFindByAttributeEnabled) attList.AddRange(binder.Attributes);

			// Expand variables in criteria
			foreach(var attr in attList) {
				attr.Name = ExpandBelveNexString(attr.Name);
				attr.Value = ExpandBelveNexString(attr.Value);
			}

			// The DOM path alone is not enough; one of tag, id, name, attribute or content is
			// required.
			if(tag == null && id == null && name == null && !attList.Any() && content == null) {
				throw new ActivityException(BrowserError.NoCriteria, R.ErrorBrowserNoCriteria);
			}
			this.Log(R.ActivityRunningBrowserMatching);
			this.Progress = 50;

			var adapter = (BrowserAdapter)this.GetSession(sessName);
			IHtmlElement[] elements = adapter.FindElements(domPath, id, name, tag, attList, content);
			if(elements.Length < 1) throw new ActivityException(BrowserError.NoMatches, R.ErrorBrowserNoMatches);

			// Single match writes one variable; otherwise every match becomes a row of a
			// one-column dataset.
			if(binder.SingleMatch) {
				this.Progress = 75;
				String resVarName = binder.RResultVariable;
				this.Log(R.ActivityRunningBrowserGetSingle_f, BrowserLegacyAction.GetAttrDescription(binder.AttributeType, binder.SpecificAttribute), resVarName);

				if(binder.UseSpecificMatch) {
					// With 4 matches, index 5 fails, index 4 picks elements[3], and index 0 picks
					// the first.
					if(matchIndex > elements.Length || matchIndex < 0) {
						throw new ActivityException(BrowserError.NotEnoughMatches, R.ErrorBrowserNotEnoughMatches_f, matchIndex, elements.Length);
					}
					if(matchIndex > 0) matchIndex--;
					elements = new IHtmlElement[] { elements[matchIndex] };
				}

				if(elements.Length > 1) {
					// Several matches are reported through Muffle; the first match is used when
					// the error is muffled.
					Muffle(() => {
						throw new ActivityException(BrowserError.MultipleMatches, R.ErrorBrowserMultiMatches);
					});
				}
				this.UpdateVariable(resVarName, this.GetValue(binder, elements[0]));
			} else {
				this.Progress = 60;
				String resDsName = binder.RResultDataset;
				this.Log(R.ActivityRunningBrowserGetMulti_f, BrowserLegacyAction.GetAttrDescription(binder.AttributeType, binder.SpecificAttribute), resDsName);

				DataSet ds = new DataSet(new[] { "Value" });
				foreach(var control in elements) {
					// Each row is added through Muffle, so one failing element drops only its own
					// row.
					Muffle(() => ds.Rows.Add(ds.CreateRow(this.GetValue(binder, control))));
				}
				this.CreateDataset(resDsName, ds);
			}
		}
	}
}
