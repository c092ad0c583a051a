/*
 * Tests the settings dialog: the serial port and socket lists, enabling, disabling and editing
 * their connection settings, the script folders and editor path, and what Apply, OK and Cancel
 * save. NewSettings builds a FormSettings, gives it a fixed port list through SetSysComs and calls
 * GetEnabledConnections once before returning. Most checks go through GetEnabledConnections, which
 * turns each row's setting texts into PortSettings, leaves out disabled rows, and returns nothing
 * for a list whose auto-scan box is cleared. The last test reads the registry values and
 * GlobalConfig.xml written on Apply and OK, then opens a fresh FormSettings to see what a later
 * start shows.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using EVTARIX.ZPortLib;
using EVTARIX.ZTool;
using Microsoft.Win32;
using Xunit;

namespace ZTool.Tests
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            Ui.Reset();
        }

        private static FormSettings NewSettings(params string[] ports)
        {
            FormSettings fs = new FormSettings();
            fs.SetSysComs(ports);
            fs.GetEnabledConnections();
            return fs;
        }

        private static ListView List(FormSettings fs, string name)
        {
            return Ui.Field<ListView>(fs, name);
        }

        private static void Select(ListView list, string name)
        {
            // A ListView has a selection only once its window exists.
            Assert.NotEqual(IntPtr.Zero, list.Handle);
            // Single throws when the name is missing or listed twice.
            list.Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;
        }

        private static string[] Names(PortSettings[] conns)
        {
            return conns.Select(c => c.Name).ToArray();
        }

        [Fact]
        public void SettingsOpensOnScriptsAndListsThePortsAndSavedSockets()
        {
            FormSettings saved = NewSettings();
            Ui.OnDialog<FormSocketInfo>(f => { f.SocketName = "localhost:1"; f.Alias = "Saved"; }, DialogResult.OK);
            Ui.Click(saved, "btnSocketAdd");
            Ui.Click(saved, "ApplyBtn");

            // reset false skips Ui.Reset in Open, so the socket applied above is still there when
            // the window opens.
            FormMain main = MainFormTests.Open(false);
            string[] ports = EVTARIX.ZPortLib.Controller.Instance.COMPortList;
            int page = -1;
            string[] serialRows = null, socketRows = null;
            Ui.OnDialog<FormSettings>(f =>
            {
                page = Ui.Field<TabControl>(f, "SettingsTab").SelectedIndex;
                serialRows = List(f, "listViewSerialDevs").Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[1].Text + "|" + i.SubItems[2].Text).ToArray();
                socketRows = List(f, "listViewSocketDevs").Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[1].Text).ToArray();
            }, DialogResult.Cancel);

            Ui.Click(main, "MI_TOOLS_SETTINGS");

            Assert.Equal(0, page);
            // Each system port is expected with its own name as alias and Enabled as state; both
            // sides are sorted, so the list order doesn't matter.
            Assert.Equal(ports.Select(p => p + "|" + p + "|Enabled").OrderBy(r => r), serialRows.OrderBy(r => r));
            Assert.Equal(new[] { "localhost:1|Saved" }, socketRows);
            main.Hide();
        }

        [Fact]
        public void SerialPortsCanBeDisabledEditedAndLeftOutOfTheScan()
        {
            FormSettings fs = NewSettings("/dev/ttyA", "/dev/ttyB");
            ListView serial = List(fs, "listViewSerialDevs");
            // Rows nobody has edited give the defaults: 8 data bits, 115200 baud, no parity, one
            // stop bit, neither RTS nor DSR.
            PortSettings a = fs.GetEnabledConnections().Single(c => c.Name == "/dev/ttyA");
            Assert.True(a.IsSerial);
            Assert.Equal(PortSettings.DataBitsValue.DATABITS_8, a.DataBits);
            Assert.Equal(115200, a.BaudRate);
            Assert.Equal(PortSettings.ParityValue.PARITY_NONE, a.Parity);
            Assert.Equal(PortSettings.StopBitsValue.STOPBITS_1, a.StopBits);
            Assert.False(a.Rts || a.Dsr);

            Select(serial, "/dev/ttyA");
            Ui.Click(fs, "btnSerialDisable");
            Assert.Equal("Disabled", serial.SelectedItems[0].SubItems[2].Text);
            Assert.Equal(new[] { "/dev/ttyB" }, Names(fs.GetEnabledConnections()));
            Ui.Click(fs, "btnSerialEnable");
            Assert.Equal(2, fs.GetEnabledConnections().Length);

            // The handshake RTS/CTS is expected to set Rts and leave Dsr off.
            Ui.OnDialog<FormSerialInfo>(f =>
            {
                Assert.Equal("8", Ui.Field<ComboBox>(f, "comboBoxDataBits").Text);
                Ui.Field<TextBox>(f, "textBoxAlias").Text = "Coord";
                Ui.Field<ComboBox>(f, "comboBoxDataBits").SelectedItem = "7";
                Ui.Field<ComboBox>(f, "comboBoxRate").SelectedItem = "9600";
                Ui.Field<ComboBox>(f, "comboBoxParity").SelectedItem = "Even";
                Ui.Field<ComboBox>(f, "comboBoxHandshake").SelectedItem = "RTS/CTS";
                Ui.Field<ComboBox>(f, "comboBoxStopBits").SelectedItem = "2";
            }, DialogResult.OK);
            Ui.Call(fs, "listViewSerialDevs_DoubleClick", serial, EventArgs.Empty);
            Assert.Equal("Coord", fs.GetAliasName("/dev/ttyA"));
            a = fs.GetEnabledConnections().Single(c => c.Name == "/dev/ttyA");
            Assert.Equal(PortSettings.DataBitsValue.DATABITS_7, a.DataBits);
            Assert.Equal(9600, a.BaudRate);
            Assert.Equal(PortSettings.ParityValue.PARITY_EVEN, a.Parity);
            Assert.Equal(PortSettings.StopBitsValue.STOPBITS_2, a.StopBits);
            Assert.True(a.Rts);
            Assert.False(a.Dsr);

            // Cancel leaves the row as it was.
            Ui.OnDialog<FormSerialInfo>(f => Ui.Field<TextBox>(f, "textBoxAlias").Text = "Other", DialogResult.Cancel);
            Ui.Click(fs, "btnSerialEdit");
            Assert.Equal("Coord", fs.GetAliasName("/dev/ttyA"));

            // With no sockets added, clearing the serial auto-scan box empties the result.
            Ui.Field<CheckBox>(fs, "checkBoxComAutoScan").Checked = false;
            Assert.Empty(fs.GetEnabledConnections());
        }

        [Fact]
        public void UnknownSettingTextsFallBackToTheDefaults()
        {
            FormSettings fs = NewSettings("/dev/ttyA");
            // The setting texts are data bits, rate, parity, handshake and stop bits; unknown
            // texts fall back to defaults, so 9 gives 8 data bits, Weird gives no parity and 1.5
            // gives one stop bit, while 19200 is kept and DSR/DTR sets Dsr.
            List(fs, "listViewSerialDevs").Items[0].Tag = new FormSerialInfo.ComPortSettings("9", "19200", "Weird", "DSR/DTR", "1.5");

            PortSettings a = fs.GetEnabledConnections().Single();

            Assert.Equal(PortSettings.DataBitsValue.DATABITS_8, a.DataBits);
            Assert.Equal(19200, a.BaudRate);
            Assert.Equal(PortSettings.ParityValue.PARITY_NONE, a.Parity);
            Assert.Equal(PortSettings.StopBitsValue.STOPBITS_1, a.StopBits);
            Assert.True(a.Dsr);
            Assert.False(a.Rts);
        }

        [Fact]
        public void PortsThatDisappearLeaveTheListAndNewOnesJoinIt()
        {
            FormSettings fs = NewSettings("/dev/ttyA", "/dev/ttyB", "/dev/ttyC");
            Select(List(fs, "listViewSerialDevs"), "/dev/ttyC");
            Ui.Click(fs, "btnSerialDisable");

            // With ttyA and ttyB gone, their rows and aliases are dropped; ttyC keeps its Disabled
            // state and is left out of the scan, and the new ttyD joins enabled.
            fs.SetSysComs(new[] { "/dev/ttyC", "/dev/ttyD" });
            PortSettings[] conns = fs.GetEnabledConnections();

            Assert.Equal(new[] { "/dev/ttyD" }, Names(conns));
            Assert.Equal(new[] { "/dev/ttyC", "/dev/ttyD" }, List(fs, "listViewSerialDevs").Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Null(fs.GetAliasName("/dev/ttyA"));
        }

        [Fact]
        public void SocketsCanBeAddedEditedRemovedAndLeftOutOfTheScan()
        {
            FormSettings fs = NewSettings();
            ListView sockets = List(fs, "listViewSocketDevs");
            foreach (string name in new[] { "localhost:1", "localhost:2" })
            {
                // Each added socket gets alias Dev plus its name.
                Ui.OnDialog<FormSocketInfo>(f => { f.SocketName = name; f.Alias = "Dev" + name; }, DialogResult.OK);
                Ui.Click(fs, "btnSocketAdd");
            }
            PortSettings[] conns = fs.GetEnabledConnections();
            Assert.Equal(new[] { "localhost:1", "localhost:2" }, Names(conns));
            Assert.False(conns[0].IsSerial);

            Select(sockets, "localhost:2");
            // Double-clicking opens the dialog on the selected socket, so the dialog starts with
            // its current name; the rename and new alias replace that row.
            Ui.OnDialog<FormSocketInfo>(f =>
            {
                Assert.Equal("localhost:2", f.SocketName);
                f.SocketName = "127.0.0.1:3";
                f.Alias = "Three";
            }, DialogResult.OK);
            Ui.Call(fs, "listViewSocketDevs_DoubleClick", sockets, EventArgs.Empty);
            Assert.Equal("Three", fs.GetAliasName("127.0.0.1:3"));

            Select(sockets, "localhost:1");
            Ui.Click(fs, "btnSocketRemove");
            Assert.Equal(new[] { "127.0.0.1:3" }, Names(fs.GetEnabledConnections()));

            Ui.Field<CheckBox>(fs, "checkBoxSocketAutoScan").Checked = false;
            Assert.Empty(fs.GetEnabledConnections());
        }

        [Fact]
        public void ScriptFoldersAndTheEditorReachTheScriptWindow()
        {
            string folder = Path.Combine(Ui.Folder, "settings-scripts");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "one.zjs"), "trace('one');");
            FormSettings fs = NewSettings();
            // This is the default editor path when none has been saved.
            Assert.Equal("notepad.exe", fs.EditorPath);

            Ui.OnCommonDialog<FolderBrowserDialog>(dialog => dialog.SelectedPath = folder);
            Ui.Click(fs, "btnScriptAdd");
            Assert.Equal(new[] { folder }, fs.ScriptPaths);

            Ui.OnFileDialog("/usr/bin/env");
            Ui.Click(fs, "BrowseBtn");
            Assert.Equal("/usr/bin/env", fs.EditorPath);

            // The folders and editor path go straight into a FormScript without showing it; the
            // first folder node and its one.zjs file show they arrived.
            FormScript script = new FormScript();
            script.Initialize(new ImageList());
            script.UpdateSettings(fs.ScriptPaths, fs.EditorPath);
            TreeNode root = Ui.Field<ScriptListManager>(script, "scriptListManager").Nodes[0];
            Assert.Equal(folder, root.Nodes[0].Text);
            Assert.Equal("one.zjs", root.Nodes[0].Nodes[0].Text);

            ListBox folders = Ui.Field<ListBox>(fs, "foldersLB");
            folders.SelectedIndex = 0;
            Ui.Click(fs, "btnScriptRemove");
            Assert.Empty(fs.ScriptPaths);
        }

        [Fact]
        public void ApplyAndOkSaveWhatTheNextStartShowsAndCancelDoesNot()
        {
            FormSettings fs = NewSettings("/dev/ttyA");
            Ui.OnDialog<FormSocketInfo>(f => { f.SocketName = "localhost:7"; f.Alias = "Seven"; }, DialogResult.OK);
            Ui.Click(fs, "btnSocketAdd");
            Select(List(fs, "listViewSerialDevs"), "/dev/ttyA");
            Ui.Click(fs, "btnSerialDisable");
            List(fs, "listViewSerialDevs").Items[0].Tag = new FormSerialInfo.ComPortSettings("7", "9600", "Odd", "RTS/CTS", "2");
            Ui.Field<TextBox>(fs, "EditorTB").Text = "vi";
            Ui.Field<CheckBox>(fs, "checkBoxSocketAutoScan").Checked = false;

            Ui.Click(fs, "ApplyBtn");
            // Apply leaves DialogResult at None, unlike OK and Cancel below.
            Assert.Equal(DialogResult.None, fs.DialogResult);
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CalteZa\ZStack-Apps-1.2.0\ZTool\Settings");
            // A serial row is saved as one string joined by asterisks: name, alias, state, data
            // bits, rate, parity, handshake and stop bits, here /dev/ttyA twice, then Disabled, 7,
            // 9600, Odd, RTS/CTS and 2; a socket row is name and alias.
            Assert.Equal(new[] { "/dev/ttyA*/dev/ttyA*Disabled*7*9600*Odd*RTS/CTS*2" }, (string[])key.GetValue("ComsInfo"));
            Assert.Equal(new[] { "localhost:7*Seven" }, (string[])key.GetValue("SocketsInfo"));
            key.Close();

            // A fresh form reads back the saved editor, alias, auto-scan box, state and port
            // settings.
            FormSettings next = NewSettings("/dev/ttyA");
            Assert.Equal("vi", next.EditorPath);
            Assert.Equal("Seven", next.GetAliasName("localhost:7"));
            Assert.False(Ui.Field<CheckBox>(next, "checkBoxSocketAutoScan").Checked);
            Assert.Equal("Disabled", List(next, "listViewSerialDevs").Items[0].SubItems[2].Text);
            FormSerialInfo.ComPortSettings cps = (FormSerialInfo.ComPortSettings)List(next, "listViewSerialDevs").Items[0].Tag;
            Assert.Equal("7|9600|Odd|RTS/CTS|2", string.Join("|", cps.dataBits, cps.rate, cps.parity, cps.handshake, cps.stopBits));

            // OK also rewrites the device list of GlobalConfig.xml.
            Ui.Field<CheckBox>(next, "checkBoxSocketAutoScan").Checked = true;
            Ui.Click(next, "OKBtn");
            Assert.Equal(DialogResult.OK, next.DialogResult);
            XmlDocument doc = new XmlDocument();
            doc.Load("GlobalConfig.xml");
            // Each Device element has the alias as ID and the port name as Connection, so the
            // serial row appears as its own name and the socket as Seven.
            Assert.Equal(new[] { "/dev/ttyA=/dev/ttyA", "Seven=localhost:7" },
                         doc.SelectNodes("/GlobalConfigurations/DeviceList/Device").Cast<XmlNode>()
                            .Select(d => d["ID"].InnerText + "=" + d["Connection"].InnerText));
            Assert.Equal("10", doc.SelectSingleNode("/GlobalConfigurations/Timeout").InnerText);

            Ui.Field<TextBox>(next, "EditorTB").Text = "emacs";
            // Cancel keeps the emacs text from being saved; a new form still shows vi.
            Ui.Click(next, "CancelBtn");
            Assert.Equal(DialogResult.Cancel, next.DialogResult);
            Assert.Equal("vi", NewSettings().EditorPath);
        }
    }
}
