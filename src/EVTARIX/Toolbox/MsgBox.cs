using System.Windows.Forms;

namespace EVTARIX.Toolbox
{
    /// <summary>
    /// Shows the program's messages to the user in a modal message box.
    /// </summary>
    public class MsgBox
    {
        /// <summary>
        /// Kinds of message; each one picks the icon and names itself in the caption.
        /// </summary>
        public enum MsgTypes { Warning, Error, Fatal }

        /// <summary>
        /// Shows msg over owner with an OK button and returns once the user closes it. Fatal only
        /// changes the icon and caption; the caller decides whether the program goes on.
        /// </summary>
        public void UserMsgBox(IWin32Window owner, MsgTypes type, string msg, string moduleName)
        {
            MessageBoxIcon icon = (type == MsgTypes.Warning) ? MessageBoxIcon.Warning : MessageBoxIcon.Error;
            string caption = SharedObjects.programName + " " + type + " (" + moduleName + ")";
            MessageBox.Show(owner, msg, caption, MessageBoxButtons.OK, icon);
        }
    }
}
