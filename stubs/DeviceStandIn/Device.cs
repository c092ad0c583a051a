// A stand-in for the ZigBee network-processor device, which is hardware: it listens on a TCP port of
// 127.0.0.1 and answers the frames of EVTARIX.ZPI in format 1 or 2.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml;
using EVTARIX.ZPI;

namespace DeviceStandIn
{
    /// <summary>
    /// Answers ping, version, device info and NV read/write. The NV store holds the items of the
    /// two key-list files, zero-filled at start; an item it lacks answers the failure status.
    /// </summary>
    public class Device
    {
        private const ushort CAPABILITIES = 0x0041;     // CAP_SYS | CAP_UTIL

        private int format;
        private string[] stackVersion;
        private ulong ieeeAddr;
        private string deviceType;
        private Type idType;
        private TcpListener listener;
        private List<TcpClient> clients = new List<TcpClient>();
        private Dictionary<ushort, byte[]> nvStore = new Dictionary<ushort, byte[]>();

        public Device(int format, string stackVersion, ulong ieeeAddr, string deviceType, string keyListFolder)
        {
            this.format = format;
            this.stackVersion = stackVersion.Split('.');
            this.ieeeAddr = ieeeAddr;
            this.deviceType = deviceType.ToUpper();
            idType = (format == 1) ? typeof(EVTARIX.ZPI1.MESSAGE_ID) : typeof(EVTARIX.ZPI2.MESSAGE_ID);
            foreach (string file in new string[] { "EVTARIX.MasterKeyListDev.xml", "EVTARIX.MasterKeyListNwk.xml" })
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(keyListFolder, file));
                foreach (XmlNode key in doc.DocumentElement.SelectNodes("KeyInfo"))
                {
                    string id = key.SelectSingleNode("ID").InnerText.Trim();
                    ushort nvId = id.ToLower().StartsWith("0x") ? Convert.ToUInt16(id, 16) : Convert.ToUInt16(id);
                    int length = Convert.ToInt32(key.SelectSingleNode("Length").InnerText);
                    nvStore[nvId] = new byte[length * SizeOf(key.SelectSingleNode("DataType").InnerText.Trim())];
                }
            }
        }

        /// <summary>
        /// Starts listening on port (0: a free one) and returns the port.
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread accept = new Thread(AcceptLoop);
            accept.IsBackground = true;
            accept.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Stops listening and drops every connection, as a device that is switched off.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients)
                    client.Close();
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    Thread serve = new Thread(Serve);
                    serve.IsBackground = true;
                    serve.Start(client);
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(object state)
        {
            using (TcpClient client = (TcpClient)state)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    ushort id;
                    byte[] payload;
                    while (ZpiCodec.ReadFrame(stream, out id, out payload))
                    {
                        object request = ZpiCodec.Decode(idType, id, payload);
                        object answer = (request == null) ? null : Answer(request);
                        if (answer != null)
                        {
                            byte[] frame = ZpiCodec.Encode(answer);
                            stream.Write(frame, 0, frame.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // The client went away.
                }
            }
        }

        private object Answer(object request)
        {
            Type type = ZpiCodec.FindType(idType, (ushort)(ZpiCodec.GetId(request) | 0x4000));
            if (type == null)
                return null;
            object answer = Activator.CreateInstance(type);
            switch (request.GetType().Name)
            {
                case "SYS_PING":
                    Set(answer, "Capabilities", CAPABILITIES);
                    break;
                case "SYS_VERSION":
                    Set(answer, "TransportRev", format);
                    Set(answer, "MajorRel", stackVersion[0]);
                    Set(answer, "MinorRel", stackVersion[1]);
                    Set(answer, "MaintRel", stackVersion[2]);
                    break;
                case "UTIL_GET_DEVICE_INFO":
                    Set(answer, "IEEEAddr", ieeeAddr);
                    Set(answer, "DeviceType", Enum.Parse(answer.GetType().GetField("DeviceType").FieldType, deviceType));
                    break;
                case "SYS_GET_NV":
                    ReadNv(answer, Get(request, "Attribute"), 0);
                    break;
                case "SYS_OSAL_NV_READ":
                    ReadNv(answer, Get(request, "Id"), Get(request, "Offset"));
                    break;
                case "SYS_SET_NV":
                    WriteNv(answer, Get(request, "Attribute"), 0, (byte[])Get(request, "Value"));
                    break;
                case "SYS_OSAL_NV_WRITE":
                    WriteNv(answer, Get(request, "Id"), Get(request, "Offset"), (byte[])Get(request, "Value"));
                    break;
            }
            return answer;
        }

        private void ReadNv(object answer, object id, object offset)
        {
            byte[] item;
            int start = Convert.ToInt32(offset);
            lock (nvStore)
            {
                if (!nvStore.TryGetValue(Convert.ToUInt16(id), out item) || start > item.Length)
                {
                    Set(answer, "Status", 1);
                    return;
                }
                byte[] value = new byte[item.Length - start];
                Array.Copy(item, start, value, 0, value.Length);
                Set(answer, "Value", value);
            }
        }

        private void WriteNv(object answer, object id, object offset, byte[] value)
        {
            byte[] item;
            int start = Convert.ToInt32(offset);
            lock (nvStore)
            {
                if (!nvStore.TryGetValue(Convert.ToUInt16(id), out item))
                {
                    Set(answer, "Status", 1);
                    return;
                }
                if (value == null)
                    value = new byte[0];
                if (start + value.Length > item.Length)
                    Array.Resize(ref item, start + value.Length);
                Array.Copy(value, 0, item, start, value.Length);
                nvStore[Convert.ToUInt16(id)] = item;
            }
        }

        private static object Get(object msg, string field)
        {
            return msg.GetType().GetField(field).GetValue(msg);
        }

        private static void Set(object msg, string field, object value)
        {
            FieldInfo fi = msg.GetType().GetField(field);
            fi.SetValue(msg, fi.FieldType.IsEnum ? Enum.ToObject(fi.FieldType, value) : (fi.FieldType == typeof(byte[]) ? value : Convert.ChangeType(value, fi.FieldType)));
        }

        private static int SizeOf(string dataType)
        {
            switch (dataType.ToUpper())
            {
                case "INT16":
                case "UINT16":
                    return 2;
                case "UINT32":
                    return 4;
                case "UINT64":
                    return 8;
                default:
                    return 1;
            }
        }
    }
}
