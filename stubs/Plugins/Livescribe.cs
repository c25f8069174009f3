// Stand-in for the host's plug-in SDK: the list and tree query modes of BelveNex.Plugins.Livescribe
// that the get-selected-list-item and set-selected-tree-item steps take.
namespace BelveNex.Plugins.Livescribe
{
    /// <summary>Which selected items a query reads.</summary>
    public enum ListItemQueryMode
    {
        First,
        Last,
        All
    }

    /// <summary>Whether a query gives the items' texts (one row) or every column of them (all rows, a dataset).</summary>
    public enum ListItemQueryColumns
    {
        OneRow,
        AllRows
    }

    /// <summary>Which of the matching tree items is selected.</summary>
    public enum TreeItemSelectionMode
    {
        First,
        Last
    }
}
