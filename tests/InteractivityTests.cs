using System;
using System.Collections.Generic;
using System.Linq;
using BelveNex.Plugins.Dissection.Activities.Interactivity;
using BelveNex.Plugins.Dissection.Binders.Interactivity;
using ObjectProperty = BelveNex.Plugins.Dissection.Binders.Window.ObjectProperty;
using BelveNex.Plugins.Dissection.Runtime.Utility;
using BelveNex.Plugins.Dissection.Text;
using BelveNex.Plugins.Livescribe;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Dissection;
using BelveNex.Utilities.WinApi.NativeMethods;
using Xunit;

namespace BelveNex.Plugins.Dissection.Tests
{
    public class InteractivityTests
    {
        /// <summary>
        /// Fig is the only hidden list item, and the Colour items are hidden inside a closed,
        /// read-only combo box. Only Nut is selected in the grid. Cash is the selected tree item
        /// under the expanded Assets.
        /// </summary>
        private const string Desk = @"<desktop>
  <window title='Notes' class='Notepad' bounds='0,0,300,300' foreground='true' />
  <window title='Ledger' class='LedgerFrame' bounds='100,100,1000,700'>
    <object type='Button' name='Save' bounds='10,10,80,24' />
    <object type='CheckBox' name='Paid' bounds='100,10,80,24' />
    <object type='Edit' name='Customer' value='Acme' bounds='200,10,200,24' />
    <object type='Edit' class='Memo' value='notes' bounds='200,40,200,24' />
    <object type='ComboBox' name='Colour' value='Red' readonly='true' bounds='600,10,120,24'>
      <object type='ListItem' name='Red' selected='true' visible='false' />
      <object type='ListItem' name='Green' visible='false' />
      <object type='ListItem' name='Blue' visible='false' />
    </object>
    <object type='List' name='Fruit' multiselect='true' bounds='10,70,400,200'>
      <column>Name</column><column>Price</column>
      <object type='ListItem' name='Pear' selected='true'><column>Pear</column><column>3</column></object>
      <object type='ListItem' name='Apple'><column>Apple</column><column>2</column></object>
      <object type='ListItem' name='Plum' selected='true'><column>Plum</column><column>5</column></object>
      <object type='ListItem' name='Apricot'><column>Apricot</column><column>4</column></object>
      <object type='ListItem' name='Fig' visible='false' bounds='10,250,400,20' />
    </object>
    <object type='DataGrid' name='Lines' multiselect='true' bounds='500,70,400,200'>
      <column>Item</column><column>Qty</column>
      <object type='DataItem'><column>Bolt</column><column>10</column></object>
      <object type='DataItem' selected='true'><column>Nut</column><column>25</column></object>
      <object type='DataItem'><column>Washer</column><column>40</column></object>
    </object>
    <object type='Tree' name='Accounts' bounds='10,300,300,300'>
      <object type='TreeItem' name='Assets' expanded='true'>
        <object type='TreeItem' name='Cash' selected='true' />
        <object type='TreeItem' name='Bank'>
          <object type='TreeItem' name='Current' />
          <object type='TreeItem' name='Savings' />
        </object>
      </object>
      <object type='TreeItem' name='Liabilities'><object type='TreeItem' name='Loans' /></object>
    </object>
  </window>
  <window title='Console' class='SunAwtFrame' bounds='100,820,400,200'>
    <object type='Button' name='Run' bounds='10,10,80,24' />
  </window>
</desktop>";

        /// <summary>
        /// Declares result and index, the only variables these steps may write. Any other name
        /// fails as undeclared.
        /// </summary>
        private static AmRuntime Start() => TestTask.Start(Desk, "result", "index");

        /// <summary>The binder, on the Ledger window's object whose property fits the value.</summary>
        private static T On<T>(string property, string value, T binder) where T : BamObjectBinder
        {
            // Every binder built here targets the Ledger window. A test that needs another window
            // overwrites the title afterwards.
            binder.WindowTitleSpec = "Ledger";
            binder.ObjectProperties.Add(new ObjectProperty { Name = property, Value = value });
            return binder;
        }

