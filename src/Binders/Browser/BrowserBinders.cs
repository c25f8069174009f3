using BelveNex.Plugins.Dissection.Shelob;

namespace BelveNex.Plugins.Dissection.Binders.Browser
{
    public class OpenBinder : BrowserOpenBinder { }
    public class AttachBinder : BrowserAttachBinder { }
    public class CloseBinder : GenericBinder { }
    public class ExtractSourceBinder : ResultVariableBinder { }
    public class GetUrlBinder : ResultVariableBinder { }
    public class NavigateBinder : UrlBinder { }
    public class ExtractTableBinder : TableExtractBinder { }
    public class GetBinder : ElementGetBinder { }

    /// <summary>Writes a value into the matching element (or into each, with <see cref="SetAllMatches"/>).</summary>
    public class SetBinder : ElementSearchBinder
    {
        public HtmlAttributeType AttributeType { get; set; }

        /// <summary>The attribute written where <see cref="AttributeType"/> names none of its own.</summary>
        public string SpecificAttribute { get; set; }
        public string NewValue { get; set; }
        public bool SetAllMatches { get; set; }
    }

    /// <summary>Waits for the page to load, then <see cref="DelayTime"/> seconds more (none: no more).</summary>
    public class StateBinder : GenericBinder
    {
        public string DelayTime { get; set; }
        public int RDelayTime => string.IsNullOrWhiteSpace(BinderValue.Text(this, DelayTime)) ? 0 : BinderValue.Int(this, DelayTime, nameof(DelayTime));
    }

    /// <summary>Clicks (or double-clicks) the matching element, then, with <see cref="WaitForInput"/>, waits for the page to load.</summary>
    public class TriggerBinder : ElementSearchBinder
    {
        public bool DoubleClick { get; set; }
        public bool WaitForInput { get; set; }
    }
}
