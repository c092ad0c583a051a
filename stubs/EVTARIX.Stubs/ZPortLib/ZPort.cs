// Stand-in for the maker's EVTARIX.ZPortLib library, which is not available: one connection to a
// device, over a serial port or a TCP socket, speaking the frames of EVTARIX.ZPI.
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EVTARIX.ZPI;

namespace EVTARIX.ZPortLib
{
    public class ZPort
    {
        /// <summary>
        /// SPI_1_4 is another name of SPIFormat1.
        /// </summary>
        public enum SpiFormatVersion { SPIFormat1 = 1, SPIFormat2 = 2, SPI_1_4 = SPIFormat1 }

        public enum MESSAGE_TYPE { TX, RX }

        public delegate void TraceEventHandler(ZPort sender, MESSAGE_TYPE type, string traceMsgHtml, string traceMsgTxt);
        public delegate void ErrorEventHandler(ZPort sender, ErrorEventArgs arg);

        private const int HEARTBEAT_MS = 5000;
        private const uint CONNECT_TIMEOUT = 1000;

        private PortSettings settings;
        private IDisposable connection;
        private volatile Stream stream;
        private Stream output;
        private bool isOpen;
        private TraceEventHandler onTrace;
        private ErrorEventHandler onError;
        private Timer heartbeat;
        private object sendLock = new object();
        private object respLock = new object();
        private ushort expectedId;
        private object response;
        private ManualResetEvent responseEvent = new ManualResetEvent(false);

        public string Name;
        public string StackVersion = "";
        public UInt16 Capabilities;
        public SpiFormatVersion SpiVersion = SpiFormatVersion.SPIFormat2;
        public UInt64 ID;
        public string DeviceType = "";

        public ZPort(PortSettings ps)
        {
            settings = ps;
            Name = ps.Name;
        }

        public bool IsOpen
        {
            get { return isOpen; }
        }

        public void AddOnTrace(TraceEventHandler handler)
        {
            onTrace += handler;
        }

        public void RemoveOnTrace(TraceEventHandler handler)
        {
            onTrace -= handler;
        }

        public void AddOnError(ErrorEventHandler handler)
        {
            onError += handler;
        }

        /// <summary>
        /// The bytes as ASCII text.
        /// </summary>
        public static string GetDisplayText(byte[] data)
        {
            return (data == null) ? "" : Encoding.ASCII.GetString(data);
        }

