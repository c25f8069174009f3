using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BelveNex.Plugins.Dissection.Activities.BrowserSelenium;
using BelveNex.Plugins.Dissection.Binders;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Dissection.Shelob.Adapters.Selenium;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Web;
using Xunit;

namespace BelveNex.Plugins.Dissection.Tests
{
    /// <summary>
    /// The "web" session comes from the class fixture and is shared by every test here. Tests that
    /// open tabs therefore close them again, so the next test starts with one tab.
    /// </summary>
    public class BrowserSeleniumTests : IClassFixture<BrowserFixture>
    {
        private readonly BrowserFixture browser;

        public BrowserSeleniumTests(BrowserFixture browser)
        {
            this.browser = browser;
        }

        private static string Page(string name) => BrowserFixture.Url(name);

        /// <summary>
        /// Finds the element by id in the shared "web" session; callers set only the fields of
        /// their own step.
        /// </summary>
        private static T Find<T>(string id) where T : ElementSearchBinder, new() => new T { SessionName = "web", IsFindByIdEnabled = true, Id = id };

        /// <summary>
        /// Runs the GetUrl step into variable "v", so each call overwrites the last value read.
        /// </summary>
        private static string Url(AmRuntime task)
        {
            task.Run<GetUrlActivity>(new GetUrlBinder { SessionName = "web", ResultVariable = "v" });
            return task.Variables["v"];
        }

