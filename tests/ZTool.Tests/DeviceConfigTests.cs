using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using DeviceStandIn;
using EVTARIX.ZTool;
using Xunit;

namespace ZTool.Tests
{
    public class DeviceConfigTests
    {
        /// <summary>
        /// Set only by Open. xUnit makes a new instance of the class for each test, so these fields
        /// never carry over from one test to another.
        /// </summary>
        private FormMain main;
        private FormDeviceConfig config;
        private Device device;
        private string name;

        /// <summary>
        /// A scanned stand-in of format, and the main window's configuration dialog shown for it.
        /// </summary>
        private void Open(int format)
        {
            main = DeviceTests.OpenWithDevice(out name, out device, format);
            // The dialog instance is taken from main before the menu click, so the same object the
            // menu opens can be shown again afterwards.
            config = Ui.Field<FormDeviceConfig>(main, "formDevCfg");
            // Set up before the click, because the click opens the dialog; it is answered with OK
            // without any change.
            Ui.OnDialog<FormDeviceConfig>(f => { }, DialogResult.OK);
            Ui.Click(main, "MI_TOOLS_CONFIGURATION");
            // Shown again modeless, so the test can work its controls and read its lists.
            config.Show();
        }

        private void Close()
        {
            config.Hide();
            main.Hide();
        }

        private Dictionary<ushort, byte[]> Nv
        {
            get { return Ui.Field<Dictionary<ushort, byte[]>>(device, "nvStore"); }
        }

        private ListViewEx List(bool network)
        {
            // true gives the network list, false the device list.
            return Ui.Field<ListViewEx>(config, network ? "listViewNwkCfg" : "listViewDevCfg");
        }

        private ListViewItem Row(string key)
        {
            // Searches both lists and matches on the name followed by " (", so a key never matches
            // a longer key that starts with it. Single throws when no row or more than one row
            // matches.
            return List(false).Items.Cast<ListViewItem>().Concat(List(true).Items.Cast<ListViewItem>())
                .Single(i => i.Text.StartsWith(key + " ("));
        }

        private string Value(string key)
        {
            // Sub-item 1 is the value column, holding the text the dialog shows for the key.
            return Row(key).SubItems[1].Text;
        }

        private string LogText()
        {
            // Pumping first lets queued log writes reach the text box before it is read.
            Ui.Pump(100);
            return DeviceTests.Log(main, name).LogTB.Text;
        }

        [Fact]
        public void ConfigurationListsTheScannedDevicesWithTheActiveOneSelected()
        {
            string first, second;
            // After a two-device scan the second device is the active one.
            FormMain main = DeviceTests.OpenWithTwoDevices(out first, out second);
            string[] items = null;
            object selected = null;
            Ui.OnDialog<FormDeviceConfig>(f =>
            {
                ComboBox devices = Ui.Field<ComboBox>(f, "comboBoxDevices");
                items = devices.Items.Cast<string>().ToArray();
                selected = devices.SelectedItem;
            }, DialogResult.OK);

            // The toolbar handler is called directly with event args that name the button, because
            // a ToolBarButton cannot be clicked from code.
            Ui.Call(main, "ToolBar1_ButtonClick", main.ToolBar1, new ToolBarButtonClickEventArgs(Ui.Field<ToolBarButton>(main, "ConfigurationBtn")));

            Assert.Equal(new[] { first, second }, items);
            Assert.Equal(second, selected);
            main.Hide();
        }

