using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BelveNex.Plugins.Dissection.Shelob.Cores.Selenium.HtmlElements;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Web;
using BelveNex.Utilities.WinApi.NativeMethods;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Chromium;
using OpenQA.Selenium.Edge;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.IE;

namespace BelveNex.Plugins.Dissection.Shelob.Adapters.Selenium
{
    /// <summary>
    /// A browser driven through Selenium WebDriver. The driver program is found on the PATH and
    /// handed to Selenium, so Selenium never looks for one or downloads anything. A browser opened
    /// here gets a window on the stand-in desktop (the browser's window class, the page's title) for
    /// as long as it runs; an attached one keeps the desktop window it was attached through.
    /// </summary>
    public abstract class SeleniumAdapter : BrowserAdapter
    {
        /// <summary>
        /// A null criterion is not applied. path is a CSS selector, and an element passes when it
        /// is, or lies inside, one of its matches. An attribute pair with a null value only asks
        /// that the attribute exist. content is a case-sensitive substring of textContent, so every
        /// ancestor of the matching text matches too: "Next" finds the button and also the body and
        /// html around it. Results come in document order.
        /// </summary>
        private const string FindScript = @"
            var path = arguments[0], id = arguments[1], name = arguments[2], tag = arguments[3], attributes = arguments[4], content = arguments[5];
            var scopes = path == null ? null : Array.from(document.querySelectorAll(path));
            return Array.from(document.querySelectorAll('*')).filter(function (e) {
                return (scopes == null || scopes.some(function (s) { return s.contains(e); }))
                    && (id == null || e.id === id)
                    && (name == null || e.getAttribute('name') === name)
                    && (tag == null || e.tagName.toLowerCase() === tag.toLowerCase())
                    && attributes.every(function (a) { return a[1] == null ? e.hasAttribute(a[0]) : e.getAttribute(a[0]) === a[1]; })
                    && (content == null || e.textContent.indexOf(content) >= 0);
            });";

        private readonly BrowserType type;
        private DriverService service;
        private DesktopWindow window;
        /// <summary>
        /// Only an attached browser uses this; an opened one has window set instead.
        /// </summary>
        private IntPtr attachedWindow;

        protected IWebDriver Driver { get; private set; }

