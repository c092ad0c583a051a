/*
 * Tests the main window as the program opens it: its menus, toolbar and panes, the About text,
 * tiling and cascading of log windows, ending the process through File > Exit, and reading of the
 * XML configuration. Open builds and shows a FormMain and is also used by the script and settings
 * tests. The exit test starts this assembly again under mono as a child process whose Main opens
 * the window and clicks File > Exit. The config tests write a file with WriteConfig and read it
 * with XmlDataReader, which updates the static FormMain.configData that the About test's expected
 * text also reads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVTARIX.CommonLib;
using EVTARIX.ZTool;
using Xunit;

namespace ZTool.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// A main window as the program opens it: under Mono after its message.
        /// </summary>
        public static FormMain Open(bool reset = true)
        {
            // With reset false the Ui.Reset call is skipped;
            // SettingsOpensOnScriptsAndListsThePortsAndSavedSockets opens the window that way
            // right after saving a socket it then expects to see.
            if (reset)
                Ui.Reset();
            FormMain main = new FormMain();
            main.Show();
            Ui.Pump(() => Ui.Field(main, "formDevCfg") != null);
            return main;
        }

        [Fact]
        public void StartOpensTheMainWindowAfterTheMonoMessage()
        {
            Ui.TakeMessages();
            FormMain main = Open();

            Assert.Contains(Ui.TakeMessages(), m => m.Contains("Cannot Be Run Under Mono"));
            Assert.True(main.Visible);
            // Comparing whole sequences makes any added, removed, renamed or reordered entry fail,
            // not only a missing one.
            Assert.Equal(new[] { "File", "View", "Tools", "Window", "Help" },
                         main.Menu.MenuItems.Cast<MenuItem>().Select(mi => mi.Text));
            Assert.Equal(new[] { "Scan Devices", "Configuration", "Script Window", "Settings" },
                         main.MENU_TOOLS.MenuItems.Cast<MenuItem>().Select(mi => mi.Text));
            Assert.Equal(5, main.ToolBar1.Buttons.Count);
            Assert.Equal(14, main.ImageList1.Images.Count);
            Assert.True(Ui.Field<Control>(main, "msgListManager").Visible);
            Assert.Equal(DockStyle.Fill, Ui.Field<PropertyGrid>(main, "m_xZControlProperties").Dock);
            Assert.True(Ui.Field<StatusBar>(main, "MainStatusBar").Visible);
            main.Hide();
        }

        [Fact]
        public void AboutShowsProductAndVersions()
        {
            FormMain main = Open();
            string shown = null;
            Ui.OnDialog<FormAbout>(f => shown = f.Controls["info"].Text, DialogResult.OK);

            main.MI_HELP_ABOUT.PerformClick();

            // The expected text reads configData when the assertion runs, so it follows whichever
            // config file was read last; ReadTakesTheExpectedStackVersion reads ZToolConfig.xml
            // again at its end for that reason.
            Assert.Equal("ZTool\nZ-Tool v2.0.6\nZ-Stack " + FormMain.configData.cfgData.expectedStackVersion, shown);
            main.Hide();
        }

        [Fact]
        public void WindowMenuCascadesAndTilesTheLogWindows()
        {
            FormMain main = Open();
            FormLog first = new FormLog("first", "first", main);
            FormLog second = new FormLog("second", "second", main);

            // Tiling places the two log windows side by side (same Top, different Left); cascading
            // then offsets both coordinates.
            Ui.Click(main, "MI_WINDOW_TILE");
            Assert.Equal(first.Top, second.Top);
            Assert.NotEqual(first.Left, second.Left);

            Ui.Click(main, "MI_WINDOW_CASCADE");
            Assert.NotEqual(first.Top, second.Top);
            Assert.NotEqual(first.Left, second.Left);
            main.Hide();
        }

        [Fact]
        public void FileExitEndsTheProgram()
        {
            // A child process is used so that File > Exit ends that process and not the one
            // running the tests; Main there ignores the exit argument.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "ZTool.Tests.exe exit");
            psi.WorkingDirectory = Ui.Folder;
            psi.UseShellExecute = false;
            using (Process p = Process.Start(psi))
            {
                // WaitForExit returns false after 60000 ms, so a hung exit fails the test instead
                // of blocking it.
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>
        /// The program of FileExitEndsTheProgram: opens the main window and chooses File > Exit.
        /// </summary>
        public static int Main(string[] args)
        {
            // If the click returns without ending the process, Main returns 3 and the exit-code
            // check rejects it; the test passes only when the exit path ends the process with 0.
            Open().MI_FILE_EXIT.PerformClick();
            return 3;
        }

        /// <summary>
        /// Every call writes the same TestConfig.xml inside a ztool_config root, so each call
        /// replaces the previous file.
        /// </summary>
        private static string WriteConfig(string body)
        {
            string file = Path.Combine(Ui.Folder, "TestConfig.xml");
            File.WriteAllText(file, "<ztool_config>" + body + "</ztool_config>");
            return file;
        }

        [Fact]
        public void ReadTakesTheExpectedStackVersion()
        {
            // The zstack_version value is padded with spaces; the read is expected to store it
            // trimmed, as 9.8.7.
            string file = WriteConfig("<version>00.00.01</version><cfg_set><zstack_version> 9.8.7 </zstack_version></cfg_set>");

            Assert.True(new XmlDataReader().Read(file));
            Assert.Equal("9.8.7", FormMain.configData.cfgData.expectedStackVersion);
            Assert.True(new XmlDataReader().Read("ZToolConfig.xml"));
        }

        [Fact]
        public void ReadRefusesBadFiles()
        {
            Ui.TakeMessages();
            Assert.False(new XmlDataReader().Read(WriteConfig("<version>00.00.02</version><cfg_set><zstack_version>1.0</zstack_version></cfg_set>")));
            Assert.Contains(Ui.TakeMessages(), m => m.Contains("Error") && m.Contains("Expected = 00.00.01") && m.Contains("Found = 00.00.02"));

            Assert.False(new XmlDataReader().Read(WriteConfig("<cfg_set><zstack_version>1.0</zstack_version></cfg_set>")));
            Assert.Contains(Ui.TakeMessages(), m => m.Contains("Expected = 00.00.01"));

            string before = FormMain.configData.cfgData.expectedStackVersion;
            // An empty zstack_version gives a warning and a false result and leaves the earlier
            // expected version in place, as the next assertion checks against the value saved
            // before.
            Assert.False(new XmlDataReader().Read(WriteConfig("<version>00.00.01</version><cfg_set><zstack_version></zstack_version></cfg_set>")));
            Assert.Contains(Ui.TakeMessages(), m => m.Contains("Warning") && m.Contains("ZStack Version Number Not Found"));
            Assert.Equal(before, FormMain.configData.cfgData.expectedStackVersion);

            Assert.False(new XmlDataReader().Read(Path.Combine(Ui.Folder, "missing.xml")));
            Assert.Contains(Ui.TakeMessages(), m => m.Contains("Error Reading XML File"));
        }
    }
}
