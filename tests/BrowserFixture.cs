using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Linq;
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Dissection.Tests
{
    /// <summary>
    /// One headless Chromium for a test class: a task whose session "web" the tests share, on pages
    /// written to local files. Each test starts by loading the main page again.
    /// </summary>
    public class BrowserFixture : IDisposable
    {
        private const string Page = @"<html><head><title>Fruit shop</title></head><body>
<h1 id='head' class='big'>Fruit</h1>
<input type='checkbox' id='fresh'>
<select id='one'><option>Apple</option><option>Banana</option><option>Grape</option></select>
<select id='many' multiple><option>Red apple</option><option>Banana</option><option selected>Green apple</option></select>
<ul id='menu'><li onclick='document.title=this.textContent'>Apple pie</li><li onclick='document.title=this.textContent'>Cherry tart</li><li onclick='document.title=this.textContent'>Apple crumble</li></ul>
<table id='prices'><tr><th>Fruit</th><th>Price</th></tr><tr><td>Apple</td><td>1.20</td><td>new</td></tr></table>
<div id='box'><p class='item' name='p1'>one</p><p class='item' id='bold'>two <b>bold</b></p></div><p class='item'>three</p>
<button id='btn' onclick='this.textContent=""clicked""' ondblclick='this.textContent=""double""'>Press</button>
<a id='link' href='second.html'>Next</a>
</body></html>";

        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "dissection-browser-pages");

        public AmRuntime Task { get; private set; }

        public BrowserFixture()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "page.html"), Page);
            File.WriteAllText(Path.Combine(Folder, "second.html"), "<html><head><title>Second</title></head><body><p id='two'>Page two</p></body></html>");
            // With a query, the page opens its document again once loaded and never closes it, so it stays loading.
            File.WriteAllText(Path.Combine(Folder, "pending.html"), "<html><body onload='if (location.search) setTimeout(function () { document.open(); }, 0)'></body></html>");
            Task = Start();
            Task.Run<OpenActivity>(new OpenBinder { BrowserType = BrowserType.Chrome, Url = Url("page.html"), SessionName = "web", FinishLoading = true });
        }

        public static string Url(string page) => new Uri(Path.Combine(Folder, page)).AbsoluteUri;

        /// <summary>How many browser drivers run: each driven browser has one until its adapter lets it go.</summary>
        public static int Drivers() => Process.GetProcessesByName("chromedriver").Length;

        /// <summary>A task on an empty desktop with the variable v declared.</summary>
        public static AmRuntime Start() => TestTask.Start("<desktop />", "v");

        /// <summary>The shared task, its log and error setting cleared, with the main page loaded again.</summary>
        public AmRuntime Fresh()
        {
            Task.StopOnError = false;
            Task.Run<NavigateActivity>(new NavigateBinder { SessionName = "web", Url = Url("page.html") });
            Task.LogLines.Clear();
            return Task;
        }

        private Process debugged;

        /// <summary>
        /// A headless Chromium of its own on the page, listening on the port of the remote-debugging
        /// endpoint setting, started on first use.
        /// </summary>
        public void StartDebugged()
        {
            if (debugged != null) return;
            var endpoint = Environment.GetEnvironmentVariable(BrowserAdapter.DebuggerSetting);
            var port = int.Parse(endpoint.Substring(endpoint.LastIndexOf(':') + 1));
            var profile = Path.Combine(Folder, "profile");
            debugged = Process.Start(new ProcessStartInfo(BrowserAdapter.GetBrowserPath(BrowserType.Chrome),
                $"{Environment.GetEnvironmentVariable(BrowserAdapter.ArgumentsSetting)} --remote-debugging-port={port} --user-data-dir={profile} {Url("page.html")}")
                { UseShellExecute = false, RedirectStandardError = true });
            debugged.ErrorDataReceived += (s, e) => { };
            debugged.BeginErrorReadLine();
            for (var tries = 0; tries < 100 && !Listening(endpoint.Substring(0, endpoint.LastIndexOf(':')), port); tries++)
                Thread.Sleep(100);
        }

        private static bool Listening(string host, int port)
        {
            try
            {
                using (new TcpClient(host, port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Task.EndTask();
            if (debugged != null && !debugged.HasExited) debugged.Kill();
        }
    }

    internal static class BrowserTask
    {
        /// <summary>The dataset's rows, cells joined by commas and rows by semicolons.</summary>
        public static string Rows(this AmRuntime task, string dataset) =>
            string.Join(";", task.Datasets[dataset].Rows.Select(r => string.Join(",", r.Cells)));

        /// <summary>Runs the script on the page and gives its result as text.</summary>
        public static string Js(this AmRuntime task, string script)
        {
            task.Datasets.Remove("js");
            task.Run<InjectJavaScriptActivity>(new InjectJavaScriptBinder { SessionName = "web", Script = script, ResultDataset = "js" });
            return task.Datasets.ContainsKey("js") ? task.Rows("js") : null;
        }
    }
}