        protected SeleniumAdapter(BrowserType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Hides the base Create. Browsers other than these three throw.
        /// </summary>
        public static new SeleniumAdapter Create(BrowserType type) => type switch
        {
            BrowserType.Chrome => new ChromeAdapterSelenium(),
            BrowserType.Firefox => new FirefoxAdapterSelenium(),
            BrowserType.Edge => new EdgeAdapterSelenium(),
            _ => throw new NotSupportedException($"{GetName(type)} is not driven through Selenium."),
        };

        public static bool SupportsAutomationSelenium(BrowserType type) => SupportsAutomation(type);

        /// <summary>The address with http:// before it where it names no scheme; about:blank for none.</summary>
        public static string FormalizeUrl(string url)
        {
            url = url?.Trim();
            if (string.IsNullOrEmpty(url)) return "about:blank";
            return Regex.IsMatch(url, @"^([A-Za-z][A-Za-z0-9+.\-]*://|about:)") ? url : "http://" + url;
        }

        /// <summary>The extension files' full paths, each once; a file listed again is told to <paramref name="duplicated"/> by name.</summary>
        public static List<string> ValidateExtensions(string[] files, Action<string> duplicated)
        {
            var valid = new List<string>();
            foreach (var file in files)
            {
                // Paths are compared after resolving against the current directory, so "a.crx" and
                // "./a.crx" count as one file. The first listing is kept and the order is
                // preserved.
                var full = Path.GetFullPath(file);
                // The name is passed as listed, not as the full path.
                if (valid.Contains(full)) duplicated(Path.GetFileName(file));
                else valid.Add(full);
            }
            return valid;
        }

        public static bool IsBrowserWindowClass(string windowClass) =>
            new[] { BrowserType.Chrome, BrowserType.Firefox, BrowserType.Edge }.Any(t => GetWindowClass(t) == windowClass);

        /// <summary>The extra browser arguments of the <see cref="BrowserAdapter.ArgumentsSetting"/> setting.</summary>
        protected static string[] ExtraArguments =>
            (Environment.GetEnvironmentVariable(ArgumentsSetting) ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>Chromium's options: the browser found, the extra arguments, the profile folder and the extensions.</summary>
        protected static T Chromium<T>(T options, string browser, string profile, string[] extensions) where T : ChromiumOptions
        {
            options.BinaryLocation = browser;
            // ExtraArguments splits the setting at whitespace. So "--a  --b" gives two arguments,
            // and no argument can hold a space, even in quotes.
            options.AddArguments(ExtraArguments);
            // Without a profile, the driver's own choice stands.
            if (profile != null) options.AddArgument("--user-data-dir=" + profile);
            if (extensions != null) options.AddExtensions(extensions);
            return options;
        }

        /// <summary>The names of the driver program, looked up on the PATH in order.</summary>
        protected abstract string[] DriverNames { get; }

        protected abstract DriverService CreateService(string folder, string file);

        protected abstract IWebDriver Start(DriverService service, string browser, string profile, string[] extensions);

        /// <summary>A driver on the running browser whose remote-debugging endpoint this is.</summary>
        protected virtual IWebDriver Connect(DriverService service, string endpoint) => throw new NotSupportedException($"{GetName(type)} cannot be attached to.");

        public override void Open(string profile, string sessionName, string[] extensions)
        {
            // The window is made only after the browser starts. Its presence marks the browser as
            // opened here rather than attached, and Dispose and CloseWindow rely on that.
            Driver = WithService(s => Start(s, GetBrowserPath(type), profile, extensions));
            // The window is put on the desktop only when WindowHandle is first read.
            window = new DesktopWindow { Class = GetWindowClass(type) };
        }

        /// <summary>
        /// Attachable only when the setting names a remote-debugging endpoint; Firefox overrides
        /// this.
        /// </summary>
        public override bool IsAttachable() => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(DebuggerSetting));

        public override void AttachTo(IntPtr hwnd, string windowTitle, string url)
        {
            var endpoint = Environment.GetEnvironmentVariable(DebuggerSetting);
            if (string.IsNullOrEmpty(endpoint))
                throw new InvalidOperationException($"The setting {DebuggerSetting} names no remote-debugging endpoint to attach through.");
            Driver = WithService(s => Connect(s, endpoint));
            // window stays null, which marks the browser as attached.
            attachedWindow = hwnd;
            var tabs = Driver.WindowHandles;
            foreach (var tab in tabs)
            {
                Driver.SwitchTo().Window(tab);
                if ((windowTitle == null || Driver.Title.Length > 0 && windowTitle.StartsWith(Driver.Title, StringComparison.Ordinal))
                    && (url == null || Regex.IsMatch(Driver.Url, "^" + Regex.Escape(url).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase)))
                    return;
            }
            // When no tab matches, the first tab is used and no error is raised.
            Driver.SwitchTo().Window(tabs[0]);
        }

        /// <summary>Starts the driver program found on the PATH, quietly, and makes a driver with it.</summary>
        private IWebDriver WithService(Func<DriverService, IWebDriver> create)
        {
            // The first name found on the PATH wins.
            var driverPath = FindOnPath(DriverNames) ?? throw new FileNotFoundException($"No {string.Join(" or ", DriverNames)} on the PATH.");
            service = CreateService(Path.GetDirectoryName(driverPath), Path.GetFileName(driverPath));
            // Keeps the driver program's console window and start-up text from showing.
            service.HideCommandPromptWindow = true;
            service.SuppressInitialDiagnosticInformation = true;
            try
            {
                return create(service);
            }
            catch
            {
                // A driver that could not be made leaves no driver program running; the original
                // error is rethrown.
                service.Dispose();
                throw;
            }
        }

        public override IntPtr WindowHandle
        {
            get
            {
                // An attached browser reports the handle it was attached through and is never put
                // on the desktop.
                if (window == null) return attachedWindow;
                // The window is re-added whenever it is missing, so the browser has a desktop
                // window for as long as it runs.
                if (Desktop.Current.Find(window.Handle) == null)
                {
                    window.Handle = IntPtr.Zero;
                    Desktop.Current.Add(window);
                }
                // Refreshed on every read, so the desktop window shows the current page's title.
                window.Title = Driver.Title;
                return window.Handle;
            }
        }

        public override void NavigateTo(string url) => Driver.Navigate().GoToUrl(url);

        /// <summary>
        /// Any state other than "complete", such as "interactive", counts as not ready.
        /// </summary>
        public override bool IsReady => "complete".Equals(Js("return document.readyState;"));

        public override bool IsValid
        {
            get
            {
                try
                {
                    // A null Driver, or one whose browser has gone, reads as not valid.
                    return Driver?.CurrentWindowHandle != null;
                }
                catch (WebDriverException)
                {
                    return false;
                }
            }
        }

        public override string CurrentUrl => Driver.Url;
        public override string Source => Driver.PageSource;

        public override IHtmlElement[] FindElements(string path, string id, string name, string tag, IEnumerable<HtmlAttribute> attributes, string content)
        {
            // Each pair becomes a two-item array, which FindScript reads as a[0] and a[1].
            var pairs = attributes.Select(a => new[] { a.Name, a.Value }).ToList();
            var found = (IEnumerable<object>)Js(FindScript, path, id, name, tag, pairs, content);
            return found.Cast<IWebElement>().Select(HtmlElement.Create).ToArray();
        }

        public override void Back() => Driver.Navigate().Back();
        public override void NavigateForward() => Driver.Navigate().Forward();
        public override void Refresh() => Driver.Navigate().Refresh();

        public override void NewTab(string url)
        {
            // The new tab becomes current; with no url it stays blank.
            Driver.SwitchTo().NewWindow(WindowType.Tab);
            if (!string.IsNullOrEmpty(url)) NavigateTo(url);
        }

        /// <summary>
        /// Only the address is carried over, not the page's state.
        /// </summary>
        public override void DuplicateTab() => NewTab(Driver.Url);

        public override void CloseTab()
        {
            // The other handles are read before Close, while the current tab still exists; the
            // last of them becomes current afterwards. Closing the only tab leaves the driver with
            // no current tab.
            var current = Driver.CurrentWindowHandle;
            var left = Driver.WindowHandles.Where(t => t != current).ToList();
            Driver.Close();
            if (left.Count > 0) Driver.SwitchTo().Window(left[left.Count - 1]);
        }

        public override void CloseOtherTabs()
        {
            var current = Driver.CurrentWindowHandle;
            foreach (var tab in Driver.WindowHandles.Where(t => t != current))
                Driver.SwitchTo().Window(tab).Close();
            Driver.SwitchTo().Window(current);
        }

        public override void SwitchTab(TabSearchMode mode, string value)
        {
            var current = Driver.CurrentWindowHandle;
            var tabs = Driver.WindowHandles;
            for (var i = 0; i < tabs.Count; i++)
            {
                Driver.SwitchTo().Window(tabs[i]);
                // Index is 1-based and compared as text, so " 2 " picks the second tab. The other
                // modes match a substring of the URL or title without regard to case, and a null
                // value matches the first tab.
                if (mode == TabSearchMode.Index ? (i + 1).ToString() == value?.Trim()
                    : (mode == TabSearchMode.UrlContains ? Driver.Url : Driver.Title).IndexOf(value ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                    return;
            }
            // With no match, the tab that was current is restored before throwing.
            Driver.SwitchTo().Window(current);
            throw new ActivityException(BrowserError.NoMatches, R.ErrorBrowserTabNotFound_f, value);
        }

        /// <summary>Runs the script on the page and gives its result, or the error it raised.</summary>
        public object InjectJavaScript(string script)
        {
            try
            {
                // Script errors come back as a returned WebDriverException rather than being
                // thrown, so callers must check the result's type.
                return Js(script);
            }
            catch (WebDriverException e)
            {
                return e;
            }
        }

        /// <summary>Ends the browser; an attached one through its debugging protocol, as quitting leaves it running.</summary>
        public override void CloseWindow()
        {
            // window is null only for an attached browser. For an attached Chromium browser, the
            // browser is told to close through the DevTools protocol.
            if (window == null && Driver is ChromiumDriver attached)
            {
                try
                {
                    attached.ExecuteCdpCommand("Browser.close", new Dictionary<string, object>());
                }
                catch (WebDriverException)
                {
                    // The browser went away before it answered.
                }
            }
            else Driver?.Quit();
            // End runs in both branches, so the driver program and the desktop window go too.
            End();
        }

        /// <summary>Ends the browser that was opened here; an attached browser is left running.</summary>
        public override void Dispose()
        {
            // Only a browser opened here is quit.
            if (window != null) Driver?.Quit();
            End();
        }

        private void End()
        {
            // This makes End run once, so CloseWindow followed by Dispose disposes the service a
            // single time.
            if (Driver == null) return;
            Driver = null;
            // service is set whenever Driver is, since both come from WithService.
            service.Dispose();
            // An attached browser has no desktop window of its own to remove.
            var shown = window == null ? null : Desktop.Current.Find(window.Handle);
            if (shown != null) Desktop.Current.Remove(shown);
        }

        /// <summary>
        /// Arguments are passed as given; unlike HtmlElement.Js, no element is put first.
        /// </summary>
        private object Js(string script, params object[] args) => ((IJavaScriptExecutor)Driver).ExecuteScript(script, args);
    }

    public class ChromeAdapterSelenium : SeleniumAdapter
    {
        public ChromeAdapterSelenium() : base(BrowserType.Chrome) { }

        protected override string[] DriverNames => new[] { "chromedriver" };

        protected override DriverService CreateService(string folder, string file) => ChromeDriverService.CreateDefaultService(folder, file);

        protected override IWebDriver Start(DriverService service, string browser, string profile, string[] extensions) =>
            new ChromeDriver((ChromeDriverService)service, Chromium(new ChromeOptions(), browser, profile, extensions));

        protected override IWebDriver Connect(DriverService service, string endpoint) =>
            new ChromeDriver((ChromeDriverService)service, new ChromeOptions { DebuggerAddress = endpoint });
    }

    public class FirefoxAdapterSelenium : SeleniumAdapter
    {
        public FirefoxAdapterSelenium() : base(BrowserType.Firefox) { }

        protected override string[] DriverNames => new[] { "geckodriver" };

        protected override DriverService CreateService(string folder, string file) => FirefoxDriverService.CreateDefaultService(folder, file);

        protected override IWebDriver Start(DriverService service, string browser, string profile, string[] extensions)
        {
            var options = new FirefoxOptions { BinaryLocation = browser };
            options.AddArguments(ExtraArguments);
            // Firefox takes the flag and the folder as two separate arguments.
            if (profile != null) options.AddArguments("-profile", profile);
            var driver = new FirefoxDriver((FirefoxDriverService)service, options);
            // Firefox add-ons are installed into the running browser one at a time, while Chromium
            // receives its extensions in the options.
            foreach (var extension in extensions ?? new string[0])
                driver.InstallAddOnFromFile(extension);
            return driver;
        }

        /// <summary>
        /// Firefox is never attachable, whatever the setting says.
        /// </summary>
        public override bool IsAttachable() => false;
    }

    public class EdgeAdapterSelenium : SeleniumAdapter
    {
        public EdgeAdapterSelenium() : base(BrowserType.Edge) { }

        /// <summary>Opens Edge in Internet Explorer mode, through IEDriverServer (which runs on Windows only).</summary>
        public bool IeModeEnabled { get; set; }

        /// <summary>
        /// In IE mode the name with .exe is looked for first.
        /// </summary>
        protected override string[] DriverNames => IeModeEnabled ? new[] { "IEDriverServer.exe", "IEDriverServer" } : new[] { "msedgedriver" };

        protected override DriverService CreateService(string folder, string file) => IeModeEnabled
            ? InternetExplorerDriverService.CreateDefaultService(folder, file)
            : EdgeDriverService.CreateDefaultService(folder, file);

        /// <summary>
        /// In IE mode the profile, extensions and extra arguments are not passed.
        /// </summary>
        protected override IWebDriver Start(DriverService service, string browser, string profile, string[] extensions) => IeModeEnabled
            ? new InternetExplorerDriver((InternetExplorerDriverService)service, new InternetExplorerOptions { AttachToEdgeChrome = true, EdgeExecutablePath = browser })
            : new EdgeDriver((EdgeDriverService)service, Chromium(new EdgeOptions(), browser, profile, extensions));

        protected override IWebDriver Connect(DriverService service, string endpoint) =>
            new EdgeDriver((EdgeDriverService)service, new EdgeOptions { DebuggerAddress = endpoint });
    }
}
