// Stand-in for the maker's TI.ZScript script engine, which is not available: it hands the script
// to Jint, a JavaScript interpreter, with the functions trace, pause and send.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using EVTARIX.ZPI;
using EVTARIX.ZPortLib;
using Jint;
using Jint.Native;
using Jint.Runtime;

namespace TI.ZScript
{
    public class ZScript : IDisposable
    {
        public enum TEST_RESULT
        {
            ZSCRIPT_SUCCESS,
            SCRIPT_FILE_NOT_FOUND,
            CONFIG_FILE_ERROR,
            SCRIPT_ERROR,
            SEND_FAILED,
            SCRIPT_TERMINATED,
        }

        public delegate void ScriptPausedEventHandler();
        public delegate void TraceMessageEventHandler(string traceMsg);
        public delegate void TransferMessageEventHandler(string transferMsgHtml, string transferMsgTxt);

        public event ScriptPausedEventHandler OnScriptPaused;
        public event TraceMessageEventHandler OnTraceMessage;
        public event TransferMessageEventHandler OnTransferMessage;

        private CancellationTokenSource cancel = new CancellationTokenSource();
        private ManualResetEvent resumeEvent = new ManualResetEvent(false);
        private bool isPaused;
        private string errorMessage = "";
        private uint timeoutMs;
        private XmlNodeList deviceList;
        private Engine engine;

        /// <summary>
        /// Why the last run failed.
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
        }

        public bool IsPaused
        {
            get { return isPaused; }
        }

        /// <summary>
        /// Runs scriptFile as JavaScript with the Timeout and DeviceList of globalConfigFile. The two
        /// flags are not used by this stand-in.
        /// </summary>
        public TEST_RESULT Run(string scriptFile, string globalConfigFile, bool flag1, bool flag2)
        {
            errorMessage = "";
            cancel = new CancellationTokenSource();
            if (!File.Exists(scriptFile))
            {
                errorMessage = "Script file not found: " + scriptFile;
                return TEST_RESULT.SCRIPT_FILE_NOT_FOUND;
            }
            try
            {
                XmlDocument config = new XmlDocument();
                config.XmlResolver = null;
                config.Load(globalConfigFile);
                timeoutMs = Convert.ToUInt32(config.DocumentElement.SelectSingleNode("Timeout").InnerText) * 1000;
                deviceList = config.DocumentElement.SelectNodes("DeviceList/Device");
            }
            catch (Exception ex)
            {
                errorMessage = "Cannot read " + globalConfigFile + ": " + ex.Message;
                return TEST_RESULT.CONFIG_FILE_ERROR;
            }

            ZPort[] ports = Controller.Instance.ZPortList;
            ZPort.TraceEventHandler traceHandler = new ZPort.TraceEventHandler(Port_OnTrace);
            foreach (ZPort zp in ports)
                zp.AddOnTrace(traceHandler);
            try
            {
                engine = new Engine(options => options.CancellationToken(cancel.Token));
                engine.SetValue("trace", new Action<object>(Trace));
                engine.SetValue("pause", new Action(Pause));
                engine.SetValue("send", new Func<string, string, object, object>(Send));
                engine.Execute(File.ReadAllText(scriptFile), scriptFile);
                return TEST_RESULT.ZSCRIPT_SUCCESS;
            }
            catch (SendFailedException ex)
            {
                errorMessage = ex.Message;
                return TEST_RESULT.SEND_FAILED;
            }
            catch (Exception ex) when (ex is ExecutionCanceledException || ex is OperationCanceledException)
            {
                errorMessage = "Script terminated";
                return TEST_RESULT.SCRIPT_TERMINATED;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return TEST_RESULT.SCRIPT_ERROR;
            }
            finally
            {
                isPaused = false;
                foreach (ZPort zp in ports)
                    zp.RemoveOnTrace(traceHandler);
            }
        }

