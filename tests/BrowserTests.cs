using System;
using System.Diagnostics;
using BelveNex.Plugins.Dissection.Activities.Browser;
using BelveNex.Plugins.Dissection.Binders;
using BelveNex.Plugins.Dissection.Binders.Browser;
using BelveNex.Plugins.Dissection.Shelob;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Web;
using Xunit;

namespace BelveNex.Plugins.Dissection.Tests
{
    /// <summary>
    /// All tests share one BrowserFixture. Its task already holds a session named web, which the
    /// Get, Set and refusal tests depend on.
    /// </summary>
    public class BrowserTests : IClassFixture<BrowserFixture>
    {
        /// <summary>
        /// The attach tests match against this desktop. The browser window's title starts with
        /// Fruit, and the other window must never be chosen.
        /// </summary>
        private const string BrowserDesk = @"<desktop>
  <window title='Notes' class='Notepad' />
  <window title='Fruit shop - Chromium' class='Chrome_WidgetWin_1' />
</desktop>";

        private readonly BrowserFixture browser;

        public BrowserTests(BrowserFixture browser)
        {
            this.browser = browser;
        }

        private static string Page(string name) => BrowserFixture.Url(name);

        /// <summary>
        /// Reads the one element with the given id from session web into variable v.
        /// </summary>
        private static GetBinder Get(string id, HtmlAttributeType type = HtmlAttributeType.Inner, string attribute = null) =>
            new GetBinder { SessionName = "web", IsFindByIdEnabled = true, Id = id, SingleMatch = true, AttributeType = type, SpecificAttribute = attribute, ResultVariable = "v" };

        [Fact]
        public void OpenWaitsForThePageAndTellsItsWindow()
        {
            var task = TestTask.Start("<desktop />", "handle", "cls", "title");
            try
            {
                task.Run<OpenActivity>(new OpenBinder
                {
                    BrowserType = BrowserType.Chrome, Url = Page("second.html"), SessionName = "s", FinishLoading = true,
                    PopulateWindowHandle = true, WindowHandle = "handle", PopulateWindowClass = true, WindowClass = "cls",
                    PopulateWindowTitle = true, WindowTitle = "title", PopulateDataset = true, Dataset = "win"
                });
                Assert.Equal("Second", task.Variables["title"]);
                Assert.Equal("Chrome_WidgetWin_1", task.Variables["cls"]);
                // The dataset row holds handle, class and title in that order, joined by commas.
                Assert.Equal($"{task.Variables["handle"]},Chrome_WidgetWin_1,Second", task.Rows("win"));
            }
            finally
            {
                task.EndTask();
            }
        }

        [Theory]
        [InlineData(typeof(OpenActivity), typeof(OpenBinder))]
        [InlineData(typeof(Activities.BrowserSelenium.OpenActivity), typeof(Binders.BrowserSelenium.OpenBinder))]
        public void OpenEndsTheBrowserWhenALaterPartFailsOrTheTaskAborts(Type activity, Type binderType)
        {
            BrowserOpenBinder Binder(bool wait, string titleVariable)
            {
                var binder = (BrowserOpenBinder)Activator.CreateInstance(binderType);
                binder.BrowserType = BrowserType.Chrome;
                binder.Url = Page("second.html");
                binder.SessionName = "s";
                binder.FinishLoading = wait;
                binder.PopulateWindowTitle = titleVariable != null;
                binder.WindowTitle = titleVariable;
                return binder;
            }

            var task = TestTask.Start("<desktop />");
            // Driver processes are counted before anything opens. The final comparison then shows
            // that both failed opens ended the browser they started.
            var drivers = BrowserFixture.Drivers();
            // The browser opens, then writing the title into an undeclared variable fails. The
            // step must close what it opened, so no Second window is left.
            var ex = Assert.Throws<ActivityException>(() => task.RunStep(activity, Binder(false, "undeclared")));
            Assert.Equal("The variable 'undeclared' is not declared in the task.", ex.Message);
            Assert.Null(TestTask.Window("Second"));

            // Once the task is aborted, the step throws the abort exception. It must leave no
            // session and no extra driver behind.
            task.Abort();
            Assert.Throws<AmAbortException>(() => task.RunStep(activity, Binder(true, null)));
            Assert.Empty(task.Sessions);
            Assert.Equal(drivers, BrowserFixture.Drivers());
        }

        [Fact]
        public void CloseEndsTheBrowserAndItsSession()
        {
            var task = BrowserFixture.Start();
            task.Run<OpenActivity>(new OpenBinder { BrowserType = BrowserType.Chrome, Url = Page("second.html"), SessionName = "s" });
            var adapter = (BrowserAdapter)task.Sessions["s"];
            task.Run<CloseActivity>(new CloseBinder { SessionName = "s" });
            Assert.Empty(task.Sessions);
            Assert.False(adapter.IsValid);
            Assert.Null(TestTask.Window("Second"));
        }