        /// <summary>
        /// Finds the first object with that name across all windows, searching every descendant.
        /// </summary>
        private static DesktopObject Obj(string name) =>
            Desktop.Current.AllWindows.SelectMany(w => w.Objects).SelectMany(o => o.SelfAndDescendants).First(o => o.Name == name);

        /// <summary>The texts of the selected items of the container (an item's name, else its first cell).</summary>
        private static string Selected(string container) =>
            string.Join(",", Obj(container).Children.Where(c => c.Selected).Select(c => c.Name ?? c.Columns[0]));

        private static List<string> Loop<T>(AmRuntime task, BamLoopBinder binder)
        {
            var seen = new List<string>();
            // The callback runs once per pass, so each pass's value of result is captured in
            // order.
            task.Run<T>(binder, () => seen.Add(task.Variables["result"]));
            return seen;
        }

        /// <summary>
        /// IfFalse clears the box when the expression is true. 'no' counts as false and checks it.
        /// </summary>
        [Theory]
        [InlineData(false, CheckAction.Check, null, true)]
        [InlineData(true, CheckAction.Uncheck, null, false)]
        [InlineData(true, CheckAction.Toggle, null, false)]
        [InlineData(false, CheckAction.IfTrue, "true", true)]
        [InlineData(false, CheckAction.IfTrue, "false", false)]
        [InlineData(true, CheckAction.IfFalse, "true", false)]
        [InlineData(true, CheckAction.IfFalse, "no", true)]
        public void CheckSetsTheCheckBoxByItsMode(bool before, CheckAction mode, string expression, bool after)
        {
            var task = Start();
            Obj("Paid").Checked = before;
            task.Run<BamCheckActivity>(On("Name", "Paid", new BamCheckBinder { CheckType = mode, Expression = expression }));
            Assert.Equal(after, Obj("Paid").Checked);
        }

        [Fact]
        public void CheckingAListItemAddsItToTheSelectionOfAMultiSelectList()
        {
            var task = Start();
            // Apple joins Pear and Plum instead of replacing them, and the list reads back in item
            // order.
            task.Run<BamCheckActivity>(On("Name", "Apple", new BamCheckBinder { CheckType = CheckAction.Check }));
            Assert.Equal("Pear,Apple,Plum", Selected("Fruit"));
        }

        [Fact]
        public void FocusGivesTheObjectTheFocusAndItsWindowTheForeground()
        {
            var task = Start();
            task.Run<BamFocusActivity>(On("Name", "Customer", new BamInteractivityBinder()));
            Assert.True(Obj("Customer").Focused);
            Assert.Equal("Ledger", Desktop.Current.Foreground.Title);
        }

        /// <summary>
        /// Indices count from 1 over all items, so Pear is item 1 and Plum item 3.
        /// </summary>
        [Theory]
        [InlineData("List", ListItemQueryMode.All, "Pear,Plum", "1,3")]
        [InlineData("List", ListItemQueryMode.Last, "Plum", "3")]
        [InlineData("DataGrid", ListItemQueryMode.First, "Nut", "1")]
        public void GetSelectedListItemReadsTheSelectedItemsIntoVariables(string type, ListItemQueryMode mode, string text, string index)
        {
            var task = Start();
            task.Run<BamGetSelectedListItemActivity>(On("Type", type, new BamGetSelectedListItemBinder
            {
                QueryMode = mode, ResultVariable = "result", PopulateItemIndexVariable = true, IndexVariable = "index"
            }));
            Assert.Equal(text, task.Variables["result"]);
            Assert.Equal(index, task.Variables["index"]);
        }

