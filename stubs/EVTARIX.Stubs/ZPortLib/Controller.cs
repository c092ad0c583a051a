// Stand-in for the maker's EVTARIX.ZPortLib library, which is not available: finds the devices on
// the connections the program names.
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace EVTARIX.ZPortLib
{
    public class Controller
    {
        /// <summary>
        /// How long a scan waits for each answer, in milliseconds.
        /// </summary>
        public const uint SCAN_TIMEOUT = 500;

        private static Controller instance = new Controller();
        private ZPort[] zportList = new ZPort[0];

        private Controller()
        {
        }

        public static Controller Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The system's serial ports.
        /// </summary>
        public string[] COMPortList
        {
            get { return SerialPort.GetPortNames(); }
        }

        /// <summary>
        /// The devices found by the last scan.
        /// </summary>
        public ZPort[] ZPortList
        {
            get { return zportList; }
        }

        /// <summary>
        /// Opens every connection at once, keeps those whose device answers ping, version and
        /// device info, and closes the others. A connection found again keeps its ZPort.
        /// </summary>
        public void ManualScan(PortSettings[] connections)
        {
            Dictionary<string, ZPort> old = new Dictionary<string, ZPort>();
            foreach (ZPort zp in zportList)
                old[zp.Name] = zp;

            ZPort[] candidates = new ZPort[connections.Length];
            bool[] answered = new bool[connections.Length];
            Thread[] probes = new Thread[connections.Length];
            for (int i = 0; i < connections.Length; i++)
            {
                ZPort zp;
                if (!old.TryGetValue(connections[i].Name, out zp))
                    zp = new ZPort(connections[i]);
                old.Remove(zp.Name);
                candidates[i] = zp;
                int index = i;
                probes[i] = new Thread(delegate()
                {
                    answered[index] = (zp.IsOpen || zp.Open()) && zp.Probe();
                });
                probes[i].Start();
            }

            List<ZPort> found = new List<ZPort>();
            for (int i = 0; i < connections.Length; i++)
            {
                probes[i].Join();
                if (answered[i])
                {
                    candidates[i].SetHeartbeat(true);
                    found.Add(candidates[i]);
                }
                else
                {
                    candidates[i].Close();
                }
            }
            foreach (ZPort gone in old.Values)
                gone.Close();
            zportList = found.ToArray();
        }
    }
}
