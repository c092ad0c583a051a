/*
 * Defines the callback signature for passing along a message text together with its
 * MsgBox.MsgTypes category.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace EVTARIX.Toolbox
{
    public delegate void DisplayMsgDelegate(MsgBox.MsgTypes msgType, string msg);
}