        /// <summary>
        /// Each selected item gives one row with every column plus Index, its cells joined by ' |
        /// '.
        /// </summary>
        [Theory]
        [InlineData("List", "Name,Price,Index", "Pear | 3 | 1;Plum | 5 | 3")]
        [InlineData("DataGrid", "Item,Qty,Index", "Nut | 25 | 2")]
        public void GetSelectedListItemReadsEveryColumnIntoADataset(string type, string columns, string rows)
        {
            var task = Start();
            task.Run<BamGetSelectedListItemActivity>(On("Type", type, new BamGetSelectedListItemBinder
            {
                QueryMode = ListItemQueryMode.All, Columns = ListItemQueryColumns.AllRows, ResultDataset = "selected"
            }));
            Assert.Equal(columns, string.Join(",", task.Datasets["selected"].Columns));
            Assert.Equal(rows, string.Join(";", task.Datasets["selected"].Rows));
        }

        [Fact]
        public void GetSelectedTreeItemReadsTheSelectedItem()
        {
            var task = Start();
            task.Run<BamGetSelectedTreeItemActivity>(On("Type", "Tree", new BamGetSelectedTreeItemBinder
            {
                ResultVariable = "result", SetIndentVariable = true, IndentVariable = "index", ResultDataset = "item"
            }));
            // Cash sits one level below the top, so its indent is 1.
            Assert.Equal("Cash", task.Variables["result"]);
            Assert.Equal("1", task.Variables["index"]);
            Assert.Equal("1 | Cash | 1 | Assets | 1 | NO", task.Datasets["item"].Rows.Single().ToString());
        }

        /// <summary>
        /// AUTO gives the name when there is one and the value otherwise. Customer has a name,
        /// while Memo has only a value.
        /// </summary>
        [Theory]
        [InlineData("Name", "Customer", TextProperty.AUTO, "Customer")]
        [InlineData("Name", "Customer", TextProperty.ELEMENT_VALUE, "Acme")]
        [InlineData("Class", "Memo", TextProperty.AUTO, "notes")]
        [InlineData("Class", "Memo", TextProperty.ELEMENT_NAME, "")]
        public void GetTextReadsTheNameOrTheValue(string property, string value, TextProperty text, string expected)
        {
            var task = Start();
            task.Run<BamGetTextActivity>(On(property, value, new BamGetTextBinder { TextProperty = text, ResultVar = "result" }));
            Assert.Equal(expected, task.Variables["result"]);
        }

        /// <summary>
        /// Patterns are matched against item names, and the hidden Fig is included. Reverse sorts
        /// by text descending, not by reversed item order, which gives Plum, Pear, Fig.
        /// </summary>
        [Theory]
        [InlineData(null, "Ap*", LoopSort.NotSorted, "Pear,Plum,Fig")]
        [InlineData("P*", null, LoopSort.NotSorted, "Pear,Plum")]
        [InlineData("A*", null, LoopSort.Forward, "Apple,Apricot")]
        [InlineData(null, "Ap*", LoopSort.Reverse, "Plum,Pear,Fig")]
        public void LoopListGoesOverTheIncludedItemsInOrder(string include, string exclude, LoopSort sorting, string expected)
        {
            var task = Start();
            var seen = Loop<BamLoopListActivity>(task, On("Type", "List", new BamLoopListBinder
            {
                IncludePattern = include, ExcludePattern = exclude, Sorting = sorting, ResultVariable = "result",
                PopulateDataset = true, ResultDataset = "item"
            }));
            Assert.Equal(expected, string.Join(",", seen));
            // The dataset columns are the list's own columns plus Index and IsSelected.
            Assert.Equal("Name,Price,Index,IsSelected", string.Join(",", task.Datasets["item"].Columns));
        }

        [Fact]
        public void LoopListGoesOverTheRowsOfAGrid()
        {
            var task = Start();
            var seen = Loop<BamLoopListActivity>(task, On("Type", "DataGrid", new BamLoopListBinder
            {
                IncludePattern = "*t", ResultVariable = "result", PopulateDataset = true, ResultDataset = "row"
            }));
            // *t fits the cells Bolt and Nut but no cell of the Washer row. Each pass's value is
            // every cell followed by a space.
            Assert.Equal(new[] { "Bolt 10 ", "Nut 25 " }, seen);
            // The dataset keeps only the current row. After the last pass that is Nut, row 2,
            // selected.
            Assert.Equal("Nut | 25 | 2 | YES", task.Datasets["row"].Rows.Single().ToString());
        }

