using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using DeviceStandIn;

namespace ZTool.Tests
{
    /// <summary>
    /// Test helpers: closes the modal windows the code opens (message boxes are recorded, other
    /// dialogs go to the handlers a test queues), pumps the UI thread, and reaches private members.
    /// </summary>
    public static class Ui
    {
        private static readonly List<string> messages = new List<string>();
        private static readonly Queue<Func<Form, bool>> handlers = new Queue<Func<Form, bool>>();
        // Windows already answered and not yet hidden: the watcher may post one twice while the UI
        // thread is busy, and a second answer would go to the next handler's window.
        private static readonly HashSet<Form> answered = new HashSet<Form>();
        public static readonly string Folder = Path.GetDirectoryName(typeof(Ui).Assembly.Location);

        static Ui()
        {
            Environment.CurrentDirectory = Folder;
            // Mono keeps Registry.LocalMachine in files here, away from the machine's own.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            Thread watcher = new Thread(Watch);
            watcher.IsBackground = true;
            watcher.Start();
        }

        /// <summary>
        /// Texts of the message boxes closed since the last call.
        /// </summary>
        public static List<string> TakeMessages()
        {
            lock (messages)
            {
                List<string> taken = new List<string>(messages);
                messages.Clear();
                return taken;
            }
        }

        /// <summary>
        /// The next modal window that handler accepts (returns true for) is left to it.
        /// </summary>
        public static void OnDialog(Func<Form, bool> handler)
        {
            lock (handlers)
                handlers.Enqueue(handler);
        }

        /// <summary>
        /// A handler for the next modal window of type T: act fills it in, then it closes with result.
        /// </summary>
        public static void OnDialog<T>(Action<T> act, DialogResult result) where T : Form
        {
            OnDialog(f =>
            {
                if (!(f is T))
                    return false;
                act((T)f);
                f.DialogResult = result;
                return true;
            });
        }

        /// <summary>
        /// The next common dialog of type T (a font or folder dialog): act fills it in, then it
        /// closes with OK.
        /// </summary>
        public static void OnCommonDialog<T>(Action<T> act) where T : CommonDialog
        {
            OnDialog(f =>
            {
                T dialog = Field(f, "owner") as T;
                if (dialog == null)
                    return false;
                act(dialog);
                f.DialogResult = DialogResult.OK;
                return true;
            });
        }

        /// <summary>
        /// Answers the next file dialog with path.
        /// </summary>
        public static void OnFileDialog(string path)
        {
            OnDialog(f =>
            {
                FileDialog owner = Field(f, "owner") as FileDialog;
                if (owner == null)
                    return false;
                ((ComboBox)Field(owner, "fileNameComboBox")).Text = path;
                ((Button)Field(owner, "openSaveButton")).PerformClick();
                return true;
            });
        }

        public static bool Pump(Func<bool> until, int timeoutMs = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!until())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static void Pump(int ms)
        {
            Pump(() => false, ms);
        }

        public static object Field(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo fi = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (fi != null)
                    return fi.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        public static T Field<T>(object o, string name)
        {
            return (T)Field(o, name);
        }

        public static object Call(object o, string name, params object[] args)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                if (mi != null)
                {
                    try
                    {
                        return mi.Invoke(o, args);
                    }
                    catch (TargetInvocationException ex)
                    {
                        throw ex.InnerException;
                    }
                }
            }
            throw new MissingMethodException(o.GetType().Name, name);
        }

        /// <summary>
        /// Clicks a private button or menu item of form, also while the form is hidden.
        /// </summary>
        public static void Click(object form, string name)
        {
            object control = Field(form, name);
            if (control is MenuItem)
                ((MenuItem)control).PerformClick();
            else
                Call(control, "OnClick", EventArgs.Empty);
        }

        /// <summary>
        /// Forgets the handlers and messages of earlier tests, and removes the program's saved
        /// settings, so a new FormSettings starts from its defaults.
        /// </summary>
        public static void Reset()
        {
            lock (handlers)
                handlers.Clear();
            TakeMessages();
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\CalteZa\ZStack-Apps-1.2.0\ZTool", false);
        }

        /// <summary>
        /// Starts a device stand-in on a free port and returns its "localhost:port" name.
        /// </summary>
        public static string StartDevice(out Device device, int format = 2, string stack = "2.5.1")
        {
            device = new Device(format, stack, 0x00124B0001020304, "COORDINATOR", Folder);
            return "localhost:" + device.Start(0);
        }

        private static void Watch()
        {
            Dictionary<Form, DateTime> seen = new Dictionary<Form, DateTime>();
            while (true)
            {
                Thread.Sleep(50);
                Form[] forms;
                try
                {
                    forms = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    continue;
                }
                foreach (Form f in forms)
                {
                    if (f.Modal && f.Visible && !f.IsDisposed)
                    {
                        if (!seen.ContainsKey(f))
                            seen[f] = DateTime.Now;
                        // A window that no handler takes is closed after a while, so that a failed
                        // test does not hang the run.
                        bool stale = DateTime.Now - seen[f] > TimeSpan.FromSeconds(10);
                        try
                        {
                            f.BeginInvoke(new Action(() => Handle(f, stale)));
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        seen.Remove(f);
                    }
                }
            }
        }

        private static void Handle(Form f, bool stale)
        {
            if (!f.Visible || f.IsDisposed)
                return;
            if (answered.Contains(f))
            {
                if (stale)
                    f.DialogResult = DialogResult.Cancel;
                return;
            }
            if (f.GetType().Name == "MessageBoxForm")
            {
                lock (messages)
                    messages.Add(f.Text + ": " + Field(f, "msgbox_text"));
                f.DialogResult = DialogResult.OK;
                Answered(f);
                return;
            }
            lock (handlers)
            {
                if (handlers.Count > 0 && handlers.Peek()(f))
                {
                    handlers.Dequeue();
                    Answered(f);
                }
                else if (stale)
                    f.DialogResult = DialogResult.Cancel;
            }
        }

        private static void Answered(Form f)
        {
            EventHandler hidden = null;
            hidden = (s, e) =>
            {
                if (!f.Visible)
                {
                    answered.Remove(f);
                    f.VisibleChanged -= hidden;
                }
            };
            answered.Add(f);
            f.VisibleChanged += hidden;
        }
    }
}
