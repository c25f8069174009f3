/*
 * Reads which rows are selected in a matched list view or grid and returns them either as
 * comma-joined text in variables or as a dataset. ExecuteStep checks the output variables,
 * resolves the element with GetMatchingObject and then branches on its type. IListView items are
 * scanned with 1-based positions. IGrid rows that are not ITable are scanned with 0-based
 * positions. Anything else raises ObjectNotValid. In both branches, QueryMode picks every selected
 * row, the first one or the last one. An empty result raises ObjectIsNotSelected, and the row
 * wrappers are disposed in a finally block after the outputs are written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BelveNex.Accessibility;
using BelveNex.Plugins.Dissection.Binders.Interactivity;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Dissection.Activities.Interactivity;
using BelveNex.Plugins;
using BelveNex.Plugins.Livescribe;
using BelveNex.Resources.Plugins.Dissection;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Interactivity
{
    /// <summary>
    /// This is the runtime of the <see cref="BamGetSelectedListItemActivity"/>.  It is responsible for actually "running" the activity.
    /// </summary>
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(BamGetSelectedListItemActivity))]
    public class BamGetSelectedListItemRuntime : BamInteractivityRuntime
    {
        /// <summary>
        ///Queries Items.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamGetSelectedListItemBinder)args.Binder;
            // Only the one-row output uses ResultVariable and IndexVariable, so only those are
            // checked, and the check happens before the element lookup. The dataset target is not
            // checked here.
            if(binder.Columns == ListItemQueryColumns.OneRow)
            {
                ValidateVariable(binder.ResultVariable);
                if(binder.PopulateItemIndexVariable)
                    ValidateVariable(binder.IndexVariable);
            }
            using (var node = GetMatchingObject(binder))
            {
                if (IsTaskAborting) throw new AmAbortException();

                var listView = node as IListView;
                if (listView != null)
                {
                    // index counts every item, selected or not, so positions are 1-based within
                    // the whole list: with items A, B and C and only C selected, C is stored under
                    // 3.
                    var index = 0;
                    var lastMatch = -1;
                    IListItem lastItem = null;
                    // In All mode this dictionary is filled inside the loop. First and Last only
                    // track lastMatch and lastItem, and that single pair is added after the loop.
                    var items = new Dictionary<int, IListItem>();
                    // ToList takes one snapshot, so the wrapper objects that are scanned are the
                    // same ones disposed in the finally block.
                    var containerItems = listView.Items.Select(sel => (IListItem) sel).ToList();
                    try
                    {
                        foreach (var item in containerItems)
                        {
                            index++;

                            if (!item.IsSelected)
                                continue;

                            else if (binder.QueryMode == ListItemQueryMode.All && item.IsSelected)
                                items.Add(index, item);

                            else if (binder.QueryMode == ListItemQueryMode.First)
                            {
                                lastMatch = index;
                                lastItem = item;
                                // First stops at the earliest selected item. Last keeps
                                // overwriting lastMatch and lastItem, so the final selected item
                                // wins.
                                break;
                            }
                            else if (binder.QueryMode == ListItemQueryMode.Last)
                            {
                                lastMatch = index;
                                lastItem = item;
                            }
                        }
                        Log(R.TraversingSelection);

                        // lastItem stays null in All mode, so nothing is added here in that mode.
                        if (lastItem != null)
                            items.Add(lastMatch, lastItem);

                        // Reached when nothing is selected, or when QueryMode is none of All,
                        // First or Last, because then no branch stores an item.
                        if (items.Count < 1)
                            throw new ActivityException((int)ActiveAccessibilityError.ObjectIsNotSelected, R.ErrorNoneSelected);

                        if (binder.Columns == ListItemQueryColumns.OneRow)
                        {
                            // Each item's Text is joined with commas: selected items B and C at
                            // positions 2 and 3 give "B,C" here and "2,3" for the index variable.
                            UpdateVariable(binder.ResultVariable, string.Join(",", items.Select(kvp => kvp.Value.Text)));

                            if (binder.PopulateItemIndexVariable)
                            {
                                UpdateVariable(binder.IndexVariable, string.Join(",", items.Keys));
                            }
                        }
                        else if (binder.Columns == ListItemQueryColumns.AllRows)
                        {
                            // Column names keep only letters, digits and underscores, and get an
                            // underscore prefix when they are empty or start with a digit: "2nd
                            // Name" becomes "_2nd_Name", and an empty header becomes "_".
                            var regex = new System.Text.RegularExpressions.Regex("[^A-Za-z0-9_]");
                            var ds = new Types.DataSet();
                            int headerCount = 0;
                            foreach (var header in listView.ColumnHeaders)
                            {
                                headerCount++;
                                string col = regex.Replace(header, "_");
                                if (col.Length < 1 || System.Text.RegularExpressions.Regex.IsMatch(col, "^[0-9]"))
                                    col = "_" + col;
                                ds.Columns.Add(col);
                            }
                            // Index is added after every header column, so it is the last column,
                            // which is why each row writes its key at Columns.Count - 1.
                            ds.Columns.Add("Index");
                            foreach (var kvp in items)
                            {
                                var row = ds.CreateRow();
                                ds.Rows.Add(row);
                                int j = 0;
                                foreach (var rowVal in kvp.Value.Columns)
                                {
                                    // headerCount is the number of header columns. Extra cell values are
                                    // dropped so they cannot overwrite the Index column.
                                    if (j >= headerCount) break;
                                    row.Cells[j++] = rowVal;
                                }
                                // Stores the 1-based position from the scan, not the row's place
                                // among the selected rows.
                                row.Cells[ds.Columns.Count - 1] = kvp.Key;
                            }
                            CreateDataset(binder.ResultDataset, ds);
                        }
                    }
                    finally
                    {
                        // Runs whether the outputs were written or an exception was raised; the
                        // variables and dataset have already been written above.
                        foreach (var item in containerItems)
                            item.Dispose();
                    }
                }
                else if (node is IGrid && !(node is ITable))
                {
                    var grid = node as IGrid;
                    var lastMatch = -1;
                    // Holds 0-based row numbers. All adds each selected row; First and Last leave
                    // a single row in lastMatch, which is added after the loop when it is not -1.
                    var selectedRows = new List<int>();

                    var containerItems = grid.Items.Select(sel => (IGridRow)sel).ToList();
                    try
                    {
                        for (int i = 0; i < containerItems.Count; i++)
                        {
                            if (!containerItems[i].IsSelected) continue;
                            if (binder.QueryMode == ListItemQueryMode.All && containerItems[i].IsSelected)
                                selectedRows.Add(i);

                            else if (binder.QueryMode == ListItemQueryMode.First)
                            {
                                lastMatch = i;
                                break;
                            }
                            else if (binder.QueryMode == ListItemQueryMode.Last)
                            {
                                lastMatch = i;
                            }
                        }

                        Log(R.TraversingSelection);

                        if (lastMatch >= 0)
                            selectedRows.Add(lastMatch);

                        if (selectedRows.Count < 1)
                            throw new ActivityException((int)ActiveAccessibilityError.ObjectIsNotSelected, R.ErrorNoneSelected);

                        if (binder.Columns == ListItemQueryColumns.OneRow)
                        {
                            var names = new List<string>();
                            foreach (var row in selectedRows)
                            {
                                // Each selected row contributes only the value of its column 0, so
                                // the variable gets the first cell of every selected row, joined
                                // with commas.
                                names.Add(grid.GetItemName(row, 0));
                            }
                            UpdateVariable(binder.ResultVariable, string.Join(",", names));
                            // The index variable receives 0-based row numbers: the first and third
                            // rows give "0,2".
                            if (binder.PopulateItemIndexVariable)
                                UpdateVariable(binder.IndexVariable, string.Join(",", selectedRows));
                        }
                        else if (binder.Columns == ListItemQueryColumns.AllRows)
                        {
                            var regex = new System.Text.RegularExpressions.Regex("[^A-Za-z0-9_]");
                            var ds = new Types.DataSet();
                            foreach (var header in grid.ColumnHeaders)
                            {
                                string col = regex.Replace(header, "_");
                                if (col.Length < 1 || System.Text.RegularExpressions.Regex.IsMatch(col, "^[0-9]"))
                                    col = "_" + col;
                                ds.Columns.Add(col);
                            }
                            ds.Columns.Add("Index");
                            foreach (var row in selectedRows)
                            {
                                var dataRow = ds.CreateRow();
                                ds.Rows.Add(dataRow);
                                // Cell values come from GetItemName for each column index below
                                // grid.ColumnCount.
                                for (int j = 0; j < grid.ColumnCount; j++)
                                {
                                    dataRow.Cells[j] = grid.GetItemName(row, j);
                                }
                                // Here the index is row + 1, so the first grid row appears as 1 in
                                // the dataset but as 0 in the one-row index variable.
                                dataRow.Cells[ds.Columns.Count - 1] = row + 1;
                            }
                            CreateDataset(binder.ResultDataset, ds);
                        }
                    }
                    finally
                    {
                        // Every row wrapper from the snapshot is disposed, on success or failure.
                        foreach (var item in containerItems)
                            item.Dispose();
                    }
                }
                else
                    throw new ActivityException((int)ActiveAccessibilityError.ObjectNotValid, R.ErrorObjectNotValid);
            }
        }
    }
}
