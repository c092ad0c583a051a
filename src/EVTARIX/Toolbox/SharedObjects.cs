using System;
using System.Windows.Forms;

namespace EVTARIX.Toolbox
{
    /// <summary>
    /// Objects shared by all parts of the program.
    /// </summary>
    public class SharedObjects
    {
        /// <summary>
        /// The main window, owner of the program's message boxes.
        /// </summary>
        public static Form mainWin;

        /// <summary>
        /// Program name shown in message captions.
        /// </summary>
        public static string programName;

        /// <summary>
        /// True when the process runs on the Mono runtime.
        /// </summary>
        public bool IsMonoRunning()
        {
            return Type.GetType("Mono.Runtime") != null;
        }
    }
}
