using System.Collections.Generic;

namespace BelveNex.Plugins.Dissection.Shelob
{
    public enum BrowserType
    {
        /// <summary>Whatever the system opens web addresses with; started, not driven.</summary>
        Default,
        InternetExplorer,
        Chrome,
        Firefox,
        Edge
    }

    /// <summary>What a get step reads of an element; where the steps name one thing two ways, both names share a value.</summary>
    public enum HtmlAttributeType
    {
        /// <summary>The element's text as it is shown.</summary>
        OuterText,
        Inner = OuterText,
        InnerText = OuterText,
        InnerHTML,
        InnerHtml = InnerHTML,
        TagName,
        Tag = TagName,
        /// <summary>The attribute that the step names.</summary>
        Attribute
    }

    public enum HtmlElementType
    {
        None,
        Table,
        Tr,
        Td,
        Input,
        Select,
        Option,
        UL,
        OL,
        Li,
        Dd
    }

    /// <summary>The type attribute of an input element.</summary>
    public enum HtmlInputType
    {
        Other,
        Text,
        CheckBox,
        Radio
    }

    /// <summary>How a switch-tab step finds its tab.</summary>
    public enum TabSearchMode
    {
        /// <summary>The first tab whose title contains the value (any case).</summary>
        TitleContains,
        /// <summary>The first tab whose address contains the value (any case).</summary>
        UrlContains,
        /// <summary>The tab at the 1-based position that the value gives.</summary>
        Index
    }

    /// <summary>An attribute that a found element must have, with this value (any value where it is null).</summary>
    public class HtmlAttribute
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>An element of the page that a browser shows.</summary>
    public interface IHtmlElement
    {
        string Tag { get; }
        HtmlElementType ElementType { get; }

        /// <summary>The text as the page shows it; setting it replaces the element's content.</summary>
        string Text { get; set; }

        /// <summary>All text inside the element, shown or not.</summary>
        string TextContent { get; }
        string InnerHTML { get; set; }
        List<IHtmlElement> ChildElements { get; }
        string GetAttribute(string name);
        void SetAttribute(string name, string value);
        bool HasAttribute(string name);
        void Click();
        void DoubleClick();
    }

    public interface IHtmlTable : IHtmlElement
    {
        /// <summary>The table's rows in order, from its head, bodies and foot.</summary>
        IList<IHtmlTableRow> Rows { get; }
    }

    public interface IHtmlTableRow : IHtmlElement
    {
        IList<IHtmlElement> Cells { get; }
    }

    public interface IHtmlInput : IHtmlElement
    {
        HtmlInputType InputType { get; }
        bool Checked { get; }
    }

    public interface IHtmlSelect : IHtmlElement
    {
        /// <summary>The options in order; each is an HtmlSelectOption.</summary>
        List<IHtmlElement> Options { get; }
    }
}
