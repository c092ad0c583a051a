// Stand-in for the maker's EVTARIX.ZPortLib library, which is not available: the settings of one
// connection to scan.
using System;

namespace EVTARIX.ZPortLib
{
    /// <summary>
    /// A serial port with its line settings, or a socket named "host:port".
    /// </summary>
    public class PortSettings
    {
        public enum DataBitsValue { DATABITS_5 = 5, DATABITS_6 = 6, DATABITS_7 = 7, DATABITS_8 = 8 }

        /// <summary>
        /// In the order of System.IO.Ports.Parity.
        /// </summary>
        public enum ParityValue { PARITY_NONE, PARITY_ODD, PARITY_EVEN, PARITY_MARK, PARITY_SPACE }

        public enum StopBitsValue { STOPBITS_1 = 1, STOPBITS_2 = 2 }

        public readonly string Name;
        public readonly bool IsSerial;
        public readonly DataBitsValue DataBits;
        public readonly ParityValue Parity;
        public readonly int BaudRate;
        public readonly StopBitsValue StopBits;
        /// <summary>
        /// DSR/DTR handshake: the port raises DTR.
        /// </summary>
        public readonly bool Dsr;
        /// <summary>
        /// RTS/CTS handshake.
        /// </summary>
        public readonly bool Rts;

        public PortSettings(string name, bool isSerial)
            : this(name, isSerial, DataBitsValue.DATABITS_8, ParityValue.PARITY_NONE, 115200,
                   StopBitsValue.STOPBITS_1, false, false)
        {
        }

        public PortSettings(string name, bool isSerial, DataBitsValue dataBits, ParityValue parity,
                            int baudRate, StopBitsValue stopBits, bool dsr, bool rts)
        {
            Name = name;
            IsSerial = isSerial;
            DataBits = dataBits;
            Parity = parity;
            BaudRate = baudRate;
            StopBits = stopBits;
            Dsr = dsr;
            Rts = rts;
        }
    }

    /// <summary>
    /// A port's error; a message that starts with "Warning: " is a warning.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public readonly string ErrorMessage;

        public ErrorEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// What SendMsg with a time-out returns.
    /// </summary>
    public class ZPortResponse
    {
        /// <summary>
        /// The decoded answer, or null when none came in time.
        /// </summary>
        public readonly object ResponseObject;

        public ZPortResponse(object responseObject)
        {
            ResponseObject = responseObject;
        }
    }
}
