using System;
using System.Diagnostics;
using System.Linq;
using BelveNex.Plugins.Dissection.Activities.Window;
using BelveNex.Plugins.Dissection.Binders.Window;
using BelveNex.Plugins.Dissection.Runtime.Activities.Window;
using BelveNex.Plugins.Runtime;
using BelveNex.Utilities.WinApi;
using BelveNex.Utilities.WinApi.NativeMethods;
using Xunit;

namespace BelveNex.Plugins.Dissection.Tests
{
    public class WindowTests
    {
        private const string Desk = @"<desktop screen='1920,1080'>
  <window title='Untitled - Notepad' class='Notepad' pid='900041' bounds='100,100,800,600' foreground='true'>
    <object type='Edit' name='Text Editor' bounds='0,30,800,570' />
  </window>
  <window title='Orders - Java' class='SunAwtFrame' pid='900042' bounds='200,150,1024,768'>
    <object type='ClientArea' class='SunAwtFrame' bounds='0,30,1024,700'>
      <object type='ClientArea' class='SunAwtFrame' bounds='10,40,500,300' />
      <object type='PushButton' name='Submit' visible='false' />
    </object>
  </window>
  <window title='Orders - Help' class='SunAwtDialog' pid='900042' bounds='0,0,300,200' />
  <window title='Ledger' class='LedgerFrame' pid='900043' bounds='0,0,1280,900'>
    <window class='MDIClient' bounds='0,60,1280,840'>
      <window title='January' class='LedgerDoc' mdichild='true' bounds='10,10,600,400' />
      <window title='February' class='LedgerDoc' mdichild='true' state='minimized' bounds='40,40,600,400' />
      <window title='March' class='LedgerDoc' mdichild='true' bounds='70,70,600,400' />
    </window>
  </window>
  <window title='Updater' class='UpdaterWnd' pid='900044' visible='false' bounds='500,500,300,200' />
</desktop>";

        /// <summary>
        /// The names after the desktop are the variables steps may write.
        /// AnUndeclaredOutputVariableFailsTheStepBeforeItActs relies on "class" not being among
        /// them.
        /// </summary>
        private static AmRuntime Start() => TestTask.Start(Desk, "title", "handle");

        private static BamWindowBinder Binder(string title) => new BamWindowBinder { WindowTitleSpec = title };

        [Theory]
        [InlineData("*Notepad", CloseType.Normal, "Untitled - Notepad")]
        [InlineData("January", CloseType.Normal, "January")]
        [InlineData("Orders - Java", CloseType.Forced, "Orders - Java,Orders - Help")]
        public void CloseClosesTheWindowAndReportsIt(string spec, CloseType type, string closed)
        {
            var task = Start();
            task.Run<BamCloseActivity>(new BamCloseBinder { WindowTitleSpec = spec, CloseType = type });

            foreach (var gone in closed.Split(','))
                Assert.Null(TestTask.Window(gone));
            // Closing must not spill over to unrelated windows.
            Assert.NotNull(TestTask.Window("Ledger"));
        }

        [Fact]
        public void ForcedCloseEndsTheProcessOfTheWindow()
        {
            // A real process is needed so that the kill can be seen. Exiting within 5 s of a 30 s
            // sleep means it was ended.
            var process = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false });
            var task = TestTask.Start($"<desktop><window title='Worker' class='Worker' pid='{process.Id}' /></desktop>");

            task.Run<BamCloseActivity>(new BamCloseBinder { WindowTitleSpec = "Worker", CloseType = CloseType.Forced });