        /// <summary>
        /// Levels count from 0 at the top, so level 1 is Cash, Bank and Loans. An empty level walks
        /// every item depth first.
        /// </summary>
        [Theory]
        [InlineData("", "Assets,Cash,Bank,Current,Savings,Liabilities,Loans")]
        [InlineData("1", "Cash,Bank,Loans")]
        public void LoopTreeGoesOverTheItemsOfTheLevelAndRestoresTheTree(string level, string expected)
        {
            var task = Start();
            var seen = Loop<BamLoopTreeActivity>(task, On("Type", "Tree", new BamLoopTreeBinder
            {
                ItemLevel = level, ResultVariable = "result", ItemLevelVariable = "index"
            }));
            Assert.Equal(expected, string.Join(",", seen));
            // Bank and Liabilities are not expanded in the desk, and the loop must leave them that
            // way. The selection on Cash must survive too.
            Assert.False(Obj("Bank").Expanded || Obj("Liabilities").Expanded);
            Assert.True(Obj("Cash").Selected);
        }

        [Fact]
        public void MoveMouseToObjectPutsTheCursorOnTheObjectsCentre()
        {
            var task = Start();
            task.Run<BamMoveMouseToObjectActivity>(On("Name", "Save", new BamMoveMouseToObjectBinder()));
            // Centre of Save: x = 100 + 10 + 80/2 = 150 and y = 100 + 10 + 24/2 = 122.
            Assert.Equal(new System.Drawing.Point(150, 122), Desktop.Current.Cursor);
            Assert.Equal("Ledger", Desktop.Current.Foreground.Title);
        }

        [Fact]
        public void MoveMouseToObjectScrollsAnItemOffScreenIntoView()
        {
            var task = Start();
            task.Run<BamMoveMouseToObjectActivity>(On("Name", "Fig", new BamMoveMouseToObjectBinder { ScrollIntoView = true }));
            Assert.True(Obj("Fig").Visible);
            // Centre of Fig: x = 100 + 10 + 400/2 = 310 and y = 100 + 250 + 20/2 = 360.
            Assert.Equal(new System.Drawing.Point(310, 360), Desktop.Current.Cursor);
        }

        [Theory]
        [InlineData("Ledger", "Save")]
        [InlineData("Console", "Run")]
        public void PressPressesTheButton(string window, string button)
        {
            var task = Start();
            var binder = On("Name", button, new BamInteractivityBinder());
            binder.WindowTitleSpec = window;
            task.Run<BamPressActivity>(binder);
            Assert.Equal(1, Obj(button).Presses);
        }

