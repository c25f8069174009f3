/*
 * Turns the part of a page element that a step reads or writes into wording for the log. A second
 * class forwards to the same mapping, so both give identical text.
 */
using BelveNex.Plugins.Dissection.Shelob;

namespace BelveNex.Plugins.Dissection.Actions
{
    public static class BrowserAction
    {
        /// <summary>What a step reads or writes of an element, in words for the log.</summary>
        public static string GetAttrDescription(HtmlAttributeType type, string attribute) => type switch
        {
            HtmlAttributeType.OuterText => "the text",
            HtmlAttributeType.InnerHTML => "the inner HTML",
            HtmlAttributeType.TagName => "the tag name",
            _ => $"the attribute '{attribute}'",
        };
    }

    public static class BrowserLegacyAction
    {
        /// <summary>
        /// Forwards unchanged, so any wording change made in BrowserAction shows here too.
        /// </summary>
        public static string GetAttrDescription(HtmlAttributeType type, string attribute) => BrowserAction.GetAttrDescription(type, attribute);
    }
}
