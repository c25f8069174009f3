using System.Collections.Generic;
using System.Linq;
using BelveNex.Accessibility;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Dissection.Binders.Window
{
    /// <summary>
    /// The settings of a window step: which windows it acts on (title, class and handle with
    /// wildcards, optionally only those holding certain objects) and where it reports them.
    /// </summary>
    public class BamWindowBinder : GenericBinder
    {
        public string WindowTitleSpec { get; set; }
        public string WindowClassSpec { get; set; }
        public string WindowHandleSpec { get; set; }
        public bool IncludeHiddenWindows { get; set; }

        /// <summary>Keeps only windows in which every enabled set of <see cref="ObjectPropertySets"/> finds a visible object.</summary>
        public bool MustContainObjects { get; set; }
        public AccessibilityEngine AccessibilityEngine { get; set; }
        public List<ObjectPropertySet> ObjectPropertySets { get; set; } = new List<ObjectPropertySet>();

        public bool PopulateWindowTitle { get; set; }
        public string WindowTitleVariable { get; set; }
        public bool PopulateWindowClass { get; set; }
        public string WindowClassVariable { get; set; }
        public bool PopulateWindowHandle { get; set; }
        public string WindowHandleVariable { get; set; }
        public bool PopulateDataset { get; set; }
        public string ResultDataset { get; set; }

        public string RWindowTitleSpec => BinderValue.Text(this, WindowTitleSpec);
        public string RWindowClassSpec => BinderValue.Text(this, WindowClassSpec);
        public string RWindowHandleSpec => BinderValue.Text(this, WindowHandleSpec);

        /// <summary>Fails the step when an output variable that is asked for is not declared.</summary>
        public void ValidateVariables(IRuntimeContext context)
        {
            if (PopulateWindowTitle) context.ValidateVariable(WindowTitleVariable);
            if (PopulateWindowClass) context.ValidateVariable(WindowClassVariable);
            if (PopulateWindowHandle) context.ValidateVariable(WindowHandleVariable);
        }
    }

    /// <summary>A set of object properties that a window must hold an object with.</summary>
    public class ObjectPropertySet
    {
        public bool IsFilteringEnabled { get; set; } = true;
        public List<ObjectProperty> Properties { get; set; } = new List<ObjectProperty>();

        public IEnumerable<PropertyMatchRule> RGetMatchRules() => Properties.Select(p => new PropertyMatchRule(p.Name, p.Value));
    }

    /// <summary>An object property by name, and the value it must fit (* and ? as wildcards).</summary>
    public class ObjectProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public enum CloseType
    {
        Normal,
        Forced
    }

    public class BamCloseBinder : BamWindowBinder
    {
        public CloseType CloseType { get; set; }
    }

    public class FocusBinder : BamWindowBinder
    {
        /// <summary>Lists the window's Java client areas (handle and location) into <see cref="JavaAppletDataset"/>.</summary>
        public bool PopulateJavaAppletDataset { get; set; }
        public string JavaAppletDataset { get; set; }
    }

    public enum WindowPlacement
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center,
        Custom
    }

    public class BamMoveBinder : BamWindowBinder
    {
        public WindowPlacement Placement { get; set; }
        public string X { get; set; }
        public string Y { get; set; }
        public int RX => BinderValue.Int(this, X, nameof(X));
        public int RY => BinderValue.Int(this, Y, nameof(Y));
    }

    public class BamResizeBinder : BamWindowBinder
    {
        public string Width { get; set; }
        public string Height { get; set; }
        public int RWidth => BinderValue.Int(this, Width, nameof(Width));
        public int RHeight => BinderValue.Int(this, Height, nameof(Height));
    }

    public enum WaitType
    {
        WaitWindowOpen,
        WaitWindowClose,
        WaitWindowGainFocus,
        WaitWindowLoseFocus
    }

    public class BamWaitBinder : BamWindowBinder
    {
        public WaitType WaitType { get; set; }

        /// <summary>Focuses the first window found once the wait is over (not after a close wait).</summary>
        public bool FocusWindow { get; set; }

        /// <summary>Compares with the foreground window's active MDI child instead of the foreground window.</summary>
        public bool IsChildWindow { get; set; }
    }

    public enum WindowStateCondition
    {
        Exists,
        DoesNotExist,
        Focused,
        NotFocused
    }

    public class BamWindowExistsBinder : BamWindowBinder
    {
        public WindowStateCondition WindowStateCondition { get; set; }
        public bool IsChildWindow { get; set; }
    }
}