        [Fact]
        public void PressActsInTheFirstWindowThatHoldsAMatch()
        {
            var task = TestTask.Start(@"<desktop>
  <window title='Alpha Tool' class='ToolWnd' bounds='0,0,300,300' foreground='true'><object type='Button' name='Go' bounds='10,10,80,25' /></window>
  <window title='Beta Tool' class='ToolWnd' bounds='400,0,300,300'><object type='Button' name='Stop' bounds='10,10,80,25' /></window>
  <window title='Gamma Tool' class='ToolWnd' bounds='800,0,300,300'><object type='Button' name='Go' bounds='10,10,80,25' /></window>
</desktop>");
            // Each ? fits exactly one character. Alpha and Gamma have five letters and Beta four,
            // so Go is pressed only in Alpha, the first window that fits.
            var go = new BamInteractivityBinder { WindowTitleSpec = "????? Tool" };
            go.ObjectProperties.Add(new ObjectProperty { Name = "Name", Value = "Go" });
            task.Run<BamPressActivity>(go);
            // Matching by class takes all three windows, and only Beta holds Stop.
            var stop = new BamInteractivityBinder { WindowClassSpec = "ToolWnd" };
            stop.ObjectProperties.Add(new ObjectProperty { Name = "Name", Value = "Stop" });
            task.Run<BamPressActivity>(stop);
            // Windows are ordered by title: Alpha, Beta, Gamma.
            Assert.Equal("1,1,0", string.Join(",", Desktop.Current.AllWindows.OrderBy(w => w.Title).Select(w => w.Objects[0].Presses)));
        }

        [Theory]
        [InlineData(SelectAction.Select, null, "Apple")]
        [InlineData(SelectAction.IfTrue, "true", "Apple")]
        [InlineData(SelectAction.IfTrue, "false", "Pear,Plum")]
        public void SelectSelectsTheItem(SelectAction mode, string expression, string selected)
        {
            var task = Start();
            task.Run<BamSelectActivity>(On("Name", "Apple", new BamSelectBinder { SelectType = mode, Expression = expression }));
            Assert.Equal(selected, Selected("Fruit"));
        }

        [Fact]
        public void SelectFindsAnItemOfAClosedComboBox()
        {
            var task = Start();
            // The Colour items are hidden, yet Blue is still found and selected, and the combo box
            // shows it as its value.
            task.Run<BamSelectActivity>(On("Name", "Blue", new BamSelectBinder()));
            Assert.Equal("Blue", Obj("Colour").Value);
            Assert.Equal("Blue", Selected("Colour"));
        }

        /// <summary>
        /// Index counts from 1. SELECT_EXACT with Ap* selects Apple alone, although Apricot fits
        /// too. Case is ignored, so *p* fits Pear first. Grid rows match on any cell: 25 picks Nut
        /// and *0 picks Bolt first. Without AddToSelection the earlier selection is dropped.
        /// </summary>
        [Theory]
        [InlineData("Fruit", ListItemSelectionMode.INDEX, "2", false, "Apple")]
        [InlineData("Fruit", ListItemSelectionMode.SELECT_EXACT, "Ap*", false, "Apple")]
        [InlineData("Fruit", ListItemSelectionMode.SELECT_SUBSTRING, "l", false, "Apple,Plum")]
        [InlineData("Fruit", ListItemSelectionMode.SELECT_FIRST, "*p*", false, "Pear")]
        [InlineData("Fruit", ListItemSelectionMode.SELECT_BLANK, null, false, "Pear,Apple,Plum,Apricot,Fig")]
        [InlineData("Fruit", ListItemSelectionMode.SELECT_EXACT, "Apple", true, "Pear,Apple,Plum")]
        [InlineData("Lines", ListItemSelectionMode.INDEX, "3", false, "Washer")]
        [InlineData("Lines", ListItemSelectionMode.SELECT_EXACT, "25", false, "Nut")]
        [InlineData("Lines", ListItemSelectionMode.SELECT_SUBSTRING, "t", false, "Bolt,Nut")]
        [InlineData("Lines", ListItemSelectionMode.SELECT_FIRST, "*0", false, "Bolt")]
        [InlineData("Lines", ListItemSelectionMode.INDEX, "1", true, "Bolt,Nut")]
        public void SetSelectedListItemSelectsByItsMode(string container, ListItemSelectionMode mode, string value, bool add, string selected)
        {
            var task = Start();
            // Index and Pattern both take the value, so one data row serves every mode.
            task.Run<BamSetSelectedListItemActivity>(On("Name", container, new BamSetSelectedListItemBinder
            {
                SelectionMode = mode, Index = value, Pattern = value, AddToSelection = add
            }));
            Assert.Equal(selected, Selected(container));
        }

        /// <summary>
        /// *s* fits Assets, Cash, Savings, Liabilities and Loans. Depth first, the first match is
        /// Assets and the last is Loans. At level 1 it fits Cash and Loans, and at level 2 only
        /// Savings.
        /// </summary>
        [Theory]
        [InlineData(TreeItemSelectionMode.First, null, "Assets", "0")]
        [InlineData(TreeItemSelectionMode.Last, null, "Loans", "1")]
        [InlineData(TreeItemSelectionMode.First, "1", "Cash", "1")]
        [InlineData(TreeItemSelectionMode.Last, "2", "Savings", "2")]
        public void SetSelectedTreeItemSelectsTheFirstOrLastMatchAtTheLevel(TreeItemSelectionMode mode, string level, string selected, string indent)
        {
            var task = Start();
            task.Run<BamSetSelectedTreeItemActivity>(On("Type", "Tree", new BamSetSelectedTreeItemBinder
            {
                SelectionMode = mode, Pattern = "*s*", RequireIndent = level != null, IndentLevel = level,
                SetIndentVariable = true, IndentVariable = "index"
            }));
            Assert.True(Obj(selected).Selected);
            // Exactly one tree item stays selected, so selecting drops the earlier selection of
            // Cash.
            Assert.Single(Obj("Accounts").SelfAndDescendants, o => o.Selected);
            Assert.Equal(indent, task.Variables["index"]);
        }

        /// <summary>
        /// Inner text writes the name and leaves the value, so Customer becomes Globex Corp while
        /// Acme stays.
        /// </summary>
        [Theory]
        [InlineData(false, "Customer", "Globex Corp")]
        [InlineData(true, "Globex Corp", "Acme")]
        public void SetTextSetsTheValueOrTheInnerText(bool inner, string name, string value)
        {
            var task = Start();
            // %result% is replaced from this variable, giving Globex Corp.
            task.Variables["result"] = "Globex";
            task.Run<BamSetTextActivity>(On("Name", "Customer", new BamSetTextBinder { Text = "%result% Corp", IsInnerText = inner, IsFocusEnabled = true }));
            // Found by position because the inner-text case renames the object. The order is Save,
            // Paid, then Customer.
            var edit = Desktop.Current.Windows.Single(w => w.Title == "Ledger").Objects[2];
            Assert.Equal(name, edit.Name);
            Assert.Equal(value, edit.Value);
            Assert.Equal("Ledger", Desktop.Current.Foreground.Title);
        }

        [Fact]
        public void SetTextSelectsTheMatchingItemOfAComboBoxItCannotTypeIn()
        {
            var task = Start();
            // The box is read-only, so the text selects an item instead. Case is ignored, so green
            // picks Green. Purple fits no item and fails.
            task.Run<BamSetTextActivity>(On("Name", "Colour", new BamSetTextBinder { Text = "green" }));
            Assert.Equal("Green", Obj("Colour").Value);
            Assert.Equal("Green", Selected("Colour"));

            var error = Assert.Throws<ActivityException>(() =>
                task.Run<BamSetTextActivity>(On("Name", "Colour", new BamSetTextBinder { Text = "Purple" })));
            Assert.Equal(R.ErrorCannotSetValue, error.Message);
        }

        /// <summary>
        /// Each row pairs a step with a binder it must refuse. The causes are no Nothing window, no
        /// Missing object, a control of the wrong kind, an index past five list items or three grid
        /// rows, no match, a non-numeric index, and an undeclared or empty variable name.
        /// </summary>
        public static IEnumerable<object[]> Failures => new[]
        {
            new object[] { typeof(BamPressActivity), new BamInteractivityBinder { WindowTitleSpec = "Nothing" }, R.ErrorWindowNotFound },
            new object[] { typeof(BamLoopListActivity), new BamLoopListBinder { WindowTitleSpec = "Nothing", ResultVariable = "result" }, R.ErrorWindowNotFound },
            new object[] { typeof(BamFocusActivity), On("Name", "Missing", new BamInteractivityBinder()), R.ErrorObjectNotFound },
            new object[] { typeof(BamCheckActivity), On("Name", "Save", new BamCheckBinder()), R.ErrorObjectNotValid },
            new object[] { typeof(BamPressActivity), On("Name", "Paid", new BamInteractivityBinder()), R.ErrorObjectNotValid },
            new object[] { typeof(BamGetTextActivity), On("Type", "Tree", new BamGetTextBinder { ResultVar = "result" }), R.ErrorObjectNotValid },
            new object[] { typeof(BamSetTextActivity), On("Name", "Save", new BamSetTextBinder()), R.ErrorObjectNotValid },
            new object[] { typeof(BamGetSelectedListItemActivity), On("Type", "Tree", new BamGetSelectedListItemBinder { ResultVariable = "result" }), R.ErrorObjectNotValid },
            new object[] { typeof(BamSetSelectedListItemActivity), On("Type", "Tree", new BamSetSelectedListItemBinder { Index = "1" }), R.ErrorObjectNotValid },
            new object[] { typeof(BamSetSelectedTreeItemActivity), On("Type", "List", new BamSetSelectedTreeItemBinder { Pattern = "*" }), R.ErrorObjectNotValid },
            new object[] { typeof(BamLoopTreeActivity), On("Type", "List", new BamLoopTreeBinder { ResultVariable = "result" }), R.ErrorObjectNotValid },
            new object[] { typeof(BamLoopListActivity), On("Name", "Save", new BamLoopListBinder { ResultVariable = "result" }), R.ErrorObjectNotValid },
            new object[] { typeof(BamSetSelectedTreeItemActivity), On("Type", "Tree", new BamSetSelectedTreeItemBinder { Pattern = "Kiwi" }), R.ErrorObjectNotFound },
            new object[] { typeof(BamSetSelectedListItemActivity), On("Name", "Fruit", new BamSetSelectedListItemBinder { Index = "9" }), R.IndexOutOFRange },
            new object[] { typeof(BamSetSelectedListItemActivity), On("Name", "Lines", new BamSetSelectedListItemBinder { Index = "9" }), R.IndexOutOFRange },
            new object[] { typeof(BamSetSelectedListItemActivity), On("Name", "Fruit", new BamSetSelectedListItemBinder { SelectionMode = ListItemSelectionMode.SELECT_FIRST, Pattern = "Kiwi" }), R.NoMatchFound },
            new object[] { typeof(BamSetSelectedListItemActivity), On("Name", "Lines", new BamSetSelectedListItemBinder { SelectionMode = ListItemSelectionMode.SELECT_EXACT, Pattern = "Kiwi" }), R.NoMatchFound },
            new object[] { typeof(BamSetSelectedListItemActivity), On("Name", "Fruit", new BamSetSelectedListItemBinder { Index = "two" }), string.Format(R.ErrorInvalidNumber_f, "Index", "two") },
            new object[] { typeof(BamGetTextActivity), On("Name", "Customer", new BamGetTextBinder { ResultVar = "undeclared" }), "The variable 'undeclared' is not declared in the task." },
            new object[] { typeof(BamLoopTreeActivity), On("Type", "Tree", new BamLoopTreeBinder { ResultVariable = "" }), "The variable '' is not declared in the task." },
        };

        [Theory]
        [MemberData(nameof(Failures))]
        public void StepsFailOnAMissingOrWrongTargetOrSetting(Type activity, GenericBinder binder, string message)
        {
            var task = Start();
            var error = Assert.Throws<ActivityException>(() => task.RunStep(activity, binder));
            Assert.Equal(message, error.Message);
        }

        [Fact]
        public void GettingTheSelectionFailsWhenNothingIsSelected()
        {
            var task = Start();
            // Nut is the grid's only selected row, so clearing it leaves nothing selected.
            Obj("Lines").Children[1].Selected = false;
            var error = Assert.Throws<ActivityException>(() => task.Run<BamGetSelectedListItemActivity>(
                On("Name", "Lines", new BamGetSelectedListItemBinder { ResultVariable = "result" })));
            Assert.Equal(R.ErrorNoneSelected, error.Message);
        }
    }
}
