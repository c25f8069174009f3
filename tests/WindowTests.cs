using BelveNex.Plugins.Dissection.Activities.Window;
using BelveNex.Plugins.Dissection.Binders.Window;
using BelveNex.Utilities.WinApi.NativeMethods;
using Xunit;

namespace BelveNex.Plugins.Dissection.Tests
{
    public class WindowTests
    {
        private const string Desk = @"<desktop>
  <window title='Untitled - Notepad' class='Notepad' bounds='100,100,800,600' foreground='true' />
</desktop>";

        [Fact]
        public void HideHidesTheMatchingWindow()
        {
            var task = TestTask.Start(Desk);
            task.Run<BamHideActivity>(new BamWindowBinder { WindowTitleSpec = "*Notepad" });
            Assert.False(TestTask.Window("Untitled - Notepad").Visible);
        }
    }
}
