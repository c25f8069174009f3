/*
 * Runs a loop over the rows of a list view or grid control found through accessibility, one row
 * per iteration. Reset finds the first visible node matching the binder's rules in the first
 * window that has one. It keeps the rows that pass the include and exclude patterns, optionally
 * sorts them by text, and stores them with the column headers in a StateData object as the loop
 * parameter. MoveNext advances the shared index. ExecuteIteration writes the current row's text to
 * the result variable, plus a one-row dataset if asked, and CleanUp disposes every row that was
 * kept. ExecuteIteration reads the row at the index MoveNext left, so it is meaningful only after
 * MoveNext has returned true.
 */
using BelveNex.Accessibility;
using BelveNex.Plugins;
using BelveNex.Plugins.Dissection.Activities.Interactivity;
using BelveNex.Plugins.Dissection.Binders.Interactivity;
using BelveNex.Plugins.Dissection.Runtime.Utility;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.Dissection;
using BelveNex.Utilities.WinApi.ActiveAccessibility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Interactivity
{
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(BamLoopListActivity))]
    public class BamLoopListRuntime : LoopingActivityRuntime
    {
        /// <summary>
        /// Loop state carried between calls as the loop parameter: Reset fills it, MoveNext and
        /// ExecuteIteration read it, and CleanUp disposes its rows. Reset sets exactly one of Items
        /// and ItemsRows, and a null ItemsRows is what selects the list-view path.
        /// </summary>
        private class StateData
        {
            /// <summary>
            /// Position of the current row; starts at -1 so the first MoveNext moves it to 0.
            /// </summary>
            public int Index;
            public List<IListItem> Items;             //ListView items
            public List<IGridRow> ItemsRows;          //DataGridView items
            /// <summary>
            /// Headers of the found control, used to name dataset columns in every iteration.
            /// </summary>
            public string[] ColumnHeaders;
        }

        #region Protected Methods

        /// <summary>
        /// Maps the binder's engine choice to the accessibility library's value; any value not
        /// listed falls back to AccessibilityEngine.Default.
        /// </summary>
        protected AccessibilityEngine GetAccessibilityEngine(BamLoopListBinder.AccessibilityEngine engine) 
        {
            switch (engine)
            {
                case BamLoopListBinder.AccessibilityEngine.Any:
                    return AccessibilityEngine.Any;
                case BamLoopListBinder.AccessibilityEngine.Java:
                    return AccessibilityEngine.Java;
                case BamLoopListBinder.AccessibilityEngine.Browser:
                    return AccessibilityEngine.Browser;
                case BamLoopListBinder.AccessibilityEngine.Pdf:
                    return AccessibilityEngine.Pdf;
                case BamLoopListBinder.AccessibilityEngine.OpenOffice:
                    return AccessibilityEngine.OpenOffice;
            }
            return AccessibilityEngine.Default;
        }

        /// <summary>
        /// Finds the control, snapshots its filtered rows and stores them as the loop state. Throws
        /// ActivityException when no window or no visible matching node is found, or when the node
        /// is neither a list view nor a non-table grid.
        /// </summary>
        protected override void Reset(LoopArgs args)
        {
            var binder = (BamLoopListBinder)args.Binder;
            ValidateVariable(binder.ResultVariable);
            // Either pattern may be null, in which case that filter is skipped.
            Regex include = binder.RIncludePattern;
            Regex exclude = binder.RExcludePattern;

            // Find
            Progress = 5;
            Log(R.FindingMatchingWindows);
            Progress = 15;

            // We have to pump messages while initializing the engine
            Engine.Initialize();
            System.Windows.Forms.Application.DoEvents();

            // An empty handle list ends the activity before any accessibility search is made.
            IList<IntPtr> windowHandles = Engine.FindWindows(binder.RWindowTitleSpec, binder.RWindowClassSpec, binder.RWindowHandleSpec);
            if (windowHandles.Count < 1)
                throw new ActivityException(ActiveAccessibilityError.ObjectNotFound, R.ErrorWindowNotFound);

            Log(R.FindingMatchingObjects);
            Progress = 35;

            INode rootNode = null;
            foreach (IntPtr hWnd in windowHandles)
            {
                // Windows are tried in the order returned, and a null window is skipped; the first
                // window holding a visible match wins and later windows are not searched.
                using (IWindow window = Engine.FromWindowHandle(GetAccessibilityEngine(binder.Engine), hWnd))
                {
                    if (window == null)
                    {
                        continue;
                    }

                    // The callback returns false once the task starts aborting.
                    IEnumerable<INode> nodes = window.Find(
                        binder.RGetMatchRules(),
                        node => !IsTaskAborting,
                        true);

                    IEnumerable<INode> vNodes = nodes.Where(tempNode => tempNode.IsVisible);

                    rootNode = vNodes.FirstOrDefault();

                    if (rootNode != null)
                    {
                        break; // foreach window
                    }
                }
            }

            if (rootNode == null)
                throw new ActivityException(ActiveAccessibilityError.ElementNotFound, R.ErrorObjectNotFound);

            // Extract
            Progress = 95;

            List<IListItem> items = null;       // Hold ListView items
            List<IGridRow> gridItems = null;    // Hold DataGridView items
            string[] colHeaders = null;     // Column headers; ListView or DataGridView

            // We can reuse the using from Find, but it complains of accessing a disposed window
            using (rootNode)
            {
                // A node that is neither a list view nor a grid-that-is-not-a-table is refused.
                if (rootNode is IListView)
                {
                    var listView = rootNode as IListView;
                    if (listView == null)
                    {
                        rootNode.Dispose();
                        throw new ActivityException(ActiveAccessibilityError.ElementNotFound, R.ErrorObjectNotValid);
                    }

                    if (IsTaskAborting) throw new AmAbortException();

                    // ToList runs the filter at once, so rejected rows are disposed here and only
                    // accepted rows stay alive, owned by the loop state until CleanUp. A null Text
                    // is matched as an empty string. Example: include ^A and exclude B keep
                    // "Apple" but drop "ABC" and "Pear".
                    items = (from ISelectable node in listView.Items
                             select (IListItem)node).
                             Where(item =>
                             {
                                 if (include != null && !include.IsMatch(item.Text ?? String.Empty))
                                 {
                                     item.Dispose();
                                     return false;
                                 }

                                 if (exclude != null && exclude.IsMatch(item.Text ?? String.Empty))
                                 {
                                     item.Dispose();
                                     return false;
                                 }

                                 return true;
                             }).
                             ToList();

                    // Copied to an array so the headers outlive the node that the using block
                    // disposes.
                    colHeaders = listView.ColumnHeaders.ToArray();

                    if (binder.Sorting != LoopSort.NotSorted)
                    {
                        Log(R.SortingItems);
                        Progress = 65;
                        // String.Compare here is culture-sensitive and orders a null Text before
                        // any string; any setting other than Forward negates the result, which
                        // gives descending order.
                        items.Sort((left, right) =>
                        {
                            int ret = String.Compare(left.Text, right.Text);
                            return binder.Sorting == LoopSort.Forward ? ret : -ret;
                        });
                    }

                    // The rows and headers stay in the loop state after rootNode is disposed; the
                    // row items themselves are disposed only by CleanUp.
                    args.LoopParameter = new StateData() { Index = -1, Items = items, ColumnHeaders = colHeaders };
                }
                else if (rootNode is IGrid && !(rootNode is ITable)) //Handle DataGridView
                {
                    var grid = rootNode as IGrid;
                    if (grid == null)
                    {
                        rootNode.Dispose();
                        throw new ActivityException(ActiveAccessibilityError.ElementNotFound, R.ErrorObjectNotValid);
                    }

                    if (IsTaskAborting) throw new AmAbortException();

                    // Same filtering and disposal as the list-view path, applied to grid rows,
                    // each cast to IGridRow.
                    gridItems = (from ISelectable node in grid.Items
                                 select (IGridRow)node).
                             Where(item =>
                             {
                                 if (include != null && !include.IsMatch(item.Text ?? String.Empty))
                                 {
                                     item.Dispose();
                                     return false;
                                 }

                                 if (exclude != null && exclude.IsMatch(item.Text ?? String.Empty))
                                 {
                                     item.Dispose();
                                     return false;
                                 }

                                 return true;
                             }).
                             ToList();

                    colHeaders = grid.ColumnHeaders.ToArray();

                    if (binder.Sorting != LoopSort.NotSorted)
                    {
                        Log(R.SortingItems);
                        Progress = 65;
                        gridItems.Sort((left, right) =>
                        {
                            int ret = String.Compare(left.Text, right.Text);
                            return binder.Sorting == LoopSort.Forward ? ret : -ret;
                        });
                    }

                    // Setting ItemsRows and leaving Items null marks this state as the grid path
                    // for MoveNext, ExecuteIteration and CleanUp.
                    args.LoopParameter = new StateData() { Index = -1, ItemsRows = gridItems, ColumnHeaders = colHeaders };
                }
                else
                    throw new ActivityException(ActiveAccessibilityError.ElementNotFound, R.ErrorObjectNotValid);
            }
        }

        /// <summary>
        /// Pre-increments the index and reports whether it is still in range. Example with three
        /// kept rows: successive calls leave Index at 0, 1 and 2 and return true, then leave it at
        /// 3 and return false.
        /// </summary>
        protected override bool MoveNext(LoopState state)
        {
            var s = (StateData)state.LoopParameter;
            if (s.ItemsRows == null)
            {
                return ++s.Index < s.Items.Count;
            }
            else
            {
                return ++s.Index < s.ItemsRows.Count;
            }

        }

        /// <summary>
        /// Publishes the row at the current index. Its text goes to the result variable, and when
        /// PopulateDataset is set, a one-row dataset is created whose columns are the sanitized
        /// headers followed by Index and IsSelected.
        /// </summary>
        protected override void ExecuteIteration(LoopState state)
        {
            var s = (StateData)state.LoopParameter;
            var binder = (BamLoopListBinder)state.Binder;

            IListItem item = null;
            IGridRow gridRow = null;

            if (s.ItemsRows == null)
            {
                //List
                item = s.Items[s.Index];
                // For list views the result is the item's own Text.
                UpdateVariable(binder.ResultVariable, item.Text);

                if (binder.PopulateDataset)
                {
                    DataSet ds = new DataSet();

                    #region DataSet Setup
                    // Header names become identifier-like column names: every character other than
                    // a letter, digit or underscore becomes an underscore, and a name that is
                    // empty or starts with a digit gets a leading underscore. Example: "2nd Name"
                    // becomes "2nd_Name" and then "_2nd_Name"; an empty header becomes "_".
                    var invalidChars = new Regex("[^A-Za-z0-9_]");
                    string[] itemHeaders = s.ColumnHeaders;
                    // The item's per-column texts; the copy loop below reads one entry for each
                    // header, in header order.
                    string[] columns = item.Columns.ToArray();

                    int length = itemHeaders.Length;

                    foreach (var header in itemHeaders)
                    {
                        var tempColumnName = invalidChars.Replace(header, "_");

                        if (tempColumnName.Length < 1 || Regex.IsMatch(tempColumnName, "^[0-9]"))
                        {
                            tempColumnName = "_" + tempColumnName;
                        }

                        ds.Columns.Add(tempColumnName);
                    }

                    // These two columns sit right after the header columns, at positions equal to
                    // the header count and one more.
                    ds.Columns.Add("Index");
                    ds.Columns.Add("IsSelected");

                    // The row is added to the dataset first, and its cells are written through the
                    // row object afterwards.
                    var ActiveRow = ds.CreateRow();
                    ds.Rows.Add(ActiveRow);

                    // Copy to dataset
                    for (int i = 0; i < length; i++)
                        ActiveRow.Cells[i] = columns[i];

                    // Index is 1-based and counts the position in the filtered, sorted loop, so
                    // the third iteration writes 3. Incrementing length moves the IsSelected value
                    // into the next cell.
                    ActiveRow.Cells[length++] = s.Index + 1;
                    ActiveRow.Cells[length++] = item.IsSelected ? "YES" : "NO";

                    CreateDataset(binder.ResultDataset, ds);
                    #endregion
                }
            }
            else
            {
                //Grid
                gridRow = s.ItemsRows[s.Index];

                // For grid rows, the result joins every grid cell of the row, each followed by a
                // space, so it ends with a trailing space. Example: cells "Ann" and "42" give "Ann
                // 42 ".
                var concatenated = new StringBuilder();
                for (int i = 0; i < gridRow.Grid.ColumnCount; i++)
                {
                    concatenated.Append(gridRow.Grid.GetItemName(gridRow.Index, i));
                    concatenated.Append(" "); // Space seperator between columns
                }

                UpdateVariable(binder.ResultVariable, concatenated.ToString());

                if (binder.PopulateDataset)
                {
                    DataSet ds = new DataSet();

                    #region DataSet Setup
                    var invalidChars = new Regex("[^A-Za-z0-9_]");
                    string[] itemHeaders = s.ColumnHeaders;

                    int length = itemHeaders.Length;
                    // For grids, the Index column reports the row's own position in the grid, not
                    // the loop position.
                    int index = gridRow.Index;

                    foreach (var header in itemHeaders)
                    {
                        var tempColumnName = invalidChars.Replace(header, "_");

                        if (tempColumnName.Length < 1 || Regex.IsMatch(tempColumnName, "^[0-9]"))
                        {
                            tempColumnName = "_" + tempColumnName;
                        }

                        ds.Columns.Add(tempColumnName);
                    }

                    ds.Columns.Add("Index");
                    ds.Columns.Add("IsSelected");

                    var ActiveRow = ds.CreateRow();
                    ds.Rows.Add(ActiveRow);

                    // Copy to dataset
                    for (int idx = 0; idx < gridRow.Grid.ColumnCount; idx++)
                    {
                        // Cells are filled for every grid column, while Index and IsSelected are
                        // placed at the header count, so the two line up when ColumnCount equals
                        // the number of headers.
                        ActiveRow.Cells[idx] = gridRow.Grid.GetItemName(gridRow.Index, idx);
                    }

                    // Example: a row at grid position 4 writes 5 here, even when it is the first
                    // iteration after filtering or sorting.
                    ActiveRow.Cells[length++] = index + 1;
                    ActiveRow.Cells[length++] = gridRow.IsSelected ? "YES" : "NO";

                    CreateDataset(binder.ResultDataset, ds);
                    #endregion
                }

            }
        }

        /// <summary>
        /// Releases every row that Reset kept, from whichever list was filled; rows rejected by the
        /// filters were already disposed in Reset.
        /// </summary>
        protected override void CleanUp(LoopState state)
        {
            var s = (StateData)state.LoopParameter;
            if (s.Items != null)
            {
                foreach (var item in s.Items) item.Dispose();
            }
            if (s.ItemsRows != null)
            {
                foreach (var item in s.ItemsRows) item.Dispose();
            }
        }

        #endregion
    }
}