            Assert.True(process.WaitForExit(5000));
            Assert.Null(TestTask.Window("Worker"));
        }

        [Fact]
        public void FocusBringsTheWindowForwardAndListsItsJavaClientAreas()
        {
            var task = Start();
            task.Run<BamFocusActivity>(new FocusBinder
            {
                WindowTitleSpec = "Orders - Java", PopulateJavaAppletDataset = true, JavaAppletDataset = "applets"
            });

            Assert.Equal("Orders - Java", Desktop.Current.Foreground.Title);
            var rows = task.Datasets["applets"].Rows;
            Assert.Equal(2, rows.Count);
            // Object bounds are relative to the window origin, not to the parent object, so the
            // nested area is 200+10, 150+40. The PushButton is not a ClientArea and gets no row.
            Assert.Equal("200,180,1024,700", rows[0].Cells[2].ToString());
            Assert.Equal("210,190,500,300", rows[1].Cells[2].ToString());
        }

        [Theory]
        [InlineData(typeof(BamHideActivity), "*Notepad", false, WindowState.Normal)]
        [InlineData(typeof(BamUnhideActivity), "Updater", true, WindowState.Normal)]
        [InlineData(typeof(BamMinimizeActivity), "*Notepad", true, WindowState.Minimized)]
        [InlineData(typeof(BamMaximizeActivity), "*Notepad", true, WindowState.Maximized)]
        public void ShowStepsChangeTheWindowState(Type activity, string spec, bool visible, WindowState state)
        {
            var task = Start();
            // "*Notepad" is a pattern, so the window is looked up by its full title.
            var window = TestTask.Window(spec == "Updater" ? spec : "Untitled - Notepad");
            // IncludeHiddenWindows lets Unhide find the hidden Updater.
            // StepsFailWithoutAMatchingWindow shows that the same step fails without it.
            task.RunStep(activity, new BamWindowBinder { WindowTitleSpec = spec, IncludeHiddenWindows = true });

            Assert.Equal(visible, window.Visible);
            Assert.Equal(state, window.State);
            if (state == WindowState.Maximized)
                Assert.Equal(new System.Drawing.Rectangle(0, 0, 1920, 1080), window.Bounds);
        }

        [Fact]
        public void RestoreGivesBackTheBoundsOfAMaximizedWindow()
        {
            var task = Start();
            task.Run<BamMaximizeActivity>(Binder("*Notepad"));
            task.Run<BamRestoreActivity>(Binder("*Notepad"));

            var window = TestTask.Window("Untitled - Notepad");
            Assert.Equal(WindowState.Normal, window.State);
            Assert.Equal(new System.Drawing.Rectangle(100, 100, 800, 600), window.Bounds);
        }

        [Fact]
        public void MdiChildrenAreMaximizedAndRestoredThroughTheirClient()
        {
            var task = Start();
            task.Run<BamMaximizeActivity>(Binder("January"));
            var january = TestTask.Window("January");
            Assert.Equal(WindowState.Maximized, january.State);
            // A maximized MDI child fills its client area (1280x840), not the 1920x1080 screen.
            Assert.Equal(new System.Drawing.Rectangle(0, 0, 1280, 840), january.Bounds);

            task.Run<BamRestoreActivity>(Binder("February"));
            Assert.Equal(WindowState.Normal, TestTask.Window("February").State);
            // Restoring the minimized February must leave January's maximized state alone.
            Assert.Equal(WindowState.Maximized, january.State);

            Windows.ShowWindow(TestTask.Window("March").Handle, BelveNex.Utilities.WinApi.Enum.SW.MINIMIZE);
            task.Run<BamFocusActivity>(new FocusBinder { WindowTitleSpec = "March" });
            Assert.Equal(WindowState.Normal, TestTask.Window("March").State);
            // Focusing the minimized March restores it, puts it first in the client's child order
            // and brings its frame forward.
            Assert.Equal("March", TestTask.Window("Ledger").Children[0].Children[0].Title);
            Assert.Equal("Ledger", Desktop.Current.Foreground.Title);
        }

        [Fact]
        public void ResizeKeepsThePosition()
        {
            var task = Start();
            // "%title%" is expanded from the variable, so the width is 500 while the position
            // stays at 100,100.
            task.Variables["title"] = "500";
            task.Run<BamResizeActivity>(new BamResizeBinder { WindowTitleSpec = "*Notepad", Width = "%title%", Height = "300" });
            Assert.Equal(new System.Drawing.Rectangle(100, 100, 500, 300), TestTask.Window("Untitled - Notepad").Bounds);
        }

        [Fact]
        public void ResizeWithAWidthThatIsNoNumberFailsTheStep()
        {
            var task = Start();
            Assert.Throws<ActivityException>(() =>
                task.Run<BamResizeActivity>(new BamResizeBinder { WindowTitleSpec = "*Notepad", Width = "wide", Height = "300" }));
            // The width is still 800, so the step failed before it resized anything.
            Assert.Equal(800, TestTask.Window("Untitled - Notepad").Bounds.Width);
        }

        [Fact]
        public void MoveHelpersFindTheFrameAndClientCoordinatesOfAnMdiChild()
        {
            Start();
            var january = TestTask.Window("January").Handle;
            var frame = BamMoveRuntime.GetMdiMainWindowFromChild(january);
            Assert.Equal("Ledger", Windows.GetWindowTextW(frame));
            Assert.Equal(TestTask.Window("Untitled - Notepad").Handle,
                BamMoveRuntime.GetMdiMainWindowFromChild(TestTask.Window("Untitled - Notepad").Handle));

            var client = BamWindowRuntime.GetMdiClientFromTopWindow(frame);
            var inside = BamMoveRuntime.GetRelativeCoordinates(client, 100, 160);
            // The MDI client sits at y=60 in a frame at 0,0, so screen 100,160 becomes client
            // 100,100.
            Assert.Equal((100, 100), (inside.X, inside.Y));
            var outside = BamMoveRuntime.GetRelativeCoordinates(client, 1900, 1000);
            // A point past the client's 1280x840 area comes back as 0,0 rather than as negative or
            // oversized coordinates.
            Assert.Equal((0, 0), (outside.X, outside.Y));
        }

        [Theory]
        [InlineData(WaitType.WaitWindowOpen, "Report", "Report")]
        [InlineData(WaitType.WaitWindowClose, "Orders - Java", "Orders - Java")]
        [InlineData(WaitType.WaitWindowGainFocus, "Orders - Java", "Orders - Java")]
        [InlineData(WaitType.WaitWindowLoseFocus, "*Notepad", "Untitled - Notepad")]
        public void WaitEndsWhenTheWindowChanges(WaitType type, string spec, string reported)
        {
            var task = Start();
            var desktop = Desktop.Current;
            // The change is posted again when the wait first looks, so that look still sees the desktop as it was.
            desktop.Post(() => desktop.Post(() =>
            {
                if (type == WaitType.WaitWindowOpen) desktop.Add(new DesktopWindow { Title = "Report" });
                else if (type == WaitType.WaitWindowClose) desktop.Remove(TestTask.Window("Orders - Java"));
                else Windows.SetForegroundWindow(TestTask.Window("Orders - Java").Handle);
            }));

            task.Run<BamWaitActivity>(new BamWaitBinder
            {
                WindowTitleSpec = spec, WaitType = type, FocusWindow = type == WaitType.WaitWindowOpen,
                PopulateWindowTitle = true, WindowTitleVariable = "title"
            });

            Assert.Equal(reported, task.Variables["title"]);
            if (type == WaitType.WaitWindowOpen)
                Assert.Equal("Report", desktop.Foreground.Title);
        }

        [Fact]
        public void AWaitFailsWhenALookFails()
        {
            var task = Start();
            // PopulateDataset is set with no ResultDataset. The wait has to throw rather than keep
            // waiting.
            Assert.ThrowsAny<Exception>(() => task.Run<BamWaitActivity>(new BamWaitBinder
            {
                WindowTitleSpec = "*Notepad", WaitType = WaitType.WaitWindowClose, PopulateDataset = true
            }));
            Assert.NotNull(TestTask.Window("Untitled - Notepad"));
        }

        [Theory]
        [InlineData("*Notepad", WindowStateCondition.Exists, false, true)]
        [InlineData("Report", WindowStateCondition.Exists, false, false)]
        [InlineData("Report", WindowStateCondition.DoesNotExist, false, true)]
        [InlineData("*Notepad", WindowStateCondition.Focused, false, true)]
        [InlineData("Orders - Java", WindowStateCondition.NotFocused, false, true)]
        [InlineData("January", WindowStateCondition.Focused, true, false)]
        [InlineData("February", WindowStateCondition.Focused, true, true)]
        public void WindowExistsTellsTheWindowState(string spec, WindowStateCondition condition, bool child, bool outcome)
        {
            var task = Start();
            if (child)
            {
                Windows.SetForegroundWindow(TestTask.Window("Ledger").Handle);
                var client = TestTask.Window("Ledger").Children[0].Handle;
                Windows.SendMessage(client, BelveNex.Utilities.WinApi.Enum.WM.MDIACTIVATE, TestTask.Window("February").Handle, IntPtr.Zero);
            }

            var result = task.Run<BamWindowExistsActivity>(new BamWindowExistsBinder
            {
                WindowTitleSpec = spec, WindowStateCondition = condition, IsChildWindow = child,
                PopulateDataset = true, ResultDataset = "windows"
            });

            Assert.Equal(outcome, result);
            // A matched window gets a row even when the condition is false, so only the missing
            // "Report" gives an empty dataset.
            Assert.Equal(spec == "Report" ? 0 : 1, task.Datasets["windows"].Rows.Count);
        }

        [Theory]
        [InlineData(null, null, false, LoopSort.None, "Untitled - Notepad,Orders - Java,Orders - Help,Ledger")]
        [InlineData("Orders*", null, false, LoopSort.Ascending, "Orders - Help,Orders - Java")]
        [InlineData(null, "orders*", true, LoopSort.Descending, "Updater,Untitled - Notepad,Ledger")]
        public void LoopWindowsVisitsTheTitlesThatPass(string include, string exclude, bool hidden, LoopSort sorting, string expected)
        {
            var task = Start();
            var seen = new System.Collections.Generic.List<string>();
            var binder = new LoopWindowsBinder
            {
                IncludePattern = include, ExcludePattern = exclude, IncludeHidden = hidden, Sorting = sorting,
                ResultVariable = "title", WindowHandleVariable = "handle", PopulateDataset = true, ResultDataset = "window"
            };

            var count = task.Run<LoopWindowsActivity>(binder, () =>
            {
                seen.Add(task.Variables["title"]);
                // During each pass the dataset holds only the current window, with its handle in
                // the third cell.
                Assert.Equal(task.Variables["handle"], task.Datasets["window"].Rows[0].Cells[2].ToString());
            });

            Assert.Equal(expected, string.Join(",", seen));
            Assert.Equal(seen.Count, count);
        }

        [Theory]
        [InlineData(false, 4)]
        [InlineData(true, 5)]
        public void WindowListListsTheTopLevelWindows(bool hidden, int count)
        {
            var task = Start();
            task.Run<WindowListActivity>(new WindowListBinder { IncludeHidden = hidden, ResultDataset = "list" });

            var rows = task.Datasets["list"].Rows;
            Assert.Equal(count, rows.Count);
            Assert.Equal(new object[] { "Untitled - Notepad", "Notepad" }, rows[0].Cells.Take(2));
            // The process id is stored as an unsigned value in the fourth cell.
            Assert.Equal(900041u, rows[0].Cells[3]);
        }

        [Theory]
        [InlineData("Orders*", "Type", "ClientArea", true, "Orders - Java")]
        [InlineData("*", "Name", "Text*", true, "Untitled - Notepad")]
        [InlineData("*", "Name", "Submit", true, null)]
        [InlineData("*", "Name", "Text*", false, null)]
        public void MustContainObjectsKeepsWindowsWithAVisibleMatchingObject(string spec, string property, string value, bool enabled, string kept)
        {
            var task = Start();
            task.Run<BamWindowExistsActivity>(new BamWindowExistsBinder
            {
                WindowTitleSpec = spec, MustContainObjects = true, PopulateDataset = true, ResultDataset = "windows",
                ObjectPropertySets =
                {
                    new ObjectPropertySet { IsFilteringEnabled = enabled, Properties = { new ObjectProperty { Name = property, Value = value } } }
                }
            });

            Assert.Equal(kept, task.Datasets["windows"].Rows.Select(r => (string)r.Cells[0]).SingleOrDefault());
        }

        [Fact]
        public void StepsFailWithoutAMatchingWindow()
        {
            var task = Start();
            var error = Assert.Throws<ActivityException>(() => task.Run<BamMinimizeActivity>(Binder("Report")));
            // A missing window is reported through this error code rather than through a generic
            // failure.
            Assert.Equal((int)ActiveAccessibilityError.NoWindowFound, error.ErrorCode);
            Assert.Throws<ActivityException>(() => task.Run<BamUnhideActivity>(Binder("Updater")));
            Assert.False(TestTask.Window("Updater").Visible);
        }

        [Fact]
        public void AnUndeclaredOutputVariableFailsTheStepBeforeItActs()
        {
            var task = Start();
            Assert.Throws<ActivityException>(() => task.Run<BamMinimizeActivity>(new BamWindowBinder
            {
                WindowTitleSpec = "*Notepad", PopulateWindowClass = true, WindowClassVariable = "class"
            }));
            // The state is unchanged, which shows the variable check runs before the window is
            // touched.
            Assert.Equal(WindowState.Normal, TestTask.Window("Untitled - Notepad").State);
        }
    }
}