        [Theory]
        [InlineData(1, "SYS_GET_NV")]
        [InlineData(2, "SYS_OSAL_NV_READ")]
        public void LoadParametersReadsEveryKeyFromTheDevice(int format, string request)
        {
            Open(format);
            // 0x83 is the PANID key, as its row text below shows, and 0x81 is USERDESC.
            Nv[0x83] = new byte[] { 0x34, 0x12 };
            Nv[0x81] = System.Text.Encoding.ASCII.GetBytes("Coordinator one");
            // With no entry for 0x44 the device has nothing to return, so the
            // APS_ACK_WAIT_DURATION row shows "N/A".
            Nv.Remove(0x44);

            Ui.Click(config, "btnReload");

            // Six rows in the device list and five in the network list.
            Assert.Equal(6, List(false).Items.Count);
            Assert.Equal(5, List(true).Items.Count);
            // Row text gives the name, the id in hex and the data type.
            Assert.Equal("PANID (0x83, UINT16)", Row("PANID").Text);
            Assert.Equal("0x1234", Value("PANID"));
            Assert.Equal("Coordinator one", Value("USERDESC"));
            Assert.Equal("0x00000000", Value("CHANLIST"));
            Assert.Equal("0x0000000000000000", Value("EXTENDED_PAN_ID"));
            Assert.Equal("0x00", Value("LOGICAL_TYPE"));
            Assert.Equal("N/A", Value("APS_ACK_WAIT_DURATION"));
            Assert.Contains("TX: " + request, LogText());
            Close();
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void WriteAllSendsTheEditedValuesAndNothingWhenOneIsBad(int format)
        {
            Open(format);
            // A 16-byte description makes USERDESC 16 bytes long; writing "Hello" later pads it
            // with 11 zero bytes.
            Nv[0x81] = System.Text.Encoding.ASCII.GetBytes("Coordinator one!");
            Ui.Click(config, "btnReload");
            // The value cells are set directly, as the in-place editor would. "FFFE" has no 0x
            // prefix and is still read as hex.
            Row("POLL_RATE").SubItems[1].Text = "0x0BB8";
            Row("APS_ACK_WAIT_DURATION").SubItems[1].Text = "FFFE";
            Row("USERDESC").SubItems[1].Text = "Hello";
            Row("PANID").SubItems[1].Text = "0xBEEF";

            // The device list and the network list are written by separate buttons.
            Ui.Click(config, "btnWriteDevCfg");
            Ui.Click(config, "btnWriteNwkCfg");

            // Values are stored low byte first: 0x0BB8 becomes B8 0B.
            Assert.Equal(new byte[] { 0xB8, 0x0B }, Nv[0x35]);
            Assert.Equal(new byte[] { 0xFE, 0xFF }, Nv[0x44]);
            Assert.Equal(new byte[] { 0xEF, 0xBE }, Nv[0x83]);
            Assert.Equal(System.Text.Encoding.ASCII.GetBytes("Hello").Concat(new byte[11]), Nv[0x81]);
            // A reload shows that the written values round-trip through the device.
            Ui.Click(config, "btnReload");
            Assert.Equal("0x0BB8", Value("POLL_RATE"));
            Assert.Equal("0xBEEF", Value("PANID"));

            // Earlier messages are drained, so the check below sees only this write's messages.
            Ui.TakeMessages();
            Row("POLL_RATE").SubItems[1].Text = "0x0001";
            // 0x1FF needs nine bits, more than one byte of STARTUP_OPTION holds, so validation
            // fails.
            Row("STARTUP_OPTION").SubItems[1].Text = "0x1FF";
            Ui.Click(config, "btnWriteDevCfg");
            Assert.Contains(Ui.TakeMessages(), m => m.StartsWith("Error validating inputs") && m.Contains("Parmeter name: STARTUP_OPTION."));
            // POLL_RATE is still B8 0B although 0x0001 was valid: the whole list is refused before
            // anything is written.
            Assert.Equal(new byte[] { 0xB8, 0x0B }, Nv[0x35]);
            Close();
        }

        [Fact]
        public void ContextMenuReadsAndWritesOneOrAllParameters()
        {
            Open(2);
            Ui.Click(config, "btnReload");
            ContextMenu menu = List(false).ContextMenu;
            // The tests below use these indices: 0 Read, 1 Read All, 2 Write, 3 Write All.
            Assert.Equal(new[] { "Read", "Read All", "Write", "Write All" }, menu.MenuItems.Cast<MenuItem>().Select(mi => mi.Text));

            Nv[0x03] = new byte[] { 0x02 };
            Nv[0x87] = new byte[] { 0x01 };
            Row("STARTUP_OPTION").Selected = true;
            // Read fetches only the selected row, so LOGICAL_TYPE still shows its old 0x00 until
            // Read All.
            menu.MenuItems[0].PerformClick();
            Assert.Equal("0x02", Value("STARTUP_OPTION"));
            Assert.Equal("0x00", Value("LOGICAL_TYPE"));
            menu.MenuItems[1].PerformClick();
            Assert.Equal("0x01", Value("LOGICAL_TYPE"));

            // Write sends the value last read, loaded or validated; Write All validates both lists first.
            Nv[0x03] = new byte[] { 0x05 };
            Row("STARTUP_OPTION").Selected = true;
            menu.MenuItems[2].PerformClick();
            // The device gets back 0x02, the value last read, and not the 0x05 put there just
            // before.
            Assert.Equal(new byte[] { 0x02 }, Nv[0x03]);
            Row("LOGICAL_TYPE").SubItems[1].Text = "0x02";
            Row("PANID").SubItems[1].Text = "0x0102";
            List(true).ContextMenu.MenuItems[3].PerformClick();
            Assert.Equal(new byte[] { 0x02 }, Nv[0x87]);
            Assert.Equal(new byte[] { 0x02, 0x01 }, Nv[0x83]);

            Ui.TakeMessages();
            // With nothing selected, Read reports an error instead of reading.
            List(false).SelectedItems.Clear();
            menu.MenuItems[0].PerformClick();
            Assert.Contains(Ui.TakeMessages(), m => m.Contains("No parameter selected"));
            Close();
        }

        /// <summary>
        /// Save To File, its two dialogs answered with dev and nwk; returns the network file.
        /// </summary>
        private static XmlDocument SaveFiles(FormDeviceConfig config, string dev, string nwk)
        {
            // Old files are deleted first, so Load reads only what this save produced.
            File.Delete(dev);
            File.Delete(nwk);
            // Two file dialogs are queued in order: the device file is answered first, then the
            // network file.
            Ui.OnFileDialog(dev);
            Ui.OnFileDialog(nwk);
            Ui.Click(config, "btnSaveCfgFile");
            XmlDocument doc = new XmlDocument();
            doc.Load(nwk);
            return doc;
        }

        [Fact]
        public void SavedFilesOpenWithTheirValuesWithoutReadingTheDevice()
        {
            // Format 2 is used, as in the other single-device UI tests here.
            Open(2);
            Nv[0x83] = new byte[] { 0x22, 0x11 };
            Nv[0x03] = new byte[] { 0x07 };
            Ui.Click(config, "btnReload");
            string dev = Path.Combine(Ui.Folder, "device-config.xml");
            string nwk = Path.Combine(Ui.Folder, "network-config.xml");

            XmlDocument doc = SaveFiles(config, dev, nwk);

            Assert.Equal("NetworkSpecific", doc.DocumentElement.Name);
            XmlNode panid = doc.SelectSingleNode("/NetworkSpecific/KeyInfo[Name='PANID']");
            // The id is saved in decimal: 0x83 is 131.
            Assert.Equal("131", panid["ID"].InnerText);
            // One Value element per byte, low byte first and in decimal: 0x1122 is stored as 0x22,
            // 0x11, saved as 34 and 17.
            Assert.Equal(new[] { "34", "17" }, panid.SelectNodes("Value").Cast<XmlNode>().Select(v => v.InnerText));
            doc.Load(dev);
            Assert.Equal("DeviceSpecific", doc.DocumentElement.Name);

            // The NV entries are zeroed, so a read from the device would show zeros instead of the
            // file values.
            Nv[0x83] = new byte[] { 0, 0 };
            Nv[0x03] = new byte[] { 0 };
            string before = LogText();
            // Each Open button click takes one file dialog, so the network and device files are
            // loaded by separate clicks.
            Ui.OnFileDialog(nwk);
            Ui.Click(config, "btnOpenCfgFile");
            Ui.OnFileDialog(dev);
            Ui.Click(config, "btnOpenCfgFile");
            Assert.Equal("0x1122", Value("PANID"));
            Assert.Equal("0x07", Value("STARTUP_OPTION"));
            // An unchanged log length shows that opening the files sent no request to the device.
            Assert.Equal(before.Length, LogText().Length);
            Close();
        }

        [Fact]
        public void ValueCellsAreEditedInPlace()
        {
            Open(2);
            Nv[0x81] = System.Text.Encoding.ASCII.GetBytes("Desc");
            Ui.Click(config, "btnReload");
            ListViewEx list = List(false);
            ListViewItem row = Row("STARTUP_OPTION");
            // x is 5 pixels into the value column and y is 2 pixels inside the row, so the click
            // hits the STARTUP_OPTION value cell.
            int x = list.Columns[0].Width + 5, y = row.Bounds.Top + 2;

            // The editor opens on mouse up, so OnMouseUp is called directly and the editor appears
            // as a child control of the list.
            Ui.Call(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            TextBox box = list.Controls.OfType<TextBox>().Single();
            Assert.Equal("0x00", box.Text);
            box.Text = "0x09";
            // Enter commits the text to the cell and removes the box.
            Ui.Call(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            Assert.Equal("0x09", row.SubItems[1].Text);
            Assert.Empty(list.Controls.OfType<TextBox>());

            Ui.Call(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            box = list.Controls.OfType<TextBox>().Single();
            box.Text = "0x0A";
            // Escape drops the edit and keeps the committed 0x09.
            Ui.Call(box, "OnKeyDown", new KeyEventArgs(Keys.Escape));
            Assert.Equal("0x09", row.SubItems[1].Text);

            // The name column, and the value of an N/A row, are not editable.
            Ui.Call(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, y, 0));
            Assert.Empty(list.Controls.OfType<TextBox>());

            ListViewItem desc = Row("USERDESC");
            // USERDESC is edited with a combo box whose first item starts with the current
            // description.
            Ui.Call(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, desc.Bounds.Top + 2, 0));
            ComboBox combo = list.Controls.OfType<ComboBox>().Single();
            Assert.StartsWith("Desc", (string)combo.Items[0]);
            combo.Text = "New text";
            Ui.Call(combo, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            Assert.Equal("New text", desc.SubItems[1].Text);

            // After ClearCells, a click on the same value cell opens no editor.
            list.ClearCells();
            Ui.Call(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            Assert.Empty(list.Controls.OfType<TextBox>());
            Close();
        }

        private static object Key(string dataType, byte length = 1)
        {
            // KeyInfo is private to the dialog, so it is found and built through reflection. The
            // arguments are id 1, name "KEY", the element count and the data type.
            Type type = typeof(FormDeviceConfig).GetNestedType("KeyInfo", BindingFlags.NonPublic);
            return Activator.CreateInstance(type, (byte)1, "KEY", length, dataType);
        }

        [Theory]
        [InlineData("BYTE", "0xAB", new byte[] { 0xAB }, "0xAB")]
        [InlineData("INT16", "FFFF", new byte[] { 0xFF, 0xFF }, "0xFFFF")]
        [InlineData("UINT16", "0x1234", new byte[] { 0x34, 0x12 }, "0x1234")]
        [InlineData("UINT32", "0x12345678", new byte[] { 0x78, 0x56, 0x34, 0x12 }, "0x12345678")]
        [InlineData("UINT64", "0x0102030405060708", new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 }, "0x0102030405060708")]
        [InlineData("BYTE[]", "Hi 0x", new byte[] { 0x48, 0x69, 0x20, 0x30, 0x78 }, "Hi 0x", 5)]
        // A key of two elements keeps its four bytes; the text sets the first.
        [InlineData("UINT16", "0x1234", new byte[] { 0x34, 0x12, 0, 0 }, "0x1234", 2)]
        public void TextAndBytesConvertByDataType(string dataType, string text, byte[] bytes, string shown, byte length = 1)
        {
            object key = Key(dataType, length);
            ListViewItem row = new ListViewItem("KEY");
            row.SubItems.Add(text);
            row.Tag = key;

            // StringToData reads the key from the row's Tag and the text from sub-item 1, and
            // stores the bytes in the key's baVal.
            FormDeviceConfig.StringToData(row);

            Assert.Equal(bytes, Ui.Field<byte[]>(key, "baVal"));
            // DataToString is private and is called through reflection on a fresh dialog.
            Assert.Equal(shown, Ui.Call(new FormDeviceConfig(), "DataToString", key));
        }

        [Fact]
        public void WithoutADeviceSaveWritesEmptyFilesAndReadSaysNothingIsSelected()
        {
            FormDeviceConfig config = new FormDeviceConfig();
            // An empty device list leaves the dialog without a device.
            config.SetDevList(new FormMain.DeviceVersionInfo[0], "");

            XmlDocument doc = SaveFiles(config, Path.Combine(Ui.Folder, "no-device-config.xml"), Path.Combine(Ui.Folder, "no-network-config.xml"));

            // The saved network file holds only its root element.
            Assert.Empty(doc.DocumentElement.ChildNodes);
            Ui.TakeMessages();
            // Called directly with a null sender; with no rows there is nothing selected.
            config.ContextMenuRead_OnClick(null, EventArgs.Empty);
            Assert.Contains(Ui.TakeMessages(), m => m.Contains("No parameter selected"));
        }

        [Fact]
        public void BadTextNamesTheParameterAndAnEmptyListIsRefused()
        {
            ListViewItem row = new ListViewItem("KEY");
            row.SubItems.Add("12345");
            row.Tag = Key("UINT16");
            // A two-byte key cannot hold "12345". The exception message starts with the
            // parameter's name, which lets the caller point to the bad row.
            Exception ex = Assert.Throws<Exception>(() => FormDeviceConfig.StringToData(row));
            Assert.StartsWith("Parmeter name: KEY. ", ex.Message);

            Ui.TakeMessages();
            FormDeviceConfig config = new FormDeviceConfig();
            // An empty list is refused with a message, and no conversion is tried.
            Assert.False((bool)Ui.Call(config, "ValidateInput", new ListView()));
            Assert.Contains(Ui.TakeMessages(), m => m.Contains("Parameter list is empty"));
        }
    }
}
