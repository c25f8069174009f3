namespace BelveNex.Plugins.Dissection.Runtime.Activities.Browser {
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using BelveNex.Plugins.Dissection.Binders.Browser;
	using BelveNex.Plugins.Dissection.Shelob;
	using BelveNex.Plugins.Dissection.Shelob.Adapters;
	using BelveNex.Plugins.Runtime;
	using BelveNex.Plugins.Types;
	using BelveNex.Resources.Plugins.Web;

	/// <summary>
	/// 	Structure representing the ExtractTableBinder activityruntime class
	/// </summary>
	[ActivityRuntime(Executes = typeof(BelveNex.Plugins.Dissection.Activities.Browser.ExtractTableActivity))]
	[SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults")]
	public class ExtractTableRuntime : ActivityRuntime {
		/// <summary>
		/// Called by the Activity Manager when executing the activity.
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
			ExtractTableBinder binder = (ExtractTableBinder)args.Binder;

			// -1 means no specific match; a specific match index is 1-based, so 3 picks
			// elements[2].
			Int32 matchIndex = -1;
			if(binder.UseSpecificMatch) matchIndex = binder.RMatchIndex;
			String sessName = binder.SessionName;
			String dsName = binder.RDatasetName;

			String tag = binder.IsFindByTagEnabled ? binder.Tag : null;
			String id = binder.IsFindByIdEnabled ? binder.Id : null;
			String name = binder.IsFindByNameEnabled ? binder.Name : null;
			String content = binder.IsFindByContentEnabled ? binder.Content : null;
			// An empty DOM path is passed as null so the search is not limited to a path.
			String domPath = !String.IsNullOrEmpty(binder.DomPath) ? binder.DomPath : null;
			var attList = new System.Collections.Generic.List<HtmlAttribute>();
			if(binder.IsFindByAttributeEnabled) attList.AddRange(binder.Attributes);

			// Expand variables in criteria
			foreach(var attr in attList) {
				// Names and values are expanded on the binder's attribute objects themselves, as
				// the list holds the same references.
				attr.Name = ExpandBelveNexString(attr.Name);
				attr.Value = ExpandBelveNexString(attr.Value);
			}

			// The DOM path alone does not count as a criterion; at least one of these five must be
			// set.
			if(tag == null && id == null && name == null && !attList.Any() && content == null) {
				throw new ActivityException(BrowserError.NoCriteria, R.ErrorBrowserNoCriteria);
			}
			var adapter = (BrowserAdapter)this.GetSession(sessName);
			this.Log(R.ActivityRunningBrowserExtractTable_f, dsName);

			this.Progress = 25;
			IHtmlElement[] elements = adapter.FindElements(domPath, id, name, tag, attList, content);
			if(elements.Length < 1) throw new ActivityException(BrowserError.NoMatches, R.ErrorBrowserNoMatches);

			if(binder.UseSpecificMatch) {
				// Indexes above the count or below 0 are rejected; with 4 matches, index 5 fails
				// and index 4 picks elements[3].
				if(matchIndex > elements.Length || matchIndex < 0) {
					throw new ActivityException(BrowserError.NotEnoughMatches, R.ErrorBrowserNotEnoughMatches_f, matchIndex, elements.Length);
				}
				// An index of 0 is left as is and picks the first element, the same as index 1.
				if(matchIndex > 0) matchIndex--;
				elements = new IHtmlElement[] { elements[matchIndex] };
			}

			if(elements.Length > 1) {
				// More than one match is reported through Muffle, and the first match is used when
				// the error is muffled.
				Muffle(() => {
					throw new ActivityException(BrowserError.MultipleMatches, R.ErrorBrowserMultiMatches);
				});
			}

			this.Progress = 50;
			var table = elements[0] as IHtmlTable;
			if(table == null) {
				throw new ActivityException(BrowserError.NotTable, R.ErrorBrowserNotTable);
			}

			// The first row is always treated as data here; columns get generic names.
			DataSet ds = this.ConvertTableToDataSet(table, false);

			// If we get aborted, don't update the variables!
			if(this.IsTaskAborting) throw new AmAbortException();

			// Convert the return value to a dataset
			this.CreateDataset(dsName, ds);
		}

		/// <summary>
		/// Builds a dataset with as many columns as the widest row; shorter rows are padded with
		/// empty strings.
		/// </summary>
		private DataSet ConvertTableToDataSet(IHtmlTable table, Boolean firstIsHeader) {
			if(table == null) {
				throw new ActivityException(BrowserError.NotTable, R.ErrorBrowserNotTable);
			}
			var ds = new DataSet();

			if(table.Rows.Count > 0) {
				Int32 maxCols = 0;
				// One pass finds the widest row, so rows of 2, 5 and 3 cells give 5 columns.
				foreach(var row in table.Rows) {
					if(this.IsTaskAborting) throw new AmAbortException();
					if(row.Cells.Count > maxCols) maxCols = row.Cells.Count;
				}
				Int32 firstDataRow = 0;

				var headerRow = table.Rows[0];
				for(Int32 j = 0; j < maxCols; j++) {
					// Default names are 1-based: Column1, Column2 and so on.
					String name = "Column" + (j + 1);
					if(firstIsHeader) {
						if(j < headerRow.Cells.Count && headerRow.Cells[j].TextContent != null)
							name = headerRow.Cells[j].TextContent;
					}
					ds.Columns.Add(name);
				}
				// With a header row, data copying starts at the second row.
				if(firstIsHeader) firstDataRow = 1;

				Int32 rowCount = table.Rows.Count;
				for(Int32 rowIndex = firstDataRow; rowIndex < rowCount; rowIndex++) {
					var row = table.Rows[rowIndex];
					// Null rows are skipped, so the dataset can have fewer rows than the table.
					if(row == null) continue;
					var dsRow = ds.CreateRow();
					for(Int32 j = 0; j < maxCols; j++) {
						if(this.IsTaskAborting) throw new AmAbortException();
						// Each cell is written through Muffle, so one failing cell does not stop
						// the rest of the row.
						Muffle(
							() => dsRow.Cells[j] = j < row.Cells.Count
								&& row.Cells[j].TextContent != null
								? row.Cells[j].TextContent
								: String.Empty
						);
					}
					ds.Rows.Add(dsRow);
				}
			}
			return ds;
		}
	}
}