        [Theory]
        [InlineData(true, "Fruit*", false, null)]
        [InlineData(false, null, true, "file:*/page.html")]
        public void AttachDrivesTheBrowserBehindTheWindow(bool byTitle, string title, bool byUrl, string url)
        {
            // Attach needs a browser already running with debugging on, showing page.html.
            browser.StartDebugged();
            var task = TestTask.Start(BrowserDesk, "v");
            try
            {
                task.Run<AttachActivity>(new AttachBinder { SessionName = "a", BrowserType = BrowserType.Chrome, MatchByWindowTitle = byTitle, WindowTitle = title, MatchByUrl = byUrl, Url = url });
                task.Run<GetUrlActivity>(new GetUrlBinder { SessionName = "a", ResultVariable = "v" });
                Assert.Equal(Page("page.html"), task.Variables["v"]);
                // The session must hold the handle of the matched window, not of another window on
                // the desktop.
                Assert.Equal(TestTask.Window("Fruit shop - Chromium").Handle, ((BrowserAdapter)task.Sessions["a"]).WindowHandle);
            }
            finally
            {
                task.EndTask();
            }
        }

        [Theory]
        [InlineData("web", BrowserType.Chrome, "*", nameof(SessionInUseException))]
        [InlineData("a", BrowserType.InternetExplorer, "*", R.ErrorBrowserUnsupported)]
        [InlineData("a", BrowserType.Chrome, "", R.ErrorBrowserMatchMissing)]
        [InlineData("a", BrowserType.Chrome, "Nothing*", R.ErrorBrowserWindowNotFound)]
        public void AttachFailsWithoutAFittingWindow(string session, BrowserType type, string title, string error)
        {
            var task = TestTask.Start(BrowserDesk);
            // Puts the fixture's session under the name web, so the first case finds that name
            // taken.
            task.Sessions["web"] = browser.Task.Sessions["web"];
            var ex = Assert.ThrowsAny<BelveNexException>(() => task.Run<AttachActivity>(new AttachBinder { SessionName = session, BrowserType = type, MatchByWindowTitle = true, WindowTitle = title }));
            // The exception's type name and its message are searched together, so the first case
            // matches on the type alone.
            Assert.Contains(error, ex.GetType().Name + ex.Message);
        }

        [Fact]
        public void AttachByAddressLetsGoOfTheBrowsersWhosePageDoesNotFit()
        {
            browser.StartDebugged();
            var task = TestTask.Start(BrowserDesk);
            var drivers = BrowserFixture.Drivers();
            var ex = Assert.Throws<ActivityException>(() => task.Run<AttachActivity>(new AttachBinder { SessionName = "a", BrowserType = BrowserType.Chrome, MatchByUrl = true, Url = "http://*/orders*" }));
            Assert.Equal(R.ErrorBrowserWindowNotFound, ex.Message);
            // Browsers reached while probing for the address are let go, so the driver count ends
            // as it started.
            Assert.Equal(drivers, BrowserFixture.Drivers());
        }

        [Fact]
        public void NavigateAndGetUrl()
        {
            var task = browser.Fresh();
            task.Run<NavigateActivity>(new NavigateBinder { SessionName = "web", Url = Page("second.html") });
            task.Run<GetUrlActivity>(new GetUrlBinder { SessionName = "web", ResultVariable = "v" });
            Assert.Equal(Page("second.html"), task.Variables["v"]);
        }

        [Fact]
        public void ExtractSourceGivesThePageSource()
        {
            var task = browser.Fresh();
            task.Run<ExtractSourceActivity>(new ExtractSourceBinder { SessionName = "web", ResultVariable = "v" });
            Assert.Contains("<title>Fruit shop</title>", task.Variables["v"]);
        }

        [Fact]
        public void ExtractTableGivesEveryRow()
        {
            var task = browser.Fresh();
            task.Run<ExtractTableActivity>(new ExtractTableBinder { SessionName = "web", IsFindByTagEnabled = true, Tag = "table", DatasetName = "t" });
            // Rows are joined by ';' and cells by ','. The header's third cell is empty.
            Assert.Equal("Fruit,Price,;Apple,1.20,new", task.Rows("t"));
        }

        [Theory]
        [InlineData(HtmlAttributeType.Inner, null, "two bold")]
        [InlineData(HtmlAttributeType.InnerHtml, null, "two <b>bold</b>")]
        [InlineData(HtmlAttributeType.Tag, null, "p")]
        [InlineData(HtmlAttributeType.Attribute, "class", "item")]
        public void GetReadsTheAttributeOfItsType(HtmlAttributeType type, string attribute, string value)
        {
            var task = browser.Fresh();
            task.Run<GetActivity>(Get("bold", type, attribute));
            Assert.Equal(value, task.Variables["v"]);
        }

