/*
 * Finds one HTML element in a browser session by tag, id, name, attributes, content and an
 * optional DOM path, and copies it into a named dataset when it is a table. ExecuteStep gathers
 * only the criteria whose binder flags are on, rejects a search with none of them, narrows the
 * matches to one and hands the table to ConvertTableToDataSet. The conversion reads each row's
 * cells as text and checks IsTaskAborting inside its loops, so a long table can be stopped partway
 * through.
 */
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Plugins.Utilities;
using BelveNex.Resources.Plugins.Web;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium
{
    [ActivityRuntime(Executes = typeof(ExtractTableActivity))]
    public class ExtractTableRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ExtractTableBinder binder = (ExtractTableBinder)args.Binder;

            // -1 means no specific match is wanted, and it is replaced only when the binder asks
            // for one.
            int matchNumber = -1;
            if (binder.UseSpecificMatch)
                matchNumber = binder.RMatchIndex;

            string sessionName = binder.SessionName;
            string datasetName = binder.RDatasetName;
            string tag         = binder.IsFindByTagEnabled ? binder.Tag : null;
            string id          = binder.IsFindByIdEnabled  ? binder.Id  : null;
            string name        = binder.IsFindByNameEnabled ? binder.Name : null;
            string content     = binder.IsFindByContentEnabled ? binder.Content : null;
            string path        = !string.IsNullOrEmpty(binder.DomPath) ? binder.DomPath : null;

            // A fresh list stays empty when attribute search is off, so the criteria check below
            // can call Any() either way.
            List<BelveNex.Plugins.Dissection.Shelob.HtmlAttribute> attributes = new List<BelveNex.Plugins.Dissection.Shelob.HtmlAttribute>();
            if (binder.IsFindByAttributeEnabled)
                attributes.AddRange(binder.Attributes);

            // The list holds the binder's own attribute objects, so expanding names and values
            // here writes the expanded text back into them.
            foreach (BelveNex.Plugins.Dissection.Shelob.HtmlAttribute attribute in attributes)
            {
                attribute.Name = this.ExpandBelveNexString(attribute.Name);
                attribute.Value = this.ExpandBelveNexString(attribute.Value);
            }

            // The DOM path alone does not count as a criterion: with a path set but every other
            // criterion null and no attributes, the step still fails.
            if (tag == null && id == null && (name == null && !attributes.Any()) && content == null)
            {
                throw new ActivityException(BrowserError.NoCriteria, R.ErrorBrowserNoCriteria);
            }

            BrowserAdapter browser = (BrowserAdapter)GetSession(sessionName);
            if (!browser.IsValid)
                throw new ActivityException(BrowserError.BrowserClosed_f, R.ErrorBrowserClosed_f, sessionName);
            Log(R.ActivityRunningBrowserExtractTable_f, datasetName);
            this.Progress = 25;

            IHtmlElement[] elements;
            elements = browser.FindElements(path, id, name, tag, attributes, content);
            if (elements.Length < 1)
            {
                throw new ActivityException(BrowserError.NoMatches, R.ErrorBrowserNoMatches);
            }
            if (binder.UseSpecificMatch)
            {
                // Indexes are 1-based against the match count: with 4 matches, 4 selects
                // elements[3] and 5 fails, while 0 passes the check and, not being decremented,
                // also selects the first match.
                if (matchNumber > elements.Length || matchNumber < 0)
                {
                    throw new ActivityException(BrowserError.NotEnoughMatches_f, R.ErrorBrowserNotEnoughMatches_f, matchNumber, elements.Length);
                }
                if (matchNumber > 0)
                    --matchNumber;
                elements = new IHtmlElement[1] { elements[matchNumber] };
            }
            // More than one remaining match is reported through Muffle, and the code after it
            // works on elements[0].
            if (elements.Length > 1)
            {
                Muffle(() =>
                {
                    throw new ActivityException(BrowserError.MultiMatches, R.ErrorBrowserMultiMatches);
                });
            }

            this.Progress = 50;

            IHtmlTable table = elements[0] as IHtmlTable;
            if (table == null)
            {
                throw new ActivityException(BrowserError.VariableIsNotTable, R.ErrorBrowserNotTable);
            }
            // Passing false keeps the first row as data and names the columns Column1, Column2 and
            // so on.
            DataSet dataset = ConvertTableToDataSet(table, false);
            if (IsTaskAborting)
                throw new AmAbortException();
            CreateDataset(datasetName, dataset);
        }

        /// <summary>
        /// Columns are sized to the widest row: for rows with 2, 4 and 3 cells, four columns are
        /// made and shorter rows get empty strings in their missing cells. When firstIsHeader is
        /// set, row 0 supplies the column names wherever its cell text is non-null and is skipped
        /// as data. An empty table yields a dataset with no columns or rows.
        /// </summary>
        private DataSet ConvertTableToDataSet(IHtmlTable table, bool firstIsHeader)
        {
            if (table == null)
            {
                throw new ActivityException(BrowserError.VariableIsNotTable, R.ErrorBrowserNotTable);
            }

            DataSet dataSet = new DataSet();
            if (table.Rows.Count > 0)
            {
                int columnCount = 0;
                foreach (IHtmlTableRow row in table.Rows)
                {
                    if (IsTaskAborting)
                        throw new AmAbortException();
                    if (row.Cells.Count > columnCount)
                        columnCount = row.Cells.Count;
                }
                int firstRow = 0;
                IHtmlTableRow headerRow = table.Rows[0];
                for (int column = 0; column < columnCount; ++column)
                {
                    string name = "Column" + (column + 1).ToString();
                    if (firstIsHeader && column < headerRow.Cells.Count && headerRow.Cells[column].TextContent != null)
                        name = headerRow.Cells[column].TextContent;
                    dataSet.Columns.Add(name);
                }
                if (firstIsHeader)
                    ++firstRow;
                int count = table.Rows.Count;
                for (int rowIndex = firstRow; rowIndex < count; ++rowIndex)
                {
                    IHtmlTableRow tableRow = table.Rows[rowIndex];
                    // Null rows are skipped rather than added as empty rows.
                    if (tableRow != null)
                    {
                        DataSet.Row dsRow = dataSet.CreateRow();
                        for (int cellIndex = 0; cellIndex < columnCount; ++cellIndex)
                        {
                            if (IsTaskAborting)
                                throw new AmAbortException();
                            // idx copies the loop variable so that the lambda passed to Muffle
                            // captures this cell's index.
                            int idx = cellIndex;
                            Muffle(() => { dsRow.Cells[idx] = idx < tableRow.Cells.Count && tableRow.Cells[idx].TextContent != null ? tableRow.Cells[idx].TextContent : string.Empty; });
                        }
                        dataSet.Rows.Add(dsRow);
                    }
                }
            }
            return dataSet;
        }
    }
}
