// Stand-in for the maker's EVTARIX.ZPI library (the part that ZPI1 and ZPI2 share), which is not
// available: the frame and field codec of the device messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace EVTARIX.ZPI
{
    /// <summary>
    /// Frame: 0xFE, payload length, the two MESSAGE_ID bytes (subsystem, command), the payload and
    /// the XOR of every byte after 0xFE. Payload: the message's public fields in declaration order,
    /// integers and enums little-endian by size, byte[] as its bytes (its length is the numeric
    /// field before it, or the rest of the payload when it is the last field). A message class is
    /// named as its MESSAGE_ID member, in the namespace of that enum.
    /// </summary>
    public static class ZpiCodec
    {
        public const byte SOF = 0xFE;

        public static FieldInfo[] GetFields(Type t)
        {
            return t.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken).ToArray();
        }

        public static ushort GetId(object msg)
        {
            Type t = msg.GetType();
            Type idType = t.Assembly.GetType(t.Namespace + ".MESSAGE_ID");
            return Convert.ToUInt16(Enum.Parse(idType, t.Name));
        }

        /// <summary>
        /// The message type named by id in the set of idType, or null when the set has none.
        /// </summary>
        public static Type FindType(Type idType, ushort id)
        {
            string name = Enum.GetName(idType, Enum.ToObject(idType, id));
            return (name == null) ? null : idType.Assembly.GetType(idType.Namespace + "." + name);
        }

        public static byte[] Encode(object msg)
        {
            List<byte> payload = new List<byte>();
            foreach (FieldInfo fi in GetFields(msg.GetType()))
            {
                object val = fi.GetValue(msg);
                if (fi.FieldType == typeof(byte[]))
                {
                    if (val != null)
                        payload.AddRange((byte[])val);
                    continue;
                }
                ulong bits = Convert.ToUInt64(val);
                for (int i = 0; i < SizeOf(fi.FieldType); i++)
                    payload.Add((byte)(bits >> (8 * i)));
            }

            ushort id = GetId(msg);
            List<byte> frame = new List<byte>();
            frame.Add(SOF);
            frame.Add((byte)payload.Count);
            frame.Add((byte)(id >> 8));
            frame.Add((byte)id);
            frame.AddRange(payload);
            byte fcs = 0;
            for (int i = 1; i < frame.Count; i++)
                fcs ^= frame[i];
            frame.Add(fcs);
            return frame.ToArray();
        }

        /// <summary>
        /// The message of the set of idType that id names, filled from payload; null for an id
        /// that the set does not know.
        /// </summary>
        public static object Decode(Type idType, ushort id, byte[] payload)
        {
            Type t = FindType(idType, id);
            if (t == null)
                return null;
            object msg = Activator.CreateInstance(t);
            FieldInfo[] fields = GetFields(t);
            int pos = 0;
            ulong prev = 0;
            for (int f = 0; f < fields.Length; f++)
            {
                if (fields[f].FieldType == typeof(byte[]))
                {
                    int len = (f == fields.Length - 1) ? payload.Length - pos : (int)prev;
                    byte[] data = new byte[len];
                    Array.Copy(payload, pos, data, 0, len);
                    fields[f].SetValue(msg, data);
                    pos += len;
                    continue;
                }
                int size = SizeOf(fields[f].FieldType);
                if (pos + size > payload.Length)
                    throw new InvalidDataException(t.Name + " is too short");
                prev = 0;
                for (int i = 0; i < size; i++)
                    prev |= (ulong)payload[pos++] << (8 * i);
                fields[f].SetValue(msg, ToValue(fields[f].FieldType, prev));
            }
            return msg;
        }

        /// <summary>
        /// Reads the next frame with a good check byte, skipping anything else; false at the end of
        /// the stream.
        /// </summary>
        public static bool ReadFrame(Stream s, out ushort id, out byte[] payload)
        {
            id = 0;
            payload = null;
            while (true)
            {
                int b = s.ReadByte();
                if (b < 0)
                    return false;
                if (b != SOF)
                    continue;
                byte[] head = ReadBytes(s, 3);
                byte[] data = (head == null) ? null : ReadBytes(s, head[0] + 1);
                if (data == null)
                    return false;
                byte fcs = 0;
                foreach (byte x in head)
                    fcs ^= x;
                for (int i = 0; i < data.Length; i++)
                    fcs ^= data[i];
                if (fcs != 0)
                    continue;
                id = (ushort)((head[1] << 8) | head[2]);
                payload = new byte[head[0]];
                Array.Copy(data, payload, payload.Length);
                return true;
            }
        }

        /// <summary>
        /// The message's name and its fields, e.g. "SYS_OSAL_NV_READ Id=0x3, Offset=0x0".
        /// </summary>
        public static string Describe(object msg)
        {
            List<string> parts = new List<string>();
            foreach (FieldInfo fi in GetFields(msg.GetType()))
            {
                object val = fi.GetValue(msg);
                string text;
                if (val is byte[])
                    text = "[" + BitConverter.ToString((byte[])val).Replace("-", " ") + "]";
                else if (val is Enum || val == null)
                    text = Convert.ToString(val);
                else
                    text = string.Format("0x{0:X}", val);
                parts.Add(fi.Name + "=" + text);
            }
            return msg.GetType().Name + (parts.Count > 0 ? " " + string.Join(", ", parts) : "");
        }

        private static int SizeOf(Type t)
        {
            return Marshal.SizeOf(t.IsEnum ? Enum.GetUnderlyingType(t) : t);
        }

        private static object ToValue(Type t, ulong bits)
        {
            Type u = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
            object n;
            if (u == typeof(byte))
                n = (byte)bits;
            else if (u == typeof(ushort))
                n = (ushort)bits;
            else if (u == typeof(uint))
                n = (uint)bits;
            else
                n = bits;
            return t.IsEnum ? Enum.ToObject(t, n) : n;
        }

        private static byte[] ReadBytes(Stream s, int count)
        {
            byte[] buf = new byte[count];
            int got = 0;
            while (got < count)
            {
                int n = s.Read(buf, got, count - got);
                if (n <= 0)
                    return null;
                got += n;
            }
            return buf;
        }
    }
}