        [Fact]
        public void GetReadsEveryMatchIntoADataset()
        {
            var task = browser.Fresh();
            task.Run<GetActivity>(new GetBinder { SessionName = "web", IsFindByTagEnabled = true, Tag = "p", AttributeType = HtmlAttributeType.Tag, ResultDataset = "d" });
            Assert.Equal("p;p;p", task.Rows("d"));
        }

        [Theory]
        [InlineData("bold", null, null, false, HtmlAttributeType.InnerHtml, "one,x,three|,,")]
        [InlineData(null, "p", "3", false, HtmlAttributeType.InnerText, "one,two bold,x|,,")]
        [InlineData(null, "p", null, true, HtmlAttributeType.Attribute, "one,two bold,three|x,x,x")]
        public void SetWritesOneSpecificOrEveryMatch(string id, string tag, string index, bool all, HtmlAttributeType type, string after)
        {
            var task = browser.Fresh();
            task.Run<SetActivity>(new SetBinder
            {
                SessionName = "web", IsFindByIdEnabled = id != null, Id = id, IsFindByTagEnabled = tag != null, Tag = tag, UseSpecificMatch = index != null,
                MatchIndex = index, SetAllMatches = all, AttributeType = type, SpecificAttribute = "title", NewValue = "x"
            });
            // Reads every p's text, then every title, so the expected strings show which elements
            // the write touched. MatchIndex counts from 1, so match 3 is the third p.
            Assert.Equal(after, task.Js("var p = Array.from(document.querySelectorAll('p')); return p.map(e => e.textContent).join() + '|' + p.map(e => e.title).join()"));
        }

        [Fact]
        public void StateWaitsForThePageThenTheCustomDelay()
        {
            var task = browser.Fresh();
            var watch = Stopwatch.StartNew();
            task.Run<StateActivity>(new StateBinder { SessionName = "web", DelayTime = "1" });
            // At least the one-second custom delay. The upper bound leaves room for the wait on
            // the page that comes first.
            Assert.InRange(watch.ElapsedMilliseconds, 1000, 5000);
            Assert.Contains("Info: " + string.Format(R.ActivityRunningBrowserStateCustomWait_f, 1), task.LogLines);
        }

        [Theory]
        [InlineData(false, false, "clicked")]
        [InlineData(true, false, "double")]
        [InlineData(false, true, "clicked")]
        public void TriggerClicksTheElement(bool twice, bool wait, string text)
        {
            var task = browser.Fresh();
            task.Run<TriggerActivity>(new TriggerBinder { SessionName = "web", IsFindByIdEnabled = true, Id = "btn", DoubleClick = twice, WaitForInput = wait });
            Assert.Equal(text, task.Js("return document.getElementById('btn').textContent"));
            // The waiting line is logged only when WaitForInput is set.
            Assert.Equal(wait, task.LogLines.Contains("Info: " + R.BrowserWaiting));
        }

        [Theory]
        [InlineData(null, null, null, R.ErrorBrowserNoCriteria)]
        [InlineData(null, "nothing", null, R.ErrorBrowserNoMatches)]
        [InlineData("p", null, "4", "Match 4 was asked for, but only 3 elements matched.")]
        public void TriggerFailsWithoutAFittingMatch(string tag, string id, string index, string error)
        {
            var binder = new TriggerBinder { SessionName = "web", IsFindByTagEnabled = tag != null, Tag = tag, IsFindByIdEnabled = id != null, Id = id, UseSpecificMatch = index != null, MatchIndex = index };
            var ex = Assert.Throws<ActivityException>(() => browser.Fresh().Run<TriggerActivity>(binder));
            // Asking for match 4 when only 3 p elements fit fails with both counts in the message.
            Assert.Equal(error, ex.Message);
        }

        [Fact]
        public void SeveralMatchesWarnAndTheFirstIsUsed()
        {
            var task = browser.Fresh();
            // Three p elements fit while SingleMatch is set, so the step warns and reads the
            // first.
            task.Run<GetActivity>(new GetBinder { SessionName = "web", IsFindByTagEnabled = true, Tag = "p", SingleMatch = true, ResultVariable = "v" });
            Assert.Contains("Warning: " + R.ErrorBrowserMultiMatches, task.LogLines);
            Assert.Equal("one", task.Variables["v"]);
        }

        [Fact]
        public void ExtractTableRefusesAnotherElement()
        {
            var ex = Assert.Throws<ActivityException>(() => browser.Fresh().Run<ExtractTableActivity>(new ExtractTableBinder { SessionName = "web", IsFindByIdEnabled = true, Id = "head", DatasetName = "t" }));
            Assert.Equal(R.ErrorBrowserNotTable, ex.Message);
        }

        /// <summary>
        /// Runs on the fixture's own task, whose session web already exists.
        /// </summary>
        [Fact]
        public void OpenRefusesASessionNameInUse() =>
            Assert.Throws<SessionInUseException>(() => browser.Task.Run<OpenActivity>(new OpenBinder { BrowserType = BrowserType.Chrome, Url = Page("page.html"), SessionName = "web" }));
    }
}
