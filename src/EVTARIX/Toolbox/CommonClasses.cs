using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using EVTARIX.DeviceProjects;
using EVTARIX.DeviceProjects.Properties;
using EVTARIX.MemoryModels;
using EVTARIX.Toolbox.Properties;
using EVTARIX.XmlHelper;

namespace EVTARIX.Toolbox
{
    /// <summary>
    /// Shows msg as msgType; void, so callers never learn the user's response.
    /// </summary>
    public delegate void DisplayMsgDelegate(MsgBox.MsgTypes msgType, string msg);
}
