// Stand-in for the maker's EVTARIX.ZPI2 library, which is not available: the messages of the
// second frame format that the program and its scan use. The wire format is in ZpiCodec.
using System;

namespace EVTARIX.ZPI2
{
    /// <summary>
    /// One value per message: subsystem byte, command byte. Ping, version and device info have the
    /// same values in EVTARIX.ZPI1, so a scan can ask them before it knows the format.
    /// </summary>
    public enum MESSAGE_ID : ushort
    {
        SYS_PING = 0x2101,
        SYS_PING_RESPONSE = 0x6101,
        SYS_VERSION = 0x2102,
        SYS_VERSION_RESPONSE = 0x6102,
        SYS_OSAL_NV_READ = 0x2108,
        SYS_OSAL_NV_READ_SRSP = 0x6108,
        SYS_OSAL_NV_WRITE = 0x2109,
        SYS_OSAL_NV_WRITE_SRSP = 0x6109,
        UTIL_GET_DEVICE_INFO = 0x2700,
        UTIL_GET_DEVICE_INFO_RESPONSE = 0x6700,
    }

    /// <summary>
    /// Marks a message that the user may send.
    /// </summary>
    public interface IREQUEST { }

    /// <summary>
    /// Requests of the CAP_SYS group.
    /// </summary>
    public interface ICAP_SYS { }

    /// <summary>
    /// Requests of the CAP_UTIL group.
    /// </summary>
    public interface ICAP_UTIL { }

    public class SYS_PING : IREQUEST, ICAP_SYS { }

    public class SYS_PING_RESPONSE
    {
        [Flags]
        public enum CAPABILITIES : ushort { CAP_NONE = 0, CAP_SYS = 0x0001, CAP_UTIL = 0x0040 }

        public CAPABILITIES Capabilities;
    }

    public class SYS_VERSION : IREQUEST, ICAP_SYS { }

    public class SYS_VERSION_RESPONSE
    {
        public byte TransportRev;
        public byte Product;
        public byte MajorRel;
        public byte MinorRel;
        public byte MaintRel;
    }

    public class SYS_OSAL_NV_READ : IREQUEST, ICAP_SYS
    {
        public ushort Id;
        public byte Offset;

        public SYS_OSAL_NV_READ() { }

        public SYS_OSAL_NV_READ(ushort id, byte offset)
        {
            Id = id;
            Offset = offset;
        }
    }

    public class SYS_OSAL_NV_READ_SRSP
    {
        public enum CMD_STATUS : byte { SUCCESS = 0, FAILURE = 1 }

        public CMD_STATUS Status;
        public byte[] Value;
    }

    public class SYS_OSAL_NV_WRITE : IREQUEST, ICAP_SYS
    {
        public ushort Id;
        public byte Offset;
        public byte Len;
        public byte[] Value;
    }

    public class SYS_OSAL_NV_WRITE_SRSP
    {
        public enum CMD_STATUS : byte { SUCCESS = 0, FAILURE = 1 }

        public CMD_STATUS Status;
    }

    public class UTIL_GET_DEVICE_INFO : IREQUEST, ICAP_UTIL { }

    public class UTIL_GET_DEVICE_INFO_RESPONSE
    {
        public enum DEVICE_TYPE : byte { NONE = 0, COORDINATOR = 1, ROUTER = 2, END_DEVICE = 4 }

        public ulong IEEEAddr;
        public DEVICE_TYPE DeviceType;
    }
}
