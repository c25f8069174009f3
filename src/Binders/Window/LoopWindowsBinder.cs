using System.Text.RegularExpressions;

namespace BelveNex.Plugins.Dissection.Binders.Window
{
    public enum LoopSort
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>The settings of the loop over top-level windows.</summary>
    public class LoopWindowsBinder : GenericBinder
    {
        /// <summary>Titles to loop over and to leave out, with * and ? as wildcards.</summary>
        public string IncludePattern { get; set; }
        public string ExcludePattern { get; set; }
        public bool IncludeHidden { get; set; }
        public LoopSort Sorting { get; set; }

        /// <summary>Receives the current window's title.</summary>
        public string ResultVariable { get; set; }
        public string WindowHandleVariable { get; set; }
        public bool PopulateDataset { get; set; }
        public string ResultDataset { get; set; }

        public bool IsWindowHandleVariableSet => !string.IsNullOrEmpty(WindowHandleVariable);
        public Regex RIncludePattern => BinderValue.Pattern(this, IncludePattern);
        public Regex RExcludePattern => BinderValue.Pattern(this, ExcludePattern);
    }

    /// <summary>The settings of the window list.</summary>
    public class WindowListBinder : GenericBinder
    {
        public bool IncludeHidden { get; set; }
        public string ResultDataset { get; set; }
    }
}
