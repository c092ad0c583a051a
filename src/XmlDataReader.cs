using System;
using System.Xml;

using EVTARIX.Toolbox;

namespace EVTARIX.ZTool
{
	public class XmlDataReader
	{
		MsgBox msgBox = new MsgBox();

		/// <summary>
		/// Module name
		/// </summary>
		private const string moduleName = "XmlDataReader";

		/// <summary>
		/// The expected version number of the XML file
		/// </summary>
		private const string xmlFormatVersion = "00.00.01";

		private XmlDataReaderUtils xmlDataReaderUtils = new XmlDataReaderUtils();

		public XmlDataReader()
		{
		}

		/// <summary>
		/// Returns false on any load error, version mismatch, or empty zstack_version. Only the
		/// first cfg_set is used, because both branches break out of the loop.
		/// </summary>
		public bool Read(string xmlFileName)
		{
			bool success = true;
			string strMsg;

			try
			{
				// Load the XML file and parse it
				XmlDocument xmlDoc = new XmlDocument();
				// With the resolver null, external DTDs and entities are not fetched while
				// loading.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(xmlFileName);

				XmlNode xmlNodeRoot = xmlDoc.DocumentElement;

				// Verify this configuration file version ---------------------------
				success = xmlDataReaderUtils.VerifyVersion(xmlDoc, xmlFileName,
					"version", "Version Numbers", xmlFormatVersion, moduleName);

				// Process all the configuartion sets ---------------------------
				if (success == true)
				{
					// Get a list of all the configuration sets in the file
					XmlNodeList xmlNodeListCfgSets =
						xmlNodeRoot.SelectNodes("descendant::cfg_set");

					// Find each configuration set item in the list
					foreach (XmlNode xmlNodeCfgSet in xmlNodeListCfgSets)
					{
						// Get all the list of all the attributes in this configuration set
						XmlNodeList xmlListCfgSetAttrs =
							xmlNodeCfgSet.SelectNodes("zstack_version");

						// Get the text from the name node
						string zstack_version = xmlListCfgSetAttrs[0].InnerText.Trim();

						// Make sure the zstack version exists
						if (zstack_version.Length > 0)
						{
							// Sets the value shared through FormMain; when the version is missing,
							// the earlier value is left as the default.
							FormMain.configData.cfgData.expectedStackVersion =
								xmlListCfgSetAttrs[0].InnerText.Trim();
							break;
						}
						else
						{
							strMsg = "ZStack Version Number Not Found" +
								Environment.NewLine +
								"Default Will Be Used" +
								xmlFileName +
								Environment.NewLine;

							msgBox.UserMsgBox(SharedObjects.mainWin,
								MsgBox.MsgTypes.Warning, strMsg, moduleName);

							success = false;
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				strMsg = "Error Reading XML File" +
					Environment.NewLine +
					ex.Message +
					Environment.NewLine +
					xmlFileName +
					Environment.NewLine;

				msgBox.UserMsgBox(SharedObjects.mainWin,
					MsgBox.MsgTypes.Error, strMsg, moduleName);

				success = false;
			}

			return (success);
		}
	}
}
