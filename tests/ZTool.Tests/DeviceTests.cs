using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml;
using DeviceStandIn;
using EVTARIX.ZTool;
using Xunit;

namespace ZTool.Tests
{
    public class DeviceTests
    {
        public static FormSettings Settings(FormMain main)
        {
            // The settings form is a private field of the main window, reached by name.
            return Ui.Field<FormSettings>(main, "formSettings");
        }

        /// <summary>
        /// Adds a socket device in the settings, as Settings > Socket Devices > Add does, and leaves
        /// the serial ports out of the scans.
        /// </summary>
        public static void AddSocket(FormMain main, string name, string alias)
        {
            FormSettings fs = Settings(main);
            // With the COM port auto scan off, scans reach only the socket devices added here.
            Ui.Field<CheckBox>(fs, "checkBoxComAutoScan").Checked = false;
            // The socket info dialog opened by the Add button is answered with the name and alias
            // and then OK.
            Ui.OnDialog<FormSocketInfo>(f => { f.SocketName = name; f.Alias = alias; }, DialogResult.OK);
            Ui.Click(fs, "btnSocketAdd");
        }

        /// <summary>
        /// Tools > Scan Devices, until the device views are rebuilt; returns the messages shown.
        /// </summary>
        public static List<string> Scan(FormMain main)
        {
            // The wait form present before the click is kept, so a new one made by the scan can be
            // told apart from it.
            object before = Ui.Field(main, "formWait");
            StatusBarPanel devPanel = Ui.Field<StatusBarPanel>(main, "devPanel");
            // Messages shown before the scan are drained and dropped; the same list then collects
            // only this scan's messages.
            List<string> msgs = Ui.TakeMessages();
            msgs.Clear();
            main.MI_TOOLS_SCANDEVICES.PerformClick();
            Assert.True(Ui.Pump(() =>
            {
                FormWait wait = (FormWait)Ui.Field(main, "formWait");
                msgs.AddRange(Ui.TakeMessages());
                // The scan is done when a new wait form exists and has been disposed, and either
                // the status panel names a device or a "No devices found" message appeared. The
                // test fails after 20000 ms.
                return wait != before && wait.IsDisposed && (devPanel.Text != "" || msgs.Any(m => m.Contains("No devices found")));
            }, 20000));
            // A short extra pump lets the device views finish rebuilding.
            Ui.Pump(100);
            return msgs;
        }

        /// <summary>
        /// A main window that has scanned the device of a new stand-in.
        /// </summary>
        public static FormMain OpenWithDevice(out string name, out Device device, int format = 2)
        {
            // The expected stack version is static configuration, so it is set before the window
            // opens and applies to the scan's version check.
            FormMain.configData.cfgData.expectedStackVersion = "2.5.1";
            FormMain main = MainFormTests.Open();
            // StartDevice returns the socket name that the settings entry and the log window use.
            name = Ui.StartDevice(out device, format);
            AddSocket(main, name, "Coord");
            Scan(main);
            return main;
        }

        /// <summary>
        /// A main window that has scanned two new stand-ins, aliased "First" and "Second".
        /// </summary>
        public static FormMain OpenWithTwoDevices(out string first, out string second)
        {
            FormMain main = MainFormTests.Open();
            Device device;
            // device is overwritten by the second start; only the two names are kept.
            first = Ui.StartDevice(out device);
            second = Ui.StartDevice(out device);
            AddSocket(main, first, "First");
            AddSocket(main, second, "Second");
            Scan(main);
            return main;
        }

        public static FormLog Log(FormMain main, string name)
        {
            // Log windows are MDI children named after their device. Single fails unless exactly
            // one matches.
            return main.MdiChildren.OfType<FormLog>().Single(l => l.Name == name);
        }

        public static Color ColorOf(FormLog log, string text)
        {
            // Finds the text and selects it to read its color. This moves the log's selection, and
            // an absent text fails with the whole log in the message.
            int at = log.LogTB.Find(text);
            Assert.True(at >= 0, text + " is not in the log: " + log.LogTB.Text);
            log.LogTB.Select(at, text.Length);
            return log.LogTB.SelectionColor;
        }

