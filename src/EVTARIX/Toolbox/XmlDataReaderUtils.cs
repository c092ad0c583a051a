using System;
using System.Xml;

namespace EVTARIX.Toolbox
{
    /// <summary>
    /// Helpers shared by the XML file readers.
    /// </summary>
    public class XmlDataReaderUtils
    {
        private MsgBox msgBox = new MsgBox();

        /// <summary>
        /// True when the text of the first tagName element equals expected; otherwise shows an
        /// Error message naming the file and both values, and returns false.
        /// </summary>
        public bool VerifyVersion(XmlDocument doc, string fileName, string tagName,
            string description, string expected, string moduleName)
        {
            XmlNodeList nodes = doc.GetElementsByTagName(tagName);
            string found = (nodes.Count > 0) ? nodes[0].InnerText.Trim() : "(missing)";
            if (found == expected)
            {
                return true;
            }

            string strMsg = description + " Do Not Match" + Environment.NewLine +
                fileName + Environment.NewLine +
                "Expected = " + expected + Environment.NewLine +
                "Found = " + found + Environment.NewLine;
            msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, strMsg, moduleName);
            return false;
        }
    }
}
