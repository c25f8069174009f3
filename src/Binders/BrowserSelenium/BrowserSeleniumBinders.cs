using System;
using System.Linq;

namespace BelveNex.Plugins.Dissection.Binders.BrowserSelenium
{
    public enum CheckAction
    {
        Check,
        Uncheck,
        Toggle,
        /// <summary>Checks where the box is unchecked and <see cref="CheckBinder.Expression"/> is true.</summary>
        CheckIf,
        UncheckIf
    }

    public enum ScriptType
    {
        String,
        File
    }

    /// <summary>Which options a select-list-item step selects; "contains" is any part of the option's text, in any case.</summary>
    public enum ListItemSelectionMode
    {
        SelectFirstItemThatContains,
        SelectLastItemThatContains,
        SelectMultipleItemThatContains,
        SelectAllItems,
        /// <summary>The option at the 1-based position that the parameter gives.</summary>
        SelectItemWithIndex
    }

    /// <summary>Which item a select-menu-item step clicks; "by text" is any part of the item's text, in any case.</summary>
    public enum MenuItemSelectionMode
    {
        FirstByText,
        LastByText,
        /// <summary>The item at the 1-based position that the parameter gives.</summary>
        OccurenceByIndex
    }

    public enum DelayUnitMeasure
    {
        Milliseconds,
        Seconds,
        Minutes,
        Hours
    }

    public class OpenBinder : BrowserOpenBinder
    {
        /// <summary>Ends the browser when the task ends.</summary>
        public bool IsCloseAfterCompletion { get; set; }

        /// <summary>Ends the browser when the program ends.</summary>
        public bool IsRecorderStep { get; set; }
        public bool IsIEModeEnabled { get; set; }
        public bool LoadProfile { get; set; }

        /// <summary>The user profile folder the browser starts with.</summary>
        public string UserProfile { get; set; }

        /// <summary>Extension files, separated by semicolons.</summary>
        public string Extensions { get; set; }
        public string RUserProfile => BinderValue.Text(this, UserProfile);
        public string[] RExtensions => (BinderValue.Text(this, Extensions) ?? "").Split(';').Select(e => e.Trim()).Where(e => e.Length > 0).ToArray();
    }

    public class AttachBinder : BrowserAttachBinder
    {
        public bool MatchByWindowHandle { get; set; }

        /// <summary>Lets go of the browser when the task ends.</summary>
        public bool IsCloseAfterCompletion { get; set; }
    }

    public class BackBinder : GenericBinder { }
    public class CloseBinder : GenericBinder { }
    public class CloseOtherTabsBinder : GenericBinder { }
    public class CloseTabBinder : GenericBinder { }
    public class DuplicateTabBinder : GenericBinder { }
    public class ForwardBinder : GenericBinder { }
    public class RefreshBinder : GenericBinder { }
    public class ExtractSourceBinder : ResultVariableBinder { }
    public class GetUrlBinder : ResultVariableBinder { }
    public class NavigateBinder : UrlBinder { }
    public class ExtractTableBinder : TableExtractBinder { }
    public class GetBinder : ElementGetBinder { }

    public class NewTabBinder : GenericBinder
    {
        /// <summary>The address the new tab loads; none leaves it blank.</summary>
        public string Url { get; set; }
        public bool FinishLoading { get; set; }
    }

    public class SwitchTabBinder : GenericBinder
    {
        public Shelob.TabSearchMode SearchBy { get; set; }
        public string Value { get; set; }
    }

    public class CheckBinder : ElementSearchBinder
    {
        public CheckAction CheckActionMode { get; set; }

        /// <summary>The condition of the CheckIf and UncheckIf modes.</summary>
        public string Expression { get; set; }
    }

    public class InjectJavaScriptBinder : GenericBinder
    {
        public ScriptType ScriptType { get; set; }
        public string Script { get; set; }
        public string Filename { get; set; }

        /// <summary>Receives the script's result: an object's keys as columns, another value as Result, an error as Error.</summary>
        public string ResultDataset { get; set; }
    }

    /// <summary>The settings of the steps that choose items of a list or menu.</summary>
    public class ItemSelectionBinder : ElementSearchBinder
    {
        /// <summary>The item text or position that the mode looks for.</summary>
        public string ActionParam { get; set; }

        /// <summary>Waits <see cref="DelayUnits"/> of <see cref="DelayMeasure"/> afterwards.</summary>
        public bool WaitFor { get; set; }
        public string DelayUnits { get; set; }
        public DelayUnitMeasure DelayMeasure { get; set; }

        public TimeSpan RGetDelay()
        {
            var units = BinderValue.Int(this, DelayUnits, nameof(DelayUnits));
            return DelayMeasure switch
            {
                DelayUnitMeasure.Milliseconds => TimeSpan.FromMilliseconds(units),
                DelayUnitMeasure.Minutes => TimeSpan.FromMinutes(units),
                DelayUnitMeasure.Hours => TimeSpan.FromHours(units),
                _ => TimeSpan.FromSeconds(units),
            };
        }
    }

    public class SelectListItemBinder : ItemSelectionBinder
    {
        public ListItemSelectionMode SelectionMode { get; set; }

        /// <summary>Keeps the options of a multi-select list that are already selected.</summary>
        public bool AddToSelection { get; set; }
    }

    public class SelectMenuItemBinder : ItemSelectionBinder
    {
        public MenuItemSelectionMode SelectionMode { get; set; }
    }
}