        private static TreeNode Node(MsgListManager tree, string group, string request)
        {
            // The tree's root node is the active device, its children are capability groups, and
            // the requests sit under those.
            TreeNode groupNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == group);
            return groupNode.Nodes.Cast<TreeNode>().Single(n => n.Text == request);
        }

        private static CustomClass Select(FormMain main, string group, string request)
        {
            MsgListManager tree = Ui.Field<MsgListManager>(main, "msgListManager");
            // Selecting a request node puts its CustomClass into the property grid.
            tree.SelectedNode = Node(tree, group, request);
            PropertyGrid grid = Ui.Field<PropertyGrid>(main, "m_xZControlProperties");
            Assert.IsType<CustomClass>(grid.SelectedObject);
            return (CustomClass)grid.SelectedObject;
        }

        private static PropertyDescriptor Property(CustomClass cc, string name)
        {
            // The collection's indexer returns null for an unknown name, which the Remove test
            // relies on.
            return ((ICustomTypeDescriptor)cc).GetProperties(new Attribute[0])[name];
        }

        [Fact]
        public void ScanShowsEachDeviceWithItsLogMenuStatusAndTree()
        {
            FormMain.configData.cfgData.expectedStackVersion = "2.5.1";
            FormMain main = MainFormTests.Open();
            Device device;
            // Format 2 with the expected version, and format 1 with another version.
            string zpi2 = Ui.StartDevice(out device, 2, "2.5.1");
            string zpi1 = Ui.StartDevice(out device, 1, "1.4.3");
            AddSocket(main, zpi2, "Coord");
            AddSocket(main, zpi1, "Old");

            Scan(main);

            Assert.Contains(zpi2 + " - Coord", Ui.Field<MenuItem>(main, "MENU_WINDOW").MenuItems.Cast<MenuItem>().Select(mi => mi.Text));
            Assert.Contains(zpi1 + " - Old", Ui.Field<MenuItem>(main, "MENU_WINDOW").MenuItems.Cast<MenuItem>().Select(mi => mi.Text));
            Assert.Equal("Active Device: " + zpi1 + ", 0x00124B0001020304, COORDINATOR", Ui.Field<StatusBarPanel>(main, "devPanel").Text);
            MsgListManager tree = Ui.Field<MsgListManager>(main, "msgListManager");
            Assert.Equal(zpi1 + " - Old", tree.Nodes[0].Text);
            // The tree lists the capability groups of the active device.
            Assert.Equal(new[] { "CAP_SYS", "CAP_UTIL" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.NotNull(Node(tree, "CAP_SYS", "SYS_GET_NV"));

            // The device whose stack version differs from the expected one is warned about.
            Assert.Equal(Color.Red, ColorOf(Log(main, zpi1), "*** WARNING ***"));
            Assert.Contains("(1.4.3)", Log(main, zpi1).LogTB.Text);
            Assert.DoesNotContain("WARNING", Log(main, zpi2).LogTB.Text);
            main.Hide();
        }

        [Fact]
        public void ScanWithoutDevicesSaysSoAndDropsTheGoneOnes()
        {
            string name;
            Device device;
            FormMain main = OpenWithDevice(out name, out device);
            Assert.Single(main.MdiChildren);
            // The entry keeps the alias it was made with.
            Ui.Field<ListView>(Settings(main), "listViewSocketDevs").Items[0].SubItems[1].Text = "Renamed";

            // With the only device stopped, the scan finds nothing.
            device.Stop();
            List<string> msgs = Scan(main);

            Assert.Contains(msgs, m => m.Contains("No devices found"));
            // The gone device's log window and its Window menu entry are both removed.
            Assert.Empty(main.MdiChildren);
            Assert.DoesNotContain(name + " - Coord", Ui.Field<MenuItem>(main, "MENU_WINDOW").MenuItems.Cast<MenuItem>().Select(mi => mi.Text));
            main.Hide();
        }

        [Fact]
        public void SelectingADeviceMovesStatusLogAndTreeToIt()
        {
            string first, second;
            FormMain main = OpenWithTwoDevices(out first, out second);
            MsgListManager tree = Ui.Field<MsgListManager>(main, "msgListManager");
            StatusBarPanel devPanel = Ui.Field<StatusBarPanel>(main, "devPanel");
            Assert.StartsWith("Active Device: " + second, devPanel.Text);

            // An alias changed in the settings after the scan leaves the Window menu entry working.
            Ui.Field<ListView>(Settings(main), "listViewSocketDevs").Items[0].SubItems[1].Text = "Renamed";
            Ui.Field<MenuItem>(main, "MENU_WINDOW").MenuItems.Cast<MenuItem>().Single(mi => mi.Text == first + " - First").PerformClick();
            Assert.StartsWith("Active Device: " + first, devPanel.Text);
            Assert.Equal(first + " - First", tree.Nodes[0].Text);

            // Entering a log window makes its device the active one, moving the status panel and
            // the tree to it.
            Ui.Call(Log(main, second), "OnEnter", EventArgs.Empty);
            Assert.StartsWith("Active Device: " + second, devPanel.Text);
            Assert.Equal(second + " - Second", tree.Nodes[0].Text);
            main.Hide();
        }

        [Fact]
        public void BuildingAMessageEditsItsFieldsInDecAndHex()
        {
            string name;
            Device device;
            FormMain main = OpenWithDevice(out name, out device);
            CustomClass cc = Select(main, "CAP_SYS", "SYS_OSAL_NV_READ");
            EVTARIX.ZPI2.SYS_OSAL_NV_READ msg = (EVTARIX.ZPI2.SYS_OSAL_NV_READ)cc.MessageObject;
            PropertyDescriptor offset = Property(cc, "Offset");
            // Item 0 of the display format menu is decimal and item 1 is hex.
            MenuItem[] formats = ((CustomPropertyDescriptor)offset).DisplayFormatMenu;
            formats[0].PerformClick();

            // In decimal mode "16" is sixteen, and GetValue shows it as "16".
            offset.SetValue(cc, "16");
            Assert.Equal(16, msg.Offset);
            Assert.Equal("16", offset.GetValue(cc));

            formats[1].PerformClick();
            // In hex mode the same value reads as "0x10", and "0x2A" sets 42.
            Assert.Equal("0x10", offset.GetValue(cc));
            offset.SetValue(cc, "0x2A");
            Assert.Equal(0x2A, msg.Offset);

            // The choice is saved with the other display modes, and a new message starts with it.
            MsgListManager tree = Ui.Field<MsgListManager>(main, "msgListManager");
            // SaveConfig writes the display modes to EVTARIX.Config.xml in the working folder.
            Ui.Call(tree, "SaveConfig");
            Assert.Contains("<name>EVTARIX.ZPI2.SYS_OSAL_NV_READ.Offset</name>", File.ReadAllText("EVTARIX.Config.xml"));
            // The new message is built with Offset 0xFF and reads the tree's saved description and
            // config lists, so Offset starts in hex mode.
            CustomClass again = new CustomClass(new EVTARIX.ZPI2.SYS_OSAL_NV_READ(0x83, 0xFF), Ui.Field<XmlNodeList>(tree, "nlDescription"), Ui.Field<XmlNodeList>(tree, "nlConfig"));
            Assert.Equal("0xFF", Property(again, "Offset").GetValue(again));
            Assert.Equal(0xFF, ((EVTARIX.ZPI2.SYS_OSAL_NV_READ)again.MessageObject).Offset);
            // Decimal mode is restored and saved, so later tests do not inherit hex for this
            // field.
            formats[0].PerformClick();
            Ui.Call(tree, "SaveConfig");
            main.Hide();
        }

        [Fact]
        public void NumberTextFollowsTheDisplayModeAndItsRange()
        {
            CustomClass cc = new CustomClass(new EVTARIX.ZPI2.SYS_OSAL_NV_WRITE(), new XmlDocument().ChildNodes, new XmlDocument().ChildNodes);
            PropertyDescriptor id = Property(cc, "Id");
            EVTARIX.ZPI2.SYS_OSAL_NV_WRITE msg = (EVTARIX.ZPI2.SYS_OSAL_NV_WRITE)cc.MessageObject;

            // Dec mode drops a "0x" and reads the rest as decimal; hex mode reads "10" as 16.
            id.SetValue(cc, "0x10");
            // "0x10" without the prefix is read as decimal 10.
            Assert.Equal(10, msg.Id);
            ((CustomPropertyDescriptor)id).DisplayFormatMenu[1].PerformClick();
            id.SetValue(cc, "10");
            Assert.Equal(16, msg.Id);
            Assert.Equal("0x10", id.GetValue(cc));

            // Bad hex digits throw FormatException, and 300 does not fit the byte Len field and
            // throws OverflowException.
            Assert.Throws<FormatException>(() => id.SetValue(cc, "0xZZ"));
            Assert.Throws<OverflowException>(() => Property(cc, "Len").SetValue(cc, "300"));
            // Neither failed set changed the message.
            Assert.Equal(16, msg.Id);
            Assert.Equal(0, msg.Len);

            // A signed field shows its bits in hex.
            CustomClass signed = new CustomClass(new SignedMessage(), new XmlDocument().ChildNodes, new XmlDocument().ChildNodes);
            PropertyDescriptor level = Property(signed, "Level");
            ((CustomPropertyDescriptor)level).DisplayFormatMenu[1].PerformClick();
            // -2 in a 16-bit field is shown as its bit pattern 0xFFFE.
            Assert.Equal("0xFFFE", level.GetValue(signed));
        }

        public class SignedMessage
        {
            /// <summary>
            /// A public field; CustomClass shows such fields as properties, as it does with Enabled
            /// and Data below.
            /// </summary>
            public short Level = -2;
        }

        [Fact]
        public void RemovingAFieldLeavesTheOthersWorking()
        {
            CustomClass cc = new CustomClass(new EVTARIX.ZPI2.SYS_OSAL_NV_WRITE(), new XmlDocument().ChildNodes, new XmlDocument().ChildNodes);
            EVTARIX.ZPI2.SYS_OSAL_NV_WRITE msg = (EVTARIX.ZPI2.SYS_OSAL_NV_WRITE)cc.MessageObject;
            Assert.NotNull(Property(cc, "Offset"));

            // Remove drops the property from the descriptor collection only; the message still has
            // its field.
            cc.Remove("Offset");

            Assert.Null(Property(cc, "Offset"));
            Property(cc, "Len").SetValue(cc, "3");
            // Len still resizes Value, to three zero bytes.
            Assert.Equal(3, msg.Len);
            Assert.Equal(new byte[3], msg.Value);
        }

        [Fact]
        public void LengthFieldResizesTheArrayThatTheEditorFillsAndClears()
        {
            Ui.TakeMessages();
            CustomClass cc = new CustomClass(new EVTARIX.ZPI2.SYS_OSAL_NV_WRITE(), new XmlDocument().ChildNodes, new XmlDocument().ChildNodes);
            int updates = 0;
            cc.OnPropUpdatedHandler += () => updates++;
            EVTARIX.ZPI2.SYS_OSAL_NV_WRITE msg = (EVTARIX.ZPI2.SYS_OSAL_NV_WRITE)cc.MessageObject;
            PropertyDescriptor value = Property(cc, "Value");
            // Value's description points the user to the length field.
            Assert.Contains("Use length field above", value.Description);

            // Setting Len to 4 makes Value four zero bytes and raises OnPropUpdatedHandler at
            // least once.
            Property(cc, "Len").SetValue(cc, "4");
            Assert.Equal(new byte[4], msg.Value);
            Assert.True(updates > 0);

            MenuItem[] menu = ((CustomPropertyDescriptor)value).DisplayFormatMenu;
            // The byte editor is answered with text that mixes space and colon delimiters; the
            // items are read as hex, so "A0" is 160 and "ff" is 255.
            Ui.OnDialog<FormDataEditor>(f => { Ui.Field<TextBox>(f, "tbUserDataBytes").Text = "1 2:A0 ff"; Ui.Click(f, "btnAccept"); }, DialogResult.OK);
            // Item 0 of Value's menu opens the editor.
            menu[0].PerformClick();
            Assert.Equal(new byte[] { 1, 2, 0xA0, 0xFF }, msg.Value);
            // GetValue returns the message's array itself.
            Assert.Equal(msg.Value, value.GetValue(cc));

            // Growing keeps the leading bytes; shrinking cuts them.
            Property(cc, "Len").SetValue(cc, "6");
            Assert.Equal(new byte[] { 1, 2, 0xA0, 0xFF, 0, 0 }, msg.Value);
            Property(cc, "Len").SetValue(cc, "2");
            Assert.Equal(new byte[] { 1, 2 }, msg.Value);

            // Item 1, Clear, zeroes the bytes, keeps the length and shows no message.
            menu[1].PerformClick();
            Assert.Equal(new byte[2], msg.Value);
            Assert.Empty(Ui.TakeMessages());

            Property(cc, "Len").SetValue(cc, "0");
            // With a length of zero, Clear shows a message instead.
            menu[1].PerformClick();
            Assert.Contains(Ui.TakeMessages(), m => m.Contains("The Data Length Is Set To Zero"));
        }

        public class BlobMessage
        {
            public byte Len = 2;
            /// <summary>
            /// Declared as object while holding a byte array, to check that the grid still offers
            /// the byte menu.
            /// </summary>
            public object Data = new byte[] { 1, 2 };
        }

        [Fact]
        public void FieldsDeclaredAsObjectGetTheByteArrayMenu()
        {
            FormMain main = MainFormTests.Open();
            PropertyGrid grid = Ui.Field<PropertyGrid>(main, "m_xZControlProperties");
            CustomClass cc = new CustomClass(new BlobMessage(), new XmlDocument().ChildNodes, new XmlDocument().ChildNodes);
            grid.SelectedObject = cc;
            // The walk goes up to the root grid item and then searches depth-first for the item
            // labeled "Data".
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null)
                root = root.Parent;
            Func<GridItem, IEnumerable<GridItem>> all = null;
            all = item => new[] { item }.Concat(item.GridItems.Cast<GridItem>().SelectMany(all));
            grid.SelectedGridItem = all(root).First(i => i.Label == "Data");

            // The Popup handler is called directly to build the menu for the selected grid item.
            Ui.Call(Ui.Field<MsgListManager>(main, "msgListManager"), "ContextMenuParam_Popup", grid.ContextMenu, EventArgs.Empty);

            Assert.Equal(new[] { "Edit", "Clear" }, grid.ContextMenu.MenuItems.Cast<MenuItem>().Select(mi => mi.Text));
            // Clear keeps the array's two-byte length and zeroes it.
            grid.ContextMenu.MenuItems[1].PerformClick();
            Assert.Equal(new byte[2], ((BlobMessage)cc.MessageObject).Data);
            main.Hide();
        }

        [Fact]
        public void ByteEditorRefusesTooManyItemsAndBadValues()
        {
            Ui.TakeMessages();
            FormDataEditor editor = new FormDataEditor();
            // LoadData accepts a non-empty array and shows it as hex without leading zeros,
            // separated by spaces.
            Assert.True(editor.LoadData(new byte[] { 0x0A, 0xFF, 3 }));
            TextBox text = Ui.Field<TextBox>(editor, "tbUserDataBytes");
            Assert.Equal("A FF 3", text.Text);

            text.Text = "1 2 3 4";
            Ui.Click(editor, "btnAccept");
            // Four items are refused for a three-byte array, and dataNew keeps its old bytes.
            Assert.Contains(Ui.TakeMessages(), m => m.Contains("There Are More Data Items Than The Defined Length") && m.Contains("Data Items = 4"));
            Assert.Equal(new byte[] { 0x0A, 0xFF, 3 }, editor.dataNew);

            text.Text = "1 2 100";
            Ui.Click(editor, "btnAccept");
            // "100" is hex 256, too big for a byte; the message counts items from 1.
            Assert.Contains(Ui.TakeMessages(), m => m.Contains("100 Is Not A Valid Value (Data Item #3)"));
            Assert.Equal(new byte[] { 0x0A, 0xFF, 3 }, editor.dataNew);

            // Fewer items replace only the leading bytes.
            text.Text = "7";
            Ui.Click(editor, "btnAccept");
            Assert.Equal(new byte[] { 7, 0xFF, 3 }, editor.dataNew);

            // Delimiters may be repeated.
            text.Text = "1,  2, 3";
            Ui.Click(editor, "btnAccept");
            Assert.Equal(new byte[] { 1, 2, 3 }, editor.dataNew);

            // Empty and null arrays are both refused, each with one message, hence the count of
            // two.
            Assert.False(new FormDataEditor().LoadData(new byte[0]));
            Assert.False(new FormDataEditor().LoadData(null));
            Assert.Equal(2, Ui.TakeMessages().Count);
        }

        [Fact]
        public void HelpShowsTheMessageDescription()
        {
            string name;
            Device device;
            FormMain main = OpenWithDevice(out name, out device);
            Select(main, "CAP_SYS", "SYS_OSAL_NV_WRITE");
            Ui.TakeMessages();

            // Called with a null sender, the handler shows the description of the message selected
            // in the tree.
            Ui.Field<MsgListManager>(main, "msgListManager").ContextMenuHelp_OnClick(null, EventArgs.Empty);

            Assert.Contains(Ui.TakeMessages(), m => m.Contains("SYS_OSAL_NV_WRITE:\n    Writes bytes of an NV item"));
            main.Hide();
        }

        [Fact]
        public void SendWritesTheRequestAndTheAnswerInTheDeviceLog()
        {
            string name;
            Device device;
            FormMain main = OpenWithDevice(out name, out device);
            CustomClass cc = Select(main, "CAP_SYS", "SYS_OSAL_NV_READ");
            // The log line below shows Id=0x83, so this text is read in hex here.
            Property(cc, "Id").SetValue(cc, "83");

            // The toolbar Send handler is called directly with args naming the Send button.
            Ui.Call(main, "ToolBar1_ButtonClick", main.ToolBar1, new ToolBarButtonClickEventArgs(Ui.Field<ToolBarButton>(main, "SendMsgBtn")));

            FormLog log = Log(main, name);
            // The wait lasts until the device's response is logged. Requests are logged in red and
            // responses in blue.
            Assert.True(Ui.Pump(() => log.LogTB.Text.Contains("RX: SYS_OSAL_NV_READ_SRSP")));
            Assert.Equal(Color.Red, ColorOf(log, "TX: SYS_OSAL_NV_READ Id=0x83, Offset=0x0"));
            Assert.Equal(Color.Blue, ColorOf(log, "RX: SYS_OSAL_NV_READ_SRSP Status=SUCCESS, Value=[00 00]"));
            main.Hide();
        }

        [Fact]
        public void LogWindowTurnsOffClearsAndSaves()
        {
            string name;
            Device device;
            FormMain main = OpenWithDevice(out name, out device);
            FormLog log = Log(main, name);

            // While the log is disabled, writes are dropped and the toolbar button reads "Log
            // Disabled".
            log.MI_LOG_DISABLED.PerformClick();
            log.WriteMessageToLog("while off", Color.Black);
            Assert.Equal("Log Disabled", log.OnOffBtn.Text);
            log.MI_LOG_ENABLED.PerformClick();
            log.WriteMessageToLog("while on", Color.Black);
            Assert.DoesNotContain("while off", log.LogTB.Text);
            Assert.Contains("while on", log.LogTB.Text);

            // Text the user selected keeps its color, and the new line gets its own.
            log.LogTB.Select(log.LogTB.Find("while on"), 5);
            log.WriteMessageToLog("in red", Color.Red);
            Assert.Equal(Color.Red, ColorOf(log, "in red"));
            Assert.Equal(Color.Black, ColorOf(log, "while on"));

            Font font = new Font("Courier New", 12);
            // The font dialog is answered with a 12-point font.
            Ui.OnCommonDialog<FontDialog>(dialog => dialog.Font = font);
            log.MI_LOG_FONT.PerformClick();
            Assert.Equal(12, log.LogTB.Font.Size);

            string file = Path.Combine(Ui.Folder, "saved-log.txt");
            File.Delete(file);
            Ui.OnFileDialog(file);
            // The toolbar Save button asks for a file through the queued dialog and writes the log
            // text to it.
            Ui.Call(log, "ToolBar1_ButtonClick", log.ToolBar1, new ToolBarButtonClickEventArgs(log.SaveBtn));
            Assert.Contains("while on", File.ReadAllText(file));

            Ui.Call(log, "ToolBar1_ButtonClick", log.ToolBar1, new ToolBarButtonClickEventArgs(log.ClearBtn));
            Assert.DoesNotContain("while on", log.LogTB.Text);
            // Clear leaves a fresh header that starts with "Start Time: ".
            Assert.StartsWith("Start Time: ", log.LogTB.Text);
            main.Hide();
        }

        [Fact]
        public void FileAndViewMenusSaveAndClearTheLogs()
        {
            string first, second;
            FormMain main = OpenWithTwoDevices(out first, out second);
            Log(main, first).WriteMessageToLog("first text", Color.Black);
            Log(main, second).WriteMessageToLog("second text", Color.Black);

            string active = Path.Combine(Ui.Folder, "active-log.txt");
            string[] all = { Path.Combine(Ui.Folder, "all-1.txt"), Path.Combine(Ui.Folder, "all-2.txt") };
            foreach (string file in all.Concat(new[] { active }))
                File.Delete(file);
            Ui.OnFileDialog(active);
            // Save writes only the active log, which after the scan belongs to the second device.
            Ui.Click(main, "MI_FILE_SAVE");
            Assert.Contains("second text", File.ReadAllText(active));

            // Save All asks for one file per log. The order of the dialogs is not fixed, so both
            // files are checked together.
            Ui.OnFileDialog(all[0]);
            Ui.OnFileDialog(all[1]);
            Ui.Click(main, "MI_FILE_SAVEALL");
            Assert.Contains("first text", File.ReadAllText(all[0]) + File.ReadAllText(all[1]));
            Assert.Contains("second text", File.ReadAllText(all[0]) + File.ReadAllText(all[1]));

            // Clear empties only the active log; Clear All empties every log.
            Ui.Click(main, "MI_VIEW_CLEAR");
            Assert.DoesNotContain("second text", Log(main, second).LogTB.Text);
            Assert.Contains("first text", Log(main, first).LogTB.Text);
            Ui.Click(main, "MI_VIEW_CLEARALL");
            Assert.DoesNotContain("first text", Log(main, first).LogTB.Text);
            main.Hide();
        }
        [Flags]
        public enum Groups : ushort { None = 0, Sys = 1, Util = 2, Af = 4 }

        public class FlagsMessage
        {
            public Groups Enabled;
        }

        /// <summary>
        /// Stands in for both the service provider and the editor service; GetService returns this
        /// object for any type.
        /// </summary>
        private class EditorService : IServiceProvider, IWindowsFormsEditorService
        {
            public object GetService(Type serviceType) { return this; }
            public void CloseDropDown() { }
            public DialogResult ShowDialog(Form dialog) { return DialogResult.Cancel; }

            /// <summary>
            /// The drop-down list holds every non-zero flag and has the starting value Sys checked;
            /// Util and Af are then checked as a user would.
            /// </summary>
            public void DropDownControl(Control control)
            {
                CheckedListBox list = (CheckedListBox)control;
                Assert.Equal(new object[] { Groups.Sys, Groups.Util, Groups.Af }, list.Items.Cast<object>());
                Assert.Equal(new object[] { Groups.Sys }, list.CheckedItems.Cast<object>());
                list.SetItemChecked(1, true);
                list.SetItemChecked(2, true);
            }
        }

        [Fact]
        public void FlagsFieldsAreEditedAsACheckedList()
        {
            CustomClass cc = new CustomClass(new FlagsMessage(), new XmlDocument().ChildNodes, new XmlDocument().ChildNodes);
            PropertyDescriptor enabled = Property(cc, "Enabled");
            // A flags enum field gets FlagEnumUIEditor, which edits in a drop-down.
            UITypeEditor editor = (UITypeEditor)enabled.GetEditor(typeof(UITypeEditor));
            Assert.IsType<FlagEnumUIEditor>(editor);
            Assert.Equal(UITypeEditorEditStyle.DropDown, editor.GetEditStyle(null));

            // EditValue calls DropDownControl and returns the checked flags combined.
            object value = editor.EditValue(null, new EditorService(), Groups.Sys);
            enabled.SetValue(cc, value);

            Assert.Equal(Groups.Sys | Groups.Util | Groups.Af, ((FlagsMessage)cc.MessageObject).Enabled);
        }
    }
}