        /// <summary>
        /// Stops a running or paused script.
        /// </summary>
        public void Terminate()
        {
            cancel.Cancel();
            resumeEvent.Set();
        }

        public void Resume()
        {
            resumeEvent.Set();
        }

        public void Dispose()
        {
            Terminate();
        }

        private void Trace(object text)
        {
            if (OnTraceMessage != null)
                OnTraceMessage(Convert.ToString(text));
        }

        private void Pause()
        {
            resumeEvent.Reset();
            isPaused = true;
            if (OnScriptPaused != null)
                OnScriptPaused();
            resumeEvent.WaitOne();
            isPaused = false;
            cancel.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Sends the request messageName, with the given fields, to the scanned device of
        /// connection (a connection name, or a device ID of the config's DeviceList), and returns
        /// the answer's fields, or null when none came within the config's time-out.
        /// </summary>
        private object Send(string connection, string messageName, object fields)
        {
            foreach (XmlNode device in deviceList)
            {
                if (device.SelectSingleNode("ID").InnerText == connection)
                    connection = device.SelectSingleNode("Connection").InnerText;
            }
            ZPort port = null;
            foreach (ZPort zp in Controller.Instance.ZPortList)
            {
                if (zp.Name == connection)
                    port = zp;
            }
            if (port == null)
                throw new SendFailedException("Unknown device: " + connection);

            Type idType = (port.SpiVersion == ZPort.SpiFormatVersion.SPIFormat1) ? typeof(EVTARIX.ZPI1.MESSAGE_ID) : typeof(EVTARIX.ZPI2.MESSAGE_ID);
            Type msgType = idType.Assembly.GetType(idType.Namespace + "." + messageName);
            if (msgType == null || !Enum.IsDefined(idType, messageName))
                throw new SendFailedException("Unknown message: " + messageName);

            object msg = Activator.CreateInstance(msgType);
            IDictionary<string, object> values = fields as IDictionary<string, object>;
            if (values != null)
            {
                foreach (KeyValuePair<string, object> pair in values)
                {
                    FieldInfo fi = msgType.GetField(pair.Key);
                    if (fi == null)
                        throw new SendFailedException(messageName + " has no field " + pair.Key);
                    try
                    {
                        fi.SetValue(msg, ToFieldValue(fi.FieldType, pair.Value));
                    }
                    catch (Exception ex)
                    {
                        throw new SendFailedException("Bad value for " + messageName + "." + pair.Key + ": " + ex.Message);
                    }
                }
            }

            object answer = port.SendMsg(msg, timeoutMs).ResponseObject;
            if (answer == null)
                return null;
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (FieldInfo fi in ZpiCodec.GetFields(answer.GetType()))
            {
                object val = fi.GetValue(answer);
                if (val is Enum)
                    val = val.ToString();
                else if (val is byte[])
                    val = new JsArray(engine, Array.ConvertAll((byte[])val, b => (JsValue)(double)b));
                else
                    val = Convert.ToDouble(val);
                result[fi.Name] = val;
            }
            return result;
        }

        private static object ToFieldValue(Type t, object val)
        {
            if (t == typeof(byte[]))
            {
                List<byte> bytes = new List<byte>();
                foreach (object b in (IEnumerable)val)
                    bytes.Add(Convert.ToByte(b));
                return bytes.ToArray();
            }
            if (t.IsEnum)
                return (val is string) ? Enum.Parse(t, (string)val) : Enum.ToObject(t, Convert.ToUInt64(val));
            return Convert.ChangeType(val, t);
        }

        private void Port_OnTrace(ZPort sender, ZPort.MESSAGE_TYPE type, string traceMsgHtml, string traceMsgTxt)
        {
            if (OnTransferMessage != null)
                OnTransferMessage(traceMsgHtml, sender.Name + " " + traceMsgTxt);
        }

        private class SendFailedException : Exception
        {
            public SendFailedException(string message) : base(message)
            {
            }
        }
    }
}
