using System;
using System.Collections.Generic;
using System.Linq;
using BelveNex.Plugins.Dissection.Shelob;

namespace BelveNex.Plugins.Dissection.Binders
{
    /// <summary>
    /// The settings that find elements on a browser's page: each criterion that is enabled narrows
    /// the matches, inside the elements that the CSS selector <see cref="DomPath"/> finds.
    /// </summary>
    public class ElementSearchBinder : GenericBinder
    {
        public string DomPath { get; set; }
        public bool IsFindByTagEnabled { get; set; }
        public string Tag { get; set; }
        public bool IsFindByIdEnabled { get; set; }
        public string Id { get; set; }
        public bool IsFindByNameEnabled { get; set; }
        public string Name { get; set; }

        /// <summary>Text that the element's text contains.</summary>
        public bool IsFindByContentEnabled { get; set; }
        public string Content { get; set; }
        public bool IsFindByAttributeEnabled { get; set; }
        public List<HtmlAttribute> Attributes { get; set; } = new List<HtmlAttribute>();

        /// <summary>Takes only the match at the 1-based <see cref="MatchIndex"/>.</summary>
        public bool UseSpecificMatch { get; set; }
        public string MatchIndex { get; set; }
        public int RMatchIndex => BinderValue.Int(this, MatchIndex, nameof(MatchIndex));
    }

    /// <summary>Reads a value of the matching elements into a variable (one match) or a dataset (every match).</summary>
    public class ElementGetBinder : ElementSearchBinder
    {
        public bool SingleMatch { get; set; }
        public HtmlAttributeType AttributeType { get; set; }

        /// <summary>The attribute read where <see cref="AttributeType"/> names none of its own.</summary>
        public string SpecificAttribute { get; set; }
        public string ResultVariable { get; set; }
        public string ResultDataset { get; set; }
        public string RResultVariable => BinderValue.Text(this, ResultVariable);
        public string RResultDataset => BinderValue.Text(this, ResultDataset);
    }

    public class TableExtractBinder : ElementSearchBinder
    {
        public string DatasetName { get; set; }
        public string RDatasetName => BinderValue.Text(this, DatasetName);
    }

    public class ResultVariableBinder : GenericBinder
    {
        public string ResultVariable { get; set; }
        public string RResultVariable => BinderValue.Text(this, ResultVariable);
    }

    public class UrlBinder : GenericBinder
    {
        public string Url { get; set; }
        public string RUrl => BinderValue.Text(this, Url);
    }

    /// <summary>Starts a browser at an address; a driven one becomes the session and can tell its window's details.</summary>
    public class BrowserOpenBinder : GenericBinder
    {
        public BrowserType BrowserType { get; set; }
        public string Url { get; set; }

        /// <summary>Waits until the page has loaded.</summary>
        public bool FinishLoading { get; set; }

        /// <summary>Each output names the variable (or dataset) it goes to.</summary>
        public bool PopulateWindowHandle { get; set; }
        public string WindowHandle { get; set; }
        public bool PopulateWindowClass { get; set; }
        public string WindowClass { get; set; }
        public bool PopulateWindowTitle { get; set; }
        public string WindowTitle { get; set; }
        public bool PopulateDataset { get; set; }
        public string Dataset { get; set; }
    }

    /// <summary>Drives a running browser, found by its window's handle, title or page address (* and ? as wildcards).</summary>
    public class BrowserAttachBinder : GenericBinder
    {
        public BrowserType BrowserType { get; set; }
        public string WindowHandle { get; set; }
        public bool MatchByWindowTitle { get; set; }
        public string WindowTitle { get; set; }
        public bool MatchByUrl { get; set; }
        public string Url { get; set; }

        /// <summary>The handle to match; 0 (or none) matches any.</summary>
        public int RWindowHandle => string.IsNullOrWhiteSpace(BinderValue.Text(this, WindowHandle)) ? 0 : BinderValue.Int(this, WindowHandle, nameof(WindowHandle));
    }
}