        [Fact]
        public void OpenStartsChromiumAndTellsItsWindow()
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
                // The dataset row holds handle, class and title in that order. Chrome_WidgetWin_1
                // is the class of a Chromium top-level window, and the desktop must report the
                // same class for the window found by its title.
                Assert.Equal($"{task.Variables["handle"]},Chrome_WidgetWin_1,Second", task.Rows("win"));
                Assert.Equal("Chrome_WidgetWin_1", TestTask.Window("Second").Class);
            }
            finally
            {
                // In finally, so the browser started here ends even when an assertion fails.
                task.EndTask();
            }
        }

        [Fact]
        public void CloseEndsTheBrowserAndItsSession()
        {
            var task = BrowserFixture.Start();
            task.Run<OpenActivity>(new OpenBinder { BrowserType = BrowserType.Chrome, Url = Page("second.html"), SessionName = "s" });
            // Taken before the close, because the close removes the session from task.Sessions.
            var adapter = (BrowserAdapter)task.Sessions["s"];
            task.Run<CloseActivity>(new CloseBinder { SessionName = "s" });
            Assert.Empty(task.Sessions);
            Assert.False(adapter.IsValid);
        }

        [Fact]
        public void AttachFindsNoBrowserProcessWindowUnderMono()
        {
            var task = BrowserFixture.Start();
            // "Fruit*" would fit the fixture page's title, yet under Mono the step finds no
            // browser window and fails.
            var ex = Assert.Throws<ActivityException>(() => task.Run<AttachActivity>(new AttachBinder { SessionName = "a", BrowserType = BrowserType.Chrome, MatchByWindowTitle = true, WindowTitle = "Fruit*" }));
            Assert.Equal(R.ErrorBrowserWindowNotFound, ex.Message);
        }

        [Theory]
        [InlineData(null, BrowserType.Chrome, "*", nameof(MissingRequiredParameterException))]
        [InlineData("web", BrowserType.Chrome, "*", nameof(SessionInUseException))]
        [InlineData("a", BrowserType.Default, "*", R.ErrorBrowserUnsupported)]
        [InlineData("a", BrowserType.Chrome, "", R.ErrorBrowserMatchMissing)]
        public void AttachChecksItsSettingsBeforeListingProcesses(string session, BrowserType type, string title, string error)
        {
            // Each case breaks one setting. The step must fail on it before it lists any process;
            // "web" is already taken by the fixture.
            var ex = Assert.ThrowsAny<BelveNexException>(() => browser.Task.Run<AttachActivity>(new AttachBinder { SessionName = session, BrowserType = type, MatchByWindowTitle = true, WindowTitle = title }));
            // Joining the type name and the message lets each case name either an exception type
            // or a message.
            Assert.Contains(error, ex.GetType().Name + ex.Message);
        }

        [Fact]
        public void NavigateLoadsTheAddress()
        {
            var task = browser.Fresh();
            task.Run<NavigateActivity>(new NavigateBinder { SessionName = "web", Url = Page("second.html") });
            Assert.Equal("Second", task.Js("return document.title"));
        }

        [Fact]
        public void GetUrlGivesTheAddress() => Assert.Equal(Page("page.html"), Url(browser.Fresh()));

        [Fact]
        public void BackAndForwardMoveThroughHistory()
        {
            var task = browser.Fresh();
            task.Run<NavigateActivity>(new NavigateBinder { SessionName = "web", Url = Page("second.html") });
            task.Run<BackActivity>(new BackBinder { SessionName = "web" });
            Assert.Equal(Page("page.html"), Url(task));
            task.Run<ForwardActivity>(new ForwardBinder { SessionName = "web" });
            Assert.Equal(Page("second.html"), Url(task));
        }

        [Fact]
        public void RefreshReloadsThePage()
        {
            var task = browser.Fresh();
            // The change lives only in the loaded document, so after the refresh the heading shows
            // the served text again.
            task.Js("document.getElementById('head').textContent = 'changed'");
            task.Run<RefreshActivity>(new RefreshBinder { SessionName = "web" });
            Assert.Equal("Fruit", task.Js("return document.getElementById('head').textContent"));
        }

        [Fact]
        public void NewTabAndCloseTab()
        {
            var task = browser.Fresh();
            task.Run<NewTabActivity>(new NewTabBinder { SessionName = "web", Url = Page("second.html"), FinishLoading = true });
            Assert.Equal(Page("second.html"), Url(task));
            task.Run<CloseTabActivity>(new CloseTabBinder { SessionName = "web" });
            Assert.Equal(Page("page.html"), Url(task));
        }

        [Fact]
        public void NewTabReportsAnAbortDuringThePageWait()
        {
            var task = BrowserFixture.Start();
            // A second task shares the fixture's browser session, so aborting it leaves the
            // fixture task usable.
            task.Sessions["web"] = browser.Fresh().Sessions["web"];
            // Aborted before the step runs. With FinishLoading the abort must be reported during
            // the page wait rather than being ignored.
            task.Abort();
            try
            {
                Assert.Throws<AmAbortException>(() => task.Run<NewTabActivity>(new NewTabBinder { SessionName = "web", Url = Page("second.html"), FinishLoading = true }));
            }
            finally
            {
                // Closed through the fixture task, which is not aborted, so the shared session
                // keeps one tab.
                browser.Task.Run<CloseTabActivity>(new CloseTabBinder { SessionName = "web" });
            }
        }

        [Fact]
        public void DuplicateTabFailsWhenTheNewTabNeverLoads()
        {
            var task = browser.Fresh();
            task.Run<NavigateActivity>(new NavigateBinder { SessionName = "web", Url = Page("pending.html") });
            // The query is added without a reload, so only the duplicate loads the page with it;
            // the test expects that load never to finish.
            task.Js("history.replaceState(null, '', '?stay')");
            try
            {
                var ex = Assert.Throws<ActivityException>(() => task.Run<DuplicateTabActivity>(new DuplicateTabBinder { SessionName = "web" }));
                Assert.Equal(R.ErrorBrowserWaitFailed, ex.Message);
            }
            finally
            {
                // Closes the tab left after the failed step, so later tests on the shared session
                // start with one tab.
                task.Run<CloseTabActivity>(new CloseTabBinder { SessionName = "web" });
            }
        }

        [Fact]
        public void DuplicateTabLoadsTheAddressAgainInANewTab()
        {
            var task = browser.Fresh();
            // The title change lives only in the first tab's document. The duplicate loads the
            // address again and shows the served title.
            task.Js("document.title = 'changed'");
            task.Run<DuplicateTabActivity>(new DuplicateTabBinder { SessionName = "web" });
            Assert.Equal("Fruit shop", task.Js("return document.title"));
            // Tab indexes count from 1, so "1" is the original tab with the changed title.
            task.Run<SwitchTabActivity>(new SwitchTabBinder { SessionName = "web", SearchBy = TabSearchMode.Index, Value = "1" });
            Assert.Equal("changed", task.Js("return document.title"));
            // Keeps the original tab, which is current after the switch, and closes the duplicate.
            task.Run<CloseOtherTabsActivity>(new CloseOtherTabsBinder { SessionName = "web" });
        }

        [Theory]
        [InlineData(TabSearchMode.TitleContains, "FRUIT", "page.html")]
        [InlineData(TabSearchMode.UrlContains, "second", "second.html")]
        [InlineData(TabSearchMode.Index, "1", "page.html")]
        public void SwitchTabFindsTheTab(TabSearchMode mode, string value, string page)
        {
            var task = browser.Fresh();
            task.Run<NewTabActivity>(new NewTabBinder { SessionName = "web", Url = Page("second.html") });
            // No Url, so a third, blank tab becomes current. The case "FRUIT" finds "Fruit shop",
            // so title search ignores case.
            task.Run<NewTabActivity>(new NewTabBinder { SessionName = "web" });
            task.Run<SwitchTabActivity>(new SwitchTabBinder { SessionName = "web", SearchBy = mode, Value = value });
            Assert.Equal(Page(page), Url(task));
            task.Run<CloseOtherTabsActivity>(new CloseOtherTabsBinder { SessionName = "web" });
        }

        [Fact]
        public void CloseOtherTabsLeavesTheCurrentOne()
        {
            var task = browser.Fresh();
            task.Run<NewTabActivity>(new NewTabBinder { SessionName = "web", Url = Page("second.html") });
            task.Run<CloseOtherTabsActivity>(new CloseOtherTabsBinder { SessionName = "web" });
            Assert.Equal(Page("second.html"), Url(task));
            // With one tab left, index "2" is past the end, since indexes count from 1.
            var ex = Assert.Throws<ActivityException>(() => task.Run<SwitchTabActivity>(new SwitchTabBinder { SessionName = "web", SearchBy = TabSearchMode.Index, Value = "2" }));
            Assert.Equal(string.Format(R.ErrorBrowserTabNotFound_f, "2"), ex.Message);
        }

        [Fact]
        public void ExtractSourceGivesThePageSource()
        {
            var task = browser.Fresh();
            task.Run<ExtractSourceActivity>(new ExtractSourceBinder { SessionName = "web", ResultVariable = "v" });
            Assert.Contains("<h1 id=\"head\" class=\"big\">Fruit</h1>", task.Variables["v"]);
        }

        [Fact]
        public void ExtractTableGivesEveryRowAsWideAsTheWidest()
        {
            var task = browser.Fresh();
            var binder = Find<ExtractTableBinder>("prices");
            binder.DatasetName = "t";
            task.Run<ExtractTableActivity>(binder);
            // The columns are named after the widest row. The header row Fruit, Price is read as
            // data and padded with an empty third cell.
            Assert.Equal("Column1,Column2,Column3", string.Join(",", task.Datasets["t"].Columns));
            Assert.Equal("Fruit,Price,;Apple,1.20,new", task.Rows("t"));
        }

        [Fact]
        public void GetReadsOneMatchIntoAVariableAndEveryMatchIntoADataset()
        {
            var task = browser.Fresh();
            var one = Find<GetBinder>("head");
            one.SingleMatch = true;
            one.AttributeType = HtmlAttributeType.Attribute;
            one.SpecificAttribute = "class";
            one.ResultVariable = "v";
            task.Run<GetActivity>(one);
            Assert.Equal("big", task.Variables["v"]);
            // Tag matching ignores case: "P" finds the three p elements, one row each in document
            // order.
            task.Run<GetActivity>(new GetBinder { SessionName = "web", IsFindByTagEnabled = true, Tag = "P", ResultDataset = "d" });
            Assert.Equal("one;two bold;three", task.Rows("d"));
        }

        [Theory]
        [InlineData("#box", "p", null, null, null, "one;two bold")]
        [InlineData("body > p, #box", null, null, "item", null, "one;two bold;three")]
        [InlineData(null, null, "p1", null, null, "one")]
        [InlineData(null, null, null, "item", "bold", "two bold")]
        [InlineData(null, "p", null, null, "t", "two bold;three")]
        public void EachCriterionNarrowsTheMatchesInDocumentOrder(string path, string tag, string name, string itemClass, string content, string values)
        {
            var task = browser.Fresh();
            var binder = new GetBinder
            {
                SessionName = "web", DomPath = path, IsFindByTagEnabled = tag != null, Tag = tag, IsFindByNameEnabled = name != null, Name = name,
                IsFindByContentEnabled = content != null, Content = content, ResultDataset = "d", IsFindByAttributeEnabled = itemClass != null,
            };
            // Added in every case, even where itemClass is null. The cases without it check that a
            // disabled attribute criterion is ignored although the list has an entry.
            binder.Attributes.Add(new HtmlAttribute { Name = "class", Value = itemClass });
            task.Run<GetActivity>(binder);
            // Element text may hold line breaks; they become spaces so each expected value fits on
            // one line.
            Assert.Equal(values, task.Rows("d").Replace("\n", " "));
        }

        [Theory]
        [InlineData(CheckAction.Check, false, null, "True")]
        [InlineData(CheckAction.Check, true, null, "True")]
        [InlineData(CheckAction.Uncheck, true, null, "False")]
        [InlineData(CheckAction.Toggle, false, null, "True")]
        [InlineData(CheckAction.CheckIf, false, "true", "True")]
        [InlineData(CheckAction.CheckIf, false, "false", "False")]
        [InlineData(CheckAction.UncheckIf, true, "true", "False")]
        public void CheckSetsTheBoxByItsMode(CheckAction mode, bool before, string expression, string after)
        {
            var task = browser.Fresh();
            // Sets the box before the step, so every mode starts from a known state. Check on an
            // already checked box must leave it checked.
            task.Js($"document.getElementById('fresh').checked = {before.ToString().ToLowerInvariant()}");
            var binder = Find<CheckBinder>("fresh");
            binder.CheckActionMode = mode;
            binder.Expression = expression;
            task.Run<CheckActivity>(binder);
            // The script's boolean comes back as "True" or "False".
            Assert.Equal(after, task.Js("return document.getElementById('fresh').checked"));
        }

        /// <summary>
        /// In "many" (Red apple, Banana, Green apple) index 2 is Banana, so indexes count from 1.
        /// With AddToSelection the selection already in the page is kept; without it only Banana
        /// stays selected.
        /// </summary>
        [Theory]
        [InlineData("one", ListItemSelectionMode.SelectFirstItemThatContains, "AP", false, "Apple")]
        [InlineData("one", ListItemSelectionMode.SelectLastItemThatContains, "ap", false, "Grape")]
        [InlineData("one", ListItemSelectionMode.SelectItemWithIndex, "2", false, "Banana")]
        [InlineData("many", ListItemSelectionMode.SelectMultipleItemThatContains, "apple", false, "Red apple,Green apple")]
        [InlineData("many", ListItemSelectionMode.SelectAllItems, "", false, "Red apple,Banana,Green apple")]
        [InlineData("many", ListItemSelectionMode.SelectItemWithIndex, "2", true, "Banana,Green apple")]
        [InlineData("many", ListItemSelectionMode.SelectItemWithIndex, "2", false, "Banana")]
        public void SelectListItemSelectsByItsMode(string id, ListItemSelectionMode mode, string item, bool add, string selected)
        {
            var task = browser.Fresh();
            var binder = Find<SelectListItemBinder>(id);
            binder.SelectionMode = mode;
            binder.ActionParam = item;
            binder.AddToSelection = add;
            task.Run<SelectListItemActivity>(binder);
            // Lists the selected options in document order, joined with commas.
            Assert.Equal(selected, task.Js($"return Array.from(document.getElementById('{id}').selectedOptions).map(o => o.text).join()"));
        }

        [Fact]
        public void AnAbortEndsTheDelayAfterSelectingAListItem()
        {
            var task = BrowserFixture.Start();
            task.Sessions["web"] = browser.Fresh().Sessions["web"];
            var binder = Find<SelectListItemBinder>("one");
            binder.SelectionMode = ListItemSelectionMode.SelectItemWithIndex;
            binder.ActionParam = "2";
            binder.WaitFor = true;
            // A 20-second delay after the selection, which the timer aborts after 2 s. Ending
            // within 10 s shows that the abort ends the delay.
            binder.DelayUnits = "20";
            binder.DelayMeasure = DelayUnitMeasure.Seconds;
            var watch = Stopwatch.StartNew();
            using (new Timer(_ => task.Abort(), null, 2000, Timeout.Infinite))
                Assert.Throws<AmAbortException>(() => task.Run<SelectListItemActivity>(binder));
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
            // Read through the fixture task, because this task is aborted; the selection made
            // before the delay stays.
            Assert.Equal("Banana", browser.Task.Js("return document.getElementById('one').selectedOptions[0].text"));
        }

        [Theory]
        [InlineData(MenuItemSelectionMode.FirstByText, "apple", "Apple pie")]
        [InlineData(MenuItemSelectionMode.LastByText, "APPLE", "Apple crumble")]
        [InlineData(MenuItemSelectionMode.OccurenceByIndex, "2", "Cherry tart")]
        public void SelectMenuItemClicksTheItemOfItsMode(MenuItemSelectionMode mode, string item, string clicked)
        {
            var task = browser.Fresh();
            var binder = Find<SelectMenuItemBinder>("menu");
            binder.SelectionMode = mode;
            binder.ActionParam = item;
            binder.WaitFor = true;
            binder.DelayUnits = "50";
            binder.DelayMeasure = DelayUnitMeasure.Milliseconds;
            task.Run<SelectMenuItemActivity>(binder);
            // The page's menu items set the document title when clicked, so the title tells which
            // item was clicked.
            Assert.Equal(clicked, task.Js("return document.title"));
            // The 50 ms wait is logged at Info level.
            Assert.Contains("Info: " + string.Format(R.LogWaitingMilliseconds_f, 50), task.LogLines);
        }

        /// <summary>
        /// An object gives one column per key, a number a "Result" column, and a thrown error an
        /// "Error" column.
        /// </summary>
        [Theory]
        [InlineData("return {a: 1, b: 'x'}", false, "a,b", "1,x")]
        [InlineData("return 6 * 7", true, "Result", "42")]
        [InlineData("throw new Error('boom')", false, "Error", "javascript error: boom")]
        public void InjectJavaScriptStoresTheResultByItsKind(string script, bool fromFile, string columns, string row)
        {
            var task = browser.Fresh();
            var file = Path.Combine(BrowserFixture.Folder, "script.js");
            // Written in every case, but read only when the script type is File; Script is then
            // null.
            File.WriteAllText(file, script);
            task.Run<InjectJavaScriptActivity>(new InjectJavaScriptBinder
            {
                SessionName = "web", ScriptType = fromFile ? ScriptType.File : ScriptType.String, Script = fromFile ? null : script, Filename = file, ResultDataset = "r"
            });
            Assert.Equal(columns, string.Join(",", task.Datasets["r"].Columns));
            // StartsWith, because the error text may go on after the message.
            Assert.StartsWith(row, task.Rows("r"));
        }

        [Theory]
        [InlineData(null, null, null, R.ErrorBrowserNoCriteria)]
        [InlineData(null, "nothing", null, R.ErrorBrowserNoMatches)]
        [InlineData("p", null, "4", "Match 4 was asked for, but only 3 elements matched.")]
        public void GetFailsWithoutAFittingMatch(string tag, string id, string index, string error)
        {
            var binder = new GetBinder { SessionName = "web", IsFindByTagEnabled = tag != null, Tag = tag, IsFindByIdEnabled = id != null, Id = id, UseSpecificMatch = index != null, MatchIndex = index, SingleMatch = true, ResultVariable = "v" };
            var ex = Assert.Throws<ActivityException>(() => browser.Fresh().Run<GetActivity>(binder));
            Assert.Equal(error, ex.Message);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SeveralMatchesWarnOrStopTheStep(bool stop)
        {
            var task = browser.Fresh();
            // With StopOnError off, several matches for a single match only log a warning, and the
            // first match ("one") is kept.
            task.StopOnError = stop;
            var binder = new GetBinder { SessionName = "web", IsFindByTagEnabled = true, Tag = "p", SingleMatch = true, ResultVariable = "v" };
            if (stop)
                Assert.Equal(R.ErrorBrowserMultiMatches, Assert.Throws<ActivityException>(() => task.Run<GetActivity>(binder)).Message);
            else
            {
                task.Run<GetActivity>(binder);
                Assert.Contains("Warning: " + R.ErrorBrowserMultiMatches, task.LogLines);
                Assert.Equal("one", task.Variables["v"]);
            }
        }

        [Theory]
        [InlineData(typeof(ExtractTableActivity), typeof(ExtractTableBinder), R.ErrorBrowserNotTable)]
        [InlineData(typeof(CheckActivity), typeof(CheckBinder), R.ErrorBrowserNotCheckbox)]
        [InlineData(typeof(SelectListItemActivity), typeof(SelectListItemBinder), R.ErrorBrowserNotList)]
        [InlineData(typeof(SelectMenuItemActivity), typeof(SelectMenuItemBinder), R.ErrorBrowserNotMenu)]
        public void AStepRefusesAnElementOfAnotherKind(Type activity, Type binderType, string error)
        {
            // "head" is the h1, which is no table, checkbox, list or menu, so each step must
            // refuse it.
            var binder = (ElementSearchBinder)Activator.CreateInstance(binderType);
            binder.SessionName = "web";
            binder.IsFindByIdEnabled = true;
            binder.Id = "head";
            var ex = Assert.Throws<ActivityException>(() => browser.Fresh().RunStep(activity, binder));
            Assert.Equal(error, ex.Message);
        }

        /// <summary>
        /// The mode column applies only to list cases; menu cases always search by occurrence,
        /// where "0" is out of range because indexes count from 1.
        /// </summary>
        [Theory]
        [InlineData(false, "one", ListItemSelectionMode.SelectItemWithIndex, "4", R.ErrorBrowserIndexOutOfRange)]
        [InlineData(false, "one", ListItemSelectionMode.SelectItemWithIndex, "-1", R.ErrorBrowserActionParamNotIndex)]
        [InlineData(false, "one", ListItemSelectionMode.SelectAllItems, "", R.ErrorBrowserElementNotSupportMultiselect)]
        [InlineData(false, "one", ListItemSelectionMode.SelectFirstItemThatContains, "kiwi", "No item contains 'kiwi'.")]
        [InlineData(true, "menu", ListItemSelectionMode.SelectFirstItemThatContains, "0", R.ErrorBrowserIndexOutOfRange)]
        [InlineData(true, "menu", ListItemSelectionMode.SelectFirstItemThatContains, "two", R.ErrorBrowserActionParamNotIndex)]
        public void ItemSelectionFailsWithoutAFittingItem(bool menu, string id, ListItemSelectionMode mode, string item, string error)
        {
            ItemSelectionBinder binder = menu ? new SelectMenuItemBinder { SelectionMode = MenuItemSelectionMode.OccurenceByIndex } : new SelectListItemBinder { SelectionMode = mode };
            binder.SessionName = "web";
            binder.IsFindByIdEnabled = true;
            binder.Id = id;
            binder.ActionParam = item;
            var activity = menu ? typeof(SelectMenuItemActivity) : typeof(SelectListItemActivity);
            var ex = Assert.Throws<ActivityException>(() => browser.Fresh().RunStep(activity, binder));
            Assert.Equal(error, ex.Message);
        }

        [Fact]
        public void AClosedBrowserIsRefused()
        {
            var task = BrowserFixture.Start();
            // The test relies on a freshly created adapter counting as a closed browser. The
            // message names the session.
            task.Sessions["gone"] = SeleniumAdapter.Create(BrowserType.Chrome);
            var ex = Assert.Throws<ActivityException>(() => task.Run<BackActivity>(new BackBinder { SessionName = "gone" }));
            Assert.Equal(string.Format(R.ErrorBrowserClosed_f, "gone"), ex.Message);
        }

        [Fact]
        public void AnInternetExplorerSessionIsRefused()
        {
            var task = BrowserFixture.Start();
            // Every step refuses an Internet Explorer session.
            task.Sessions["ie"] = new IeAdapter();
            var ex = Assert.Throws<ActivityException>(() => task.Run<InjectJavaScriptActivity>(new InjectJavaScriptBinder { SessionName = "ie", Script = "return 1" }));
            Assert.Equal(R.ErrorIENotSupported, ex.Message);
        }

        [Fact]
        public void OpenRefusesASessionNameInUse() =>
            Assert.Throws<SessionInUseException>(() => browser.Task.Run<OpenActivity>(new OpenBinder { BrowserType = BrowserType.Chrome, SessionName = "web" }));

        [Fact]
        public void AMissingScriptFileStopsTheStep()
        {
            var task = browser.Fresh();
            // With StopOnError set, a missing script file fails the step, and the message names
            // the path.
            task.StopOnError = true;
            var ex = Assert.Throws<ActivityException>(() => task.Run<InjectJavaScriptActivity>(new InjectJavaScriptBinder { SessionName = "web", ScriptType = ScriptType.File, Filename = "/nowhere/script.js" }));
            Assert.Equal(string.Format(R.InjectJavaScriptFileNotFound, "/nowhere/script.js"), ex.Message);
        }
    }
}
