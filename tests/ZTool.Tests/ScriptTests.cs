/*
 * Tests the script window: the tree of script folders, running scripts and the colored status
 * lines they write to the output box, pausing, aborting, clearing, closing, and opening a script
 * in an external editor. Each test gets a fresh folder; Script writes files into it, Open builds a
 * FormScript over it and returns its tree, and Select picks a file node by its path. Shows waits
 * for text in the DebugTB output box and ColorOf reads the color of that text. Some steps invoke
 * handlers by name, such as ToolBar1_ButtonClick and RefreshScripts, rather than clicking.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DeviceStandIn;
using EVTARIX.ZTool;
using Xunit;

namespace ZTool.Tests
{
    public class ScriptTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, and the GUID in N format makes each instance's
        /// folder distinct, so tests never see each other's scripts.
        /// </summary>
        private readonly string folder = Path.Combine(Ui.Folder, "scripts-" + Guid.NewGuid().ToString("N"));
        private FormScript form;

        public ScriptTests()
        {
            Ui.Reset();
            // Directory.CreateDirectory also creates the missing test folder above sub.
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
        }

        private string Script(string name, string text)
        {
            string file = Path.Combine(folder, name);
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// The script window over the test's folder, shown as Tools > Script Window shows it.
        /// </summary>
        private ScriptListManager Open(string editor = "")
        {
            // This runs before the FormScript exists, so a config file is in place for any script
            // run; FailuresShowTheErrorInRed overwrites it to provoke a config error.
            new FormSettings();     // writes GlobalConfig.xml
            form = new FormScript();
            form.Initialize(new ImageList());
            form.UpdateSettings(new[] { folder }, editor);
            form.Show();
            return Ui.Field<ScriptListManager>(form, "scriptListManager");
        }

        private void Select(ScriptListManager tree, string file)
        {
            // Below the root node and the first folder node, file nodes carry their full path in
            // Tag while folder nodes have a null Tag; Single throws unless exactly one node
            // matches, so files in sub can't be picked here.
            TreeNode node = tree.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Single(n => (string)n.Tag == file);
            tree.SelectedNode = node;
            Ui.Pump(50);
        }

        private RichTextBox Output
        {
            get { return Ui.Field<RichTextBox>(form, "DebugTB"); }
        }

        private bool Shows(string text, int timeoutMs = 10000)
        {
            return Ui.Pump(() => Output.Text.Contains(text), timeoutMs);
        }

        private Color ColorOf(string text)
        {
            // Only the first occurrence of the text is checked.
            int at = Output.Find(text);
            Output.Select(at, text.Length);
            return Output.SelectionColor;
        }

        private void ClickToolbar(string button)
        {
            // The event args carry the named button, as a real click on that button would pass
            // them.
            Ui.Call(form, "ToolBar1_ButtonClick", form.ToolBar1, new ToolBarButtonClickEventArgs(Ui.Field<ToolBarButton>(form, button)));
        }

        [Fact]
        public void ScriptTreeListsFoldersRefreshesAndLoadsAFile()
        {
            // notes.txt is left out of the tree, since only .zjs files are expected, and two.zjs
            // appears under the untagged sub folder node.
            Script("one.zjs", "");
            Script("notes.txt", "");
            File.WriteAllText(Path.Combine(folder, "sub", "two.zjs"), "");
            ScriptListManager tree = Open();

            TreeNode top = tree.Nodes[0].Nodes[0];
            Assert.Equal("Z-Scripts", tree.Nodes[0].Text);
            Assert.Equal(folder, top.Text);
            Assert.Equal(new[] { "one.zjs" }, top.Nodes.Cast<TreeNode>().Where(n => n.Tag != null).Select(n => n.Text));
            Assert.Equal("two.zjs", top.Nodes.Cast<TreeNode>().Single(n => n.Tag == null).Nodes[0].Text);

            // A file added after opening shows up only once RefreshScripts has run.
            Script("three.zjs", "");
            Ui.Call(tree, "RefreshScripts", null, EventArgs.Empty);
            Assert.Contains("three.zjs", tree.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));

            string loaded = Path.Combine(Ui.Folder, "loaded.zjs");
            File.WriteAllText(loaded, "");
            Ui.OnFileDialog(loaded);
            Ui.Call(form, "menuItemLoad_Click", null, EventArgs.Empty);
            // A file loaded from the menu gets its own top-level node after the Z-Scripts root.
            Assert.Equal(loaded, tree.Nodes.Cast<TreeNode>().Last().Tag);
            form.Close();
        }

        [Fact]
        public void RunShowsTracesDeviceMessagesAndCompletion()
        {
            FormMain main = MainFormTests.Open();
            Device device;
            string name = Ui.StartDevice(out device);
            // The device is added as a socket aliased Coord, saved with OK and scanned, so the
            // script's send to Coord reaches it.
            DeviceTests.AddSocket(main, name, "Coord");
            Ui.Click(DeviceTests.Settings(main), "OKBtn");
            DeviceTests.Scan(main);
            string file = Script("run.zjs",
                "trace('reading');\n" +
                "var r = send('Coord', 'SYS_OSAL_NV_READ', { Id: 0x83, Offset: 0 });\n" +
                "trace(r.Status + ' ' + r.Value);\n");
            ScriptListManager tree = Open();
            Select(tree, file);

            ClickToolbar("RunBtn");

            Assert.True(Shows("*** SCRIPT COMPLETE ***"));
            Assert.Contains("*** SCRIPT STARTED : " + file, Output.Text);
            // Output keeps the order of events: the first trace, the TX and RX lines prefixed with
            // the device name, then the second trace, where the two-byte Value [00 00] becomes 0,0
            // once joined into a string.
            Assert.Contains("reading\n" + name + " TX: SYS_OSAL_NV_READ Id=0x83, Offset=0x0\n" + name + " RX: SYS_OSAL_NV_READ_SRSP Status=SUCCESS, Value=[00 00]\nSUCCESS 0,0\n", Output.Text);
            Assert.Equal(Color.Green, ColorOf("*** SCRIPT COMPLETE ***"));
            Assert.Equal("Ready", form.StatusBarPanelState.Text);
            main.Hide();
            form.Close();
        }

        [Fact]
        public void FailuresShowTheErrorInRed()
        {
            string thrower = Script("throw.zjs", "throw new Error('broken script');");
            string unknown = Script("unknown.zjs", "send('Nowhere', 'SYS_PING', {});");
            string missing = Path.Combine(folder, "gone.zjs");
            ScriptListManager tree = Open();

            Select(tree, thrower);
            form.MI_SCRIPT_CONTROL_RUN.PerformClick();
            Assert.True(Shows("*** SCRIPT ERROR ***"));
            Assert.Contains("broken script", Output.Text);
            Assert.Equal(Color.Red, ColorOf("*** SCRIPT ERROR ***"));

            Select(tree, unknown);
            Ui.Call(tree, "OnDoubleClick", EventArgs.Empty);
            Assert.True(Shows("*** SEND FAILED ***"));
            Assert.Contains("Unknown device: Nowhere", Output.Text);

            // The file must exist for RefreshScripts to list it and for Select to find it; it is
            // deleted only after selection, so the run finds no file.
            Script("gone.zjs", "");
            Ui.Call(tree, "RefreshScripts", null, EventArgs.Empty);
            Select(tree, missing);
            File.Delete(missing);
            Ui.Call(tree, "ContextMenu_OnRun", null, EventArgs.Empty);
            Assert.True(Shows("*** SCRIPT FILE NOT FOUND ***"));

            // GlobalConfig.xml is written to the working directory; an empty root there makes the
            // next run report a config error.
            File.WriteAllText("GlobalConfig.xml", "<GlobalConfigurations />");
            Select(tree, thrower);
            ClickToolbar("RunBtn");
            Assert.True(Shows("*** CONFIG FILE ERROR ***"));
            form.Close();
        }

        [Fact]
        public void PauseWaitsForResume()
        {
            string file = Script("pause.zjs", "trace('before'); pause(); trace('after');");
            ScriptListManager tree = Open();
            Select(tree, file);

            ClickToolbar("RunBtn");
            Assert.True(Shows("*** PAUSE TRIGGERED BY SCRIPT.  CLICK RESUME TO CONTINUE. ***"));
            Assert.Equal("Resume", form.RunBtn.Text);
            Assert.Equal("Resume", form.MI_SCRIPT_CONTROL_RUN.Text);
            // The extra wait gives a running script time to print after; its absence shows the
            // pause holds.
            Ui.Pump(200);
            Assert.DoesNotContain("after", Output.Text);

            ClickToolbar("RunBtn");
            Assert.True(Shows("*** SCRIPT COMPLETE ***"));
            Assert.Contains("before\n", Output.Text);
            Assert.Contains("after\n", Output.Text);
            // The Run label includes its trailing spaces, so the exact padded text is compared.
            Assert.Equal("Run        ", form.RunBtn.Text);
            form.Close();
        }

        [Fact]
        public void AbortAndClosingStopTheScriptAndClearEmptiesTheOutput()
        {
            // The endless loop ends only through abort or closing the window.
            string file = Script("loop.zjs", "trace('looping'); while (true) { }");
            ScriptListManager tree = Open();
            Select(tree, file);

            ClickToolbar("RunBtn");
            Assert.True(Shows("looping"));
            Assert.True(form.AbortBtn.Enabled);
            ClickToolbar("AbortBtn");
            Assert.Contains("*** USER ABORTED ***", Output.Text);
            Thread script = Ui.Field<Thread>(form, "f_xThreadScript");
            // Join returning true shows the script thread itself ended within 5 seconds, not just
            // that the message appeared.
            Assert.True(script.Join(5000));
            Assert.Equal("Ready", form.StatusBarPanelState.Text);

            form.MI_SCRIPT_CONTROL_CLEAR.PerformClick();
            Assert.Equal("", Output.Text);

            form.MI_SCRIPT_CONTROL_RUN.PerformClick();
            Assert.True(Shows("looping"));
            script = Ui.Field<Thread>(form, "f_xThreadScript");
            form.MI_SCRIPT_FILE_CLOSE.PerformClick();
            Assert.True(script.Join(5000));
        }

        [Fact]
        public void EditStartsTheEditorWithTheScript()
        {
            // The space in the name checks that the path reaches the editor as one argument: the
            // shell script writes only $1, so a split path would leave just the part before the
            // space and the comparison would fail.
            string file = Script("edit me.zjs", "");
            string editor = Path.Combine(Ui.Folder, "editor.sh");
            string edited = Path.Combine(Ui.Folder, "edited.txt");
            // Removing an earlier edited.txt means the existence check passes only on this run's
            // write.
            File.Delete(edited);
            File.WriteAllText(editor, "#!/bin/sh\necho \"$1\" > \"" + edited + "\"\n");
            // Waiting for chmod ensures the script is executable before the editor path is set.
            Process.Start("chmod", "+x \"" + editor + "\"").WaitForExit();
            ScriptListManager tree = Open(editor);
            Select(tree, file);

            tree.ContextMenu_OnEditScript(null, EventArgs.Empty);
            Assert.True(Ui.Pump(() => File.Exists(edited) && File.ReadAllText(edited).Trim() == file));

            form.UpdateSettings(new[] { folder }, Path.Combine(Ui.Folder, "no-such-editor"));
            Select(tree, file);
            Ui.TakeMessages();
            tree.ContextMenu_OnEditScript(null, EventArgs.Empty);
            Assert.Contains(Ui.TakeMessages(), m => m.Contains("Invalid script editor pathname."));
            form.Close();
        }
    }
}