        /// <summary>
        /// Sends msg; its answer arrives as an RX trace.
        /// </summary>
        public void SendMsg(object msg)
        {
            byte[] frame = ZpiCodec.Encode(msg);
            // Traced first, so that the answer's trace comes after it.
            RaiseTrace(MESSAGE_TYPE.TX, ZpiCodec.Describe(msg));
            try
            {
                lock (this)
                {
                    Stream s = output ?? stream;
                    s.Write(frame, 0, frame.Length);
                    s.Flush();
                }
            }
            catch (Exception ex)
            {
                RaiseError("Warning: " + Name + " could not send " + msg.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Sends msg and waits up to ms for its answer (the message whose ID is the request's with
        /// the response bit 0x4000).
        /// </summary>
        public ZPortResponse SendMsg(object msg, uint ms)
        {
            lock (sendLock)
            {
                lock (respLock)
                {
                    expectedId = (ushort)(ZpiCodec.GetId(msg) | 0x4000);
                    response = null;
                    responseEvent.Reset();
                }
                SendMsg(msg);
                bool answered = responseEvent.WaitOne((int)ms);
                object resp;
                lock (respLock)
                {
                    expectedId = 0;
                    resp = response;
                }
                if (!answered)
                {
                    RaiseError("Warning: No response from " + Name + " to " + msg.GetType().Name);
                }
                return new ZPortResponse(resp);
            }
        }

        /// <summary>
        /// Turns the periodic ping on or off; a ping without an answer raises a warning.
        /// </summary>
        public void SetHeartbeat(bool on)
        {
            lock (respLock)
            {
                if (heartbeat != null)
                {
                    heartbeat.Dispose();
                    heartbeat = null;
                }
                if (on)
                {
                    heartbeat = new Timer(Heartbeat_Tick, null, HEARTBEAT_MS, HEARTBEAT_MS);
                }
            }
        }

        private void Heartbeat_Tick(object state)
        {
            SendMsg(new EVTARIX.ZPI2.SYS_PING(), Controller.SCAN_TIMEOUT);
        }

        internal bool Open()
        {
            try
            {
                if (settings.IsSerial)
                {
                    SerialPort sp = new SerialPort(Name, settings.BaudRate, (Parity)settings.Parity,
                                                   (int)settings.DataBits, (StopBits)settings.StopBits);
                    sp.Handshake = settings.Rts ? Handshake.RequestToSend : Handshake.None;
                    sp.DtrEnable = settings.Dsr;
                    sp.ReadTimeout = 100;
                    try
                    {
                        sp.Open();
                        connection = sp;
                        stream = sp.BaseStream;
                    }
                    catch (IOException)
                    {
                        // Mono's SerialPort sets the modem lines on open, which a pseudo-terminal
                        // (socat's) does not have: its device file is read and written directly,
                        // writes going through a second stream, since Mono's FileStream cannot be
                        // written on one thread while another waits to read it.
                        FileStream fs = new FileStream(Name, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                        connection = fs;
                        stream = fs;
                        output = new FileStream(Name, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
                    }
                }
                else
                {
                    int colon = Name.LastIndexOf(':');
                    TcpClient client = new TcpClient();
                    connection = client;
                    IAsyncResult ar = client.BeginConnect(Name.Substring(0, colon), int.Parse(Name.Substring(colon + 1)), null, null);
                    if (!ar.AsyncWaitHandle.WaitOne((int)CONNECT_TIMEOUT))
                        throw new IOException("connect timed out");
                    client.EndConnect(ar);
                    stream = client.GetStream();
                }
                isOpen = true;
                Thread reader = new Thread(new ParameterizedThreadStart(ReadLoop));
                reader.IsBackground = true;
                reader.Start(new object[] { connection, stream });
                return true;
            }
            catch (Exception)
            {
                Close();
                return false;
            }
        }

        /// <summary>
        /// Asks ping, version and device info in the format both sets share, and takes the
        /// device's details from the answers. False when one of them is not answered.
        /// </summary>
        internal bool Probe()
        {
            SpiVersion = SpiFormatVersion.SPIFormat2;
            EVTARIX.ZPI2.SYS_PING_RESPONSE ping = SendMsg(new EVTARIX.ZPI2.SYS_PING(), Controller.SCAN_TIMEOUT).ResponseObject as EVTARIX.ZPI2.SYS_PING_RESPONSE;
            if (ping == null)
                return false;
            EVTARIX.ZPI2.SYS_VERSION_RESPONSE ver = SendMsg(new EVTARIX.ZPI2.SYS_VERSION(), Controller.SCAN_TIMEOUT).ResponseObject as EVTARIX.ZPI2.SYS_VERSION_RESPONSE;
            if (ver == null)
                return false;
            EVTARIX.ZPI2.UTIL_GET_DEVICE_INFO_RESPONSE info = SendMsg(new EVTARIX.ZPI2.UTIL_GET_DEVICE_INFO(), Controller.SCAN_TIMEOUT).ResponseObject as EVTARIX.ZPI2.UTIL_GET_DEVICE_INFO_RESPONSE;
            if (info == null)
                return false;

            Capabilities = (UInt16)ping.Capabilities;
            StackVersion = ver.MajorRel + "." + ver.MinorRel + "." + ver.MaintRel;
            SpiVersion = (ver.TransportRev == 1) ? SpiFormatVersion.SPIFormat1 : SpiFormatVersion.SPIFormat2;
            ID = info.IEEEAddr;
            DeviceType = info.DeviceType.ToString();
            return true;
        }

        internal void Close()
        {
            SetHeartbeat(false);
            // An open serial port is closed by its reader between two reads: Mono's serial stream
            // polls its file descriptor, then reads it, and the two must not outlive it.
            if (connection != null && !(connection is SerialPort && isOpen))
                connection.Dispose();
            if (output != null)
                output.Dispose();
            isOpen = false;
            stream = null;
            output = null;
            connection = null;
        }

        private void ReadLoop(object state)
        {
            IDisposable conn = (IDisposable)((object[])state)[0];
            Stream s = (Stream)((object[])state)[1];
            ushort id;
            byte[] payload;
            try
            {
                while (s == stream)
                {
                    try
                    {
                        if (!ZpiCodec.ReadFrame(s, out id, out payload))
                            break;
                    }
                    catch (TimeoutException)
                    {
                        // A serial read wakes up to see whether the port was closed.
                        continue;
                    }
                    Type idType = (SpiVersion == SpiFormatVersion.SPIFormat1) ? typeof(EVTARIX.ZPI1.MESSAGE_ID) : typeof(EVTARIX.ZPI2.MESSAGE_ID);
                    object msg = null;
                    try
                    {
                        msg = ZpiCodec.Decode(idType, id, payload);
                    }
                    catch (Exception)
                    {
                    }
                    RaiseTrace(MESSAGE_TYPE.RX, (msg != null) ? ZpiCodec.Describe(msg) : string.Format("Unknown message 0x{0:X4}", id));
                    lock (respLock)
                    {
                        if (msg != null && id == expectedId)
                        {
                            response = msg;
                            responseEvent.Set();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Only the reader of the current stream marks the port closed.
            if (s == stream)
                isOpen = false;
            if (conn is SerialPort)
                conn.Dispose();
        }

        private void RaiseTrace(MESSAGE_TYPE type, string text)
        {
            TraceEventHandler handler = onTrace;
            if (handler != null)
            {
                string txt = type + ": " + text;
                handler(this, type, "<b>" + type + ":</b> " + WebUtility.HtmlEncode(text), txt);
            }
        }

        private void RaiseError(string message)
        {
            ErrorEventHandler handler = onError;
            if (handler != null)
                handler(this, new ErrorEventArgs(message));
        }
    }
}
