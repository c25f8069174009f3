// Stand-in for the host's plug-in SDK: datasets and the host's accessibility engine setting.
using System.Collections.Generic;
using System.Linq;

namespace BelveNex.Plugins.Types
{
    /// <summary>A table of named columns and rows of cells that a step hands to the task.</summary>
    public class DataSet
    {
        public List<string> Columns { get; } = new List<string>();
        public List<Row> Rows { get; } = new List<Row>();

        public DataSet(params string[] columns)
        {
            Columns.AddRange(columns ?? new string[0]);
        }

        /// <summary>A row with one cell for each column, filled from the values in order.</summary>
        public Row CreateRow(params object[] values)
        {
            var row = new Row(Columns.Count);
            for (var i = 0; values != null && i < values.Length && i < row.Cells.Length; i++)
                row.Cells[i] = values[i];
            return row;
        }

        public void AddRow(params object[] values) => Rows.Add(CreateRow(values));

        public class Row
        {
            public object[] Cells { get; }
            public Row(int count) { Cells = new object[count]; }
            public override string ToString() => string.Join(" | ", Cells.Select(c => c?.ToString() ?? ""));
        }
    }

    /// <summary>The host's choice of accessibility engine for a step.</summary>
    public enum AccessibilityEngine
    {
        ALL_ENGINES,
        JACOB,
        UIA2,
        IACCESSIBLE,
        IACCESSIBLE2
    }
}
