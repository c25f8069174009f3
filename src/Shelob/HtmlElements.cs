using System;
using System.Collections.Generic;
using System.Linq;
using OpenQA.Selenium;

namespace BelveNex.Plugins.Dissection.Shelob.Cores.Selenium.HtmlElements
{
    /// <summary>An element of a page driven through Selenium.</summary>
    public class HtmlElement : IHtmlElement
    {
        protected readonly IWebElement Element;

        public HtmlElement(IWebElement element, HtmlElementType type)
        {
            Element = element;
            ElementType = type;
        }

        /// <summary>The wrapper that fits the element's tag.</summary>
        public static IHtmlElement Create(IWebElement element)
        {
            // The tag is lowered so the switch matches however the driver reports its case. th
            // cells are wrapped as Td, the same as td.
            switch (element.TagName.ToLowerInvariant())
            {
                case "table": return new HtmlTable(element);
                case "tr": return new HtmlTableRow(element);
                case "td":
                case "th": return new HtmlElement(element, HtmlElementType.Td);
                case "input": return new HtmlInput(element);
                case "select": return new HtmlSelect(element);
                case "option": return new HtmlSelectOption(element);
                case "ul": return new HtmlElement(element, HtmlElementType.UL);
                case "ol": return new HtmlElement(element, HtmlElementType.OL);
                case "li": return new HtmlElement(element, HtmlElementType.Li);
                case "dd": return new HtmlElement(element, HtmlElementType.Dd);
                // Any other tag gets the plain wrapper with no specific type.
                default: return new HtmlElement(element, HtmlElementType.None);
            }
        }

        public HtmlElementType ElementType { get; }
        public string Tag => Element.TagName;

        public string Text
        {
            get => Element.Text;
            // WebDriver has no call that sets text, so a script does it. The value goes in as an
            // argument, so quotes in it need no escaping.
            set => Js("arguments[0].innerText = arguments[1];", value);
        }

        /// <summary>
        /// Text gives only the rendered text; textContent also includes hidden text and the text of
        /// scripts and styles.
        /// </summary>
        public string TextContent => Element.GetDomProperty("textContent");

        public string InnerHTML
        {
            get => Element.GetDomProperty("innerHTML");
            set => Js("arguments[0].innerHTML = arguments[1];", value);
        }

        /// <summary>
        /// Direct children only, wrapped afresh on every read.
        /// </summary>
        public List<IHtmlElement> ChildElements => Element.FindElements(By.XPath("./*")).Select(Create).ToList();

        /// <summary>The element's property of that name where it has one (a link's full address, a field's current value), else its attribute.</summary>
        public string GetAttribute(string name) => Element.GetAttribute(name);

        public void SetAttribute(string name, string value) => Js("arguments[0].setAttribute(arguments[1], arguments[2]);", name, value);

        /// <summary>
        /// Reads only the markup attribute, so a value held only as a property counts as absent,
        /// unlike with GetAttribute.
        /// </summary>
        public bool HasAttribute(string name) => Element.GetDomAttribute(name) != null;

        public void Click() => Element.Click();

        /// <summary>
        /// The action chain needs the driver, which is taken from the element.
        /// </summary>
        public void DoubleClick() => new OpenQA.Selenium.Interactions.Actions(Driver).DoubleClick(Element).Perform();

        /// <summary>
        /// The element must carry its driver; Selenium's own elements do.
        /// </summary>
        protected IWebDriver Driver => ((IWrapsDriver)Element).WrappedDriver;

        /// <summary>Runs the script with the element as arguments[0] and the values after it.</summary>
        protected object Js(string script, params object[] values) =>
            ((IJavaScriptExecutor)Driver).ExecuteScript(script, new object[] { Element }.Concat(values).ToArray());

        /// <summary>The elements that the script gives, each wrapped.</summary>
        protected List<T> JsElements<T>(string script, Func<IWebElement, T> wrap) =>
            ((IEnumerable<object>)Js(script)).Cast<IWebElement>().Select(wrap).ToList();
    }

    public class HtmlTable : HtmlElement, IHtmlTable
    {
        private IList<IHtmlTableRow> rows;

        public HtmlTable(IWebElement element) : base(element, HtmlElementType.Table) { }

        /// <summary>
        /// Read from the page once and then kept, so later changes to the table are not seen. The
        /// DOM's rows includes head, body and foot rows but not the rows of nested tables.
        /// </summary>
        public IList<IHtmlTableRow> Rows => rows ??= JsElements<IHtmlTableRow>("return Array.from(arguments[0].rows);", e => new HtmlTableRow(e));
    }

    public class HtmlTableRow : HtmlElement, IHtmlTableRow
    {
        private IList<IHtmlElement> cells;

        public HtmlTableRow(IWebElement element) : base(element, HtmlElementType.Tr) { }

        /// <summary>
        /// cells holds th as well as td, and both are wrapped as Td. Like a table's rows, they are
        /// kept after the first read.
        /// </summary>
        public IList<IHtmlElement> Cells => cells ??= JsElements<IHtmlElement>("return Array.from(arguments[0].cells);", e => new HtmlElement(e, HtmlElementType.Td));
    }

    public class HtmlInput : HtmlElement, IHtmlInput
    {
        public HtmlInput(IWebElement element) : base(element, HtmlElementType.Input) { }

        public HtmlInputType InputType
        {
            get
            {
                // This is the markup attribute, so an input without one reads as Text, as in HTML.
                // Names match without regard to case, and unknown ones become Other.
                var type = Element.GetDomAttribute("type");
                if (string.IsNullOrEmpty(type)) return HtmlInputType.Text;
                return Enum.TryParse(type, true, out HtmlInputType known) ? known : HtmlInputType.Other;
            }
        }

        /// <summary>
        /// For check boxes and radio buttons this is the checked state.
        /// </summary>
        public bool Checked => Element.Selected;
    }

    public class HtmlSelect : HtmlElement, IHtmlSelect
    {
        public HtmlSelect(IWebElement element) : base(element, HtmlElementType.Select) { }

        /// <summary>
        /// Every descendant option is included, even those inside an optgroup, and the list is read
        /// fresh each time.
        /// </summary>
        public List<IHtmlElement> Options => Element.FindElements(By.TagName("option")).Select(o => (IHtmlElement)new HtmlSelectOption(o)).ToList();
    }

    public class HtmlSelectOption : HtmlElement
    {
        public HtmlSelectOption(IWebElement element) : base(element, HtmlElementType.Option) { }

        /// <summary>Setting it clicks the option where its state differs, as a user would.</summary>
        public bool Selected
        {
            get => Element.Selected;
            set
            {
                // A click toggles an option in a multiple list, so it is sent only when the state
                // must change.
                if (Element.Selected != value) Element.Click();
            }
        }
    }
}
