using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveNex.Plugins.Dissection.Shelob.Adapters.Selenium;
using BelveNex.Utilities.WinApi;

namespace BelveNex.Plugins.Dissection.Shelob.Adapters
{
    /// <summary>
    /// A browser that the steps drive, kept as a session. The static members tell about each kind of
    /// browser; a browser is found on the PATH under the names it has.
    /// </summary>
    public abstract class BrowserAdapter : IDisposable
    {
        /// <summary>The setting (environment variable) with extra browser arguments, separated by spaces.</summary>
        public const string ArgumentsSetting = "DISSECTION_BROWSER_ARGS";

        /// <summary>The setting (environment variable) with the host:port of the remote-debugging endpoint that attaching uses.</summary>
        public const string DebuggerSetting = "DISSECTION_BROWSER_DEBUGGER";

        private static readonly Dictionary<BrowserType, string[]> ExecutableNames = new Dictionary<BrowserType, string[]>
        {
            [BrowserType.InternetExplorer] = new[] { "iexplore" },
            [BrowserType.Chrome] = new[] { "google-chrome", "google-chrome-stable", "chromium", "chromium-browser", "chrome" },
            [BrowserType.Firefox] = new[] { "firefox", "firefox-esr" },
            [BrowserType.Edge] = new[] { "microsoft-edge", "microsoft-edge-stable", "msedge" },
        };

        private static readonly Dictionary<BrowserType, string> WindowClasses = new Dictionary<BrowserType, string>
        {
            [BrowserType.InternetExplorer] = "IEFrame",
            [BrowserType.Chrome] = "Chrome_WidgetWin_1",
            [BrowserType.Firefox] = "MozillaWindowClass",
            [BrowserType.Edge] = "Chrome_WidgetWin_1",
        };

        /// <summary>The process name of each browser's main program.</summary>
        public static readonly Dictionary<BrowserType, string> BrowserProcessNames = new Dictionary<BrowserType, string>
        {
            [BrowserType.InternetExplorer] = "iexplore",
            [BrowserType.Chrome] = "chrome",
            [BrowserType.Firefox] = "firefox",
            [BrowserType.Edge] = "msedge",
        };

        /// <summary>Whether the browser is driven (through Selenium), not only started.</summary>
        public static bool SupportsAutomation(BrowserType type) =>
            type == BrowserType.Chrome || type == BrowserType.Firefox || type == BrowserType.Edge;

        /// <summary>A new, not yet opened adapter for the browser.</summary>
        public static BrowserAdapter Create(BrowserType type) =>
            type == BrowserType.InternetExplorer ? new IeAdapter() : SeleniumAdapter.Create(type);

        /// <summary>The adapter of the browser whose window this is (told by the window's class), attached to it.</summary>
        public static BrowserAdapter Create(IntPtr hwnd)
        {
            var windowClass = Windows.GetWindowClassW(hwnd);
            var type = WindowClasses.FirstOrDefault(c => c.Value == windowClass).Key;
            if (!WindowClasses.ContainsKey(type))
                throw new ArgumentException($"The window class '{windowClass}' is not a browser's.");
            var adapter = Create(type);
            adapter.AttachTo(hwnd, Windows.GetWindowTextW(hwnd), null);
            return adapter;
        }

        public static string GetName(BrowserType type) => type switch
        {
            BrowserType.InternetExplorer => "Internet Explorer",
            BrowserType.Chrome => "Chrome",
            BrowserType.Firefox => "Firefox",
            BrowserType.Edge => "Edge",
            _ => "the default browser",
        };

        /// <summary>The browser's program found on the PATH, or its first name where none is.</summary>
        public static string GetBrowserPath(BrowserType type) => FindOnPath(ExecutableNames[type]) ?? ExecutableNames[type][0];

        public static bool IsBrowserInstalled(BrowserType type) => FindOnPath(ExecutableNames[type]) != null;

        /// <summary>The class of the browser's top-level windows; null for the default browser.</summary>
        public static string GetWindowClass(BrowserType type) => WindowClasses.TryGetValue(type, out var name) ? name : null;

        /// <summary>The first of the names that is a file in a folder of the PATH.</summary>
        protected static string FindOnPath(IEnumerable<string> names)
        {
            var folders = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator);
            return names.SelectMany(n => folders.Where(f => f.Length > 0).Select(f => Path.Combine(f, n))).FirstOrDefault(File.Exists);
        }

        public virtual void Open() => Open(null, null, null);

        /// <summary>Starts the browser with this user profile folder and these extension files (each may be null).</summary>
        public virtual void Open(string profile, string sessionName, string[] extensions) => throw Unsupported();

        public virtual void NavigateTo(string url) => throw Unsupported();

        /// <summary>Whether the page has finished loading.</summary>
        public virtual bool IsReady => throw Unsupported();

        /// <summary>Whether the browser is still there to drive.</summary>
        public virtual bool IsValid => false;

        /// <summary>The browser's window on the desktop.</summary>
        public virtual IntPtr WindowHandle => throw Unsupported();
        public virtual string CurrentUrl => throw Unsupported();
        public virtual string Source => throw Unsupported();

        /// <summary>
        /// The elements, in document order, that are inside (or are) an element the CSS selector
        /// <paramref name="path"/> finds and that have each of the id, name, tag, attributes and
        /// content given (content: the element's text contains it); null means not asked.
        /// </summary>
        public virtual IHtmlElement[] FindElements(string path, string id, string name, string tag, IEnumerable<HtmlAttribute> attributes, string content) => throw Unsupported();

        public virtual void CloseWindow() => throw Unsupported();
        public virtual void Back() => throw Unsupported();
        public virtual void NavigateForward() => throw Unsupported();
        public virtual void Refresh() => throw Unsupported();

        /// <summary>Opens a tab, goes to it and, where the address is not empty, loads it.</summary>
        public virtual void NewTab(string url) => throw Unsupported();

        /// <summary>Closes the current tab and goes to the last one left.</summary>
        public virtual void CloseTab() => throw Unsupported();
        public virtual void CloseOtherTabs() => throw Unsupported();

        /// <summary>Opens the current address in a new tab and goes to it.</summary>
        public virtual void DuplicateTab() => throw Unsupported();
        public virtual void SwitchTab(TabSearchMode mode, string value) => throw Unsupported();
        public virtual bool IsAttachable() => false;

        /// <summary>
        /// Drives the running browser behind this desktop window, at the tab whose title begins the
        /// window's title or whose address fits the URL pattern (* and ?), where those are given.
        /// </summary>
        public virtual void AttachTo(IntPtr hwnd, string windowTitle, string url) => throw Unsupported();

        public virtual void Dispose() { }

        private NotSupportedException Unsupported() => new NotSupportedException($"{GetType().Name} cannot drive its browser here.");
    }

    /// <summary>Internet Explorer, which the steps that drive a page refuse; it does not run here.</summary>
    public class IeAdapter : BrowserAdapter
    {
    }
}
