/*
 * Keeps one FormLog window per ZPort, keyed by port name in two parallel ListDictionaries. AddLog
 * creates the window, subscribes trace and error handlers on the port, and stores the trace
 * delegate in the form's Tag so Remove can unsubscribe it before closing the form. Trace output is
 * written red for TX messages and blue otherwise. Error events are logged only when they carry a
 * "Warning: " prefix. When a window gets focus, OnLogSelectedHandler is raised with the port found
 * under the form's Name.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Drawing;
using EVTARIX.ZPortLib;

namespace EVTARIX.ZTool
{
	/// <summary>
	/// Manages creating and destroying logging windows.  Creates and manages one logging
	/// window for every ZPort.
	/// </summary>
	public class LogManager
	{
        /// <summary>
        /// Values are distinct powers of two, so groups can be combined as bit flags, for example
        /// MAC | AF = 5.
        /// </summary>
        public enum COMMAND_GROUP : int { MAC = 1, NWK = 2, AF = 4, ZDO = 8, USERTEST = 16, SEQUENCER = 32 }

        public delegate void LogSelectedEventHandler(ZPort zp);
		public event LogSelectedEventHandler OnLogSelectedHandler;

		/// <summary>
		/// Both dictionaries use the port name as key; Remove deletes from both so they stay in
		/// step.
		/// </summary>
		protected ListDictionary logColl = new ListDictionary();
		protected ListDictionary zpColl = new ListDictionary();

        private const string ZPI_VER = "1.0.1.0"; 

        public LogManager()
		{
		}

		public void SelectLog(string logName)
		{
			if (Contains(logName))
			{
				((FormLog)logColl[logName]).BringToFront();
			}
		}

		public void Remove(string logName)
		{
			if(Contains(logName))
			{
                ((ZPort)zpColl[logName]).RemoveOnTrace((ZPort.TraceEventHandler)((FormLog)logColl[logName]).Tag);
                ((FormLog)logColl[logName]).Close();
                zpColl.Remove(logName);
				logColl.Remove(logName);
			}
		}

		public void SaveLog(string logName)
		{
			if (Contains(logName))
			{
                ((FormLog)logColl[logName]).SaveLogFile();
			}
		}

		public void SaveAllLogs()
		{
			foreach (FormLog fl in logColl.Values)
			{
                fl.SaveLogFile();
			}
		}

		public void ClearLog(string logName)
		{
			if (Contains(logName))
			{
                ((FormLog)logColl[logName]).ClearLogFile();
			}
		}

		public void ClearAllLogs()
		{
			foreach(FormLog fl in logColl.Values)
			{
                fl.ClearLogFile();
			}
		}

		public void AddLog(string logTitle, ZPort zp, Form parent)
		{
			FormLog log = new FormLog(zp.Name, logTitle, parent);
			log.Enter += new EventHandler(fl_Enter);
			ZPort.TraceEventHandler traceHandler = new ZPort.TraceEventHandler(this.WriteTraceMessage);
            zp.AddOnTrace(traceHandler);
            ZPort.ErrorEventHandler errorHandler = new ZPort.ErrorEventHandler(this.WriteErrorMessage);
            zp.AddOnError(errorHandler);
            // The exact delegate instance is kept so Remove can pass it back to RemoveOnTrace.
            log.Tag = traceHandler;
            // ListDictionary.Add throws on a duplicate key, so each port name can hold only one
            // log.
            logColl.Add(zp.Name, log);
			zpColl.Add(zp.Name, zp);
		}

        public void DisplayWarning(string zportName)
        {
            // Warns when the port reports no version, or when its version does not contain the
            // expected one as a substring; an expected "2.5" matches an actual "2.5.1".
            if (((ZPort)zpColl[zportName]).StackVersion.Length == 0 ||
                ((ZPort)zpColl[zportName]).StackVersion.IndexOf(FormMain.configData.cfgData.expectedStackVersion) == -1)
            {
                ((FormLog)logColl[zportName]).WriteMessageToLog("\n*** WARNING ***", Color.Red);
                string message = "    Expected Z-Stack version (" + FormMain.configData.cfgData.expectedStackVersion + ") does not match with actual Z-Stack version";
                // The actual version is appended only when one was reported.
                if (((ZPort)zpColl[zportName]).StackVersion.Length > 0)
                    message += " (" + ((ZPort)zpColl[zportName]).StackVersion + ")";
                message += ".  Z-Tool may not work properly.";
                ((FormLog)logColl[zportName]).WriteMessageToLog(message, Color.Red);
            }
        }

        private void WriteErrorMessage(ZPort sender, ErrorEventArgs arg)
        {
            if (logColl.Contains(sender.Name))
            {
                // Handle warning
                if (arg.ErrorMessage.StartsWith("Warning: "))
                    ((FormLog)logColl[sender.Name]).WriteMessageToLog("\n*** WARNING ***\n    " + arg.ErrorMessage.Substring("Warning: ".Length), Color.MediumVioletRed);
            }
        }

        private void WriteTraceMessage(ZPort sender, ZPort.MESSAGE_TYPE type, string traceMsgHtml, string traceMsgTxt)
        {
            if (logColl.Contains(sender.Name))
            {
                if (type == ZPort.MESSAGE_TYPE.TX)
                    ((FormLog)logColl[sender.Name]).WriteMessageToLog(traceMsgTxt, Color.Red);
                else
                    ((FormLog)logColl[sender.Name]).WriteMessageToLog(traceMsgTxt, Color.Blue);
            }
        }

		public bool Contains(string logName)
		{
			return logColl.Contains(logName);
		}

		/// <summary>
		/// Enter fires when the log window receives focus.
		/// </summary>
		private void fl_Enter(object sender, EventArgs e)
		{
			if (OnLogSelectedHandler != null)
			{
				// log name is the same as zpi name
				OnLogSelectedHandler((ZPort)zpColl[((FormLog)sender).Name]);
			}
		}
	}
}
