/*
 * A TreeView that keeps one message tree per device name and shows one tree at a time.
 * CreateMessageTree uses reflection over the request classes of one of two protocol assemblies to
 * build a tree from a capability bit mask; SelectDevice puts a stored tree on display and records
 * the active device. Initialize must run after construction and before use: it attaches the
 * property grid and image list and loads two XML files. Selecting a request node replaces its Type
 * tag with a CustomClass that wraps a new instance for the grid, and "Send Message" raises
 * OnSendMessageHandler with the active device name and that instance. Mode changes are written
 * into the config document, which is saved on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Collections.Specialized;
using EVTARIX.CommonLib;
using EVTARIX.ZPortLib;

namespace EVTARIX.ZTool
{
    public class MsgListManager : TreeView
    {
        #region Static variable(consts) and Instance variables

        /// <summary>
        /// Both file names are joined to Environment.CurrentDirectory, so they resolve against the
        /// working directory at call time, not the executable's folder.
        /// </summary>
        private const string ZPI_XML_FILE_NAME = "EVTARIX.ZPI.xml";
        private const string MESSAGE_CONFIG_FILE = "EVTARIX.Config.xml";

        /// <summary>
        /// Element names shared by both XML files; a config member must have name and mode children
        /// for MsgListManager_OnModeUpdateHandler to work.
        /// </summary>
        private const string XML_TAG_MEMBER_NAME = "member";
        private const string XML_TAG_NAME_NAME = "name";
        private const string XML_TAG_MODE_NAME = "mode";

        internal PropertyGrid propGridParam;
        /// <summary>
        /// Maps device name to that device's root TreeNode; ListDictionary.Add throws
        /// ArgumentException on a duplicate key, so a device must be removed before its tree is
        /// created again.
        /// </summary>
        private ListDictionary msgTreeList;
        /// <summary>
        /// Member elements from the description file, handed to every CustomClass built in
        /// AfterSelect.
        /// </summary>
        private XmlNodeList nlDescription;
        private XmlNodeList nlConfig;
        private XmlDocument docCfg;
        /// <summary>
        /// Set only by SelectDevice, so it stays null until a device is selected, and Remove leaves
        /// it unchanged.
        /// </summary>
        private string activeDevName;

        #endregion Static variable(consts) and Instance variables

        #region Public Interface ------
        public MsgListManager()
        {
            InitializeComponent();
            msgTreeList = new ListDictionary();
            // The private AfterSelect hides the inherited event name, so the base qualifier is
            // needed to subscribe to the event itself.
            base.AfterSelect += new TreeViewEventHandler(AfterSelect);
        }

        /// <summary>
        /// The control's ContextMenu and the grid's ContextMenu must already be assigned, because
        /// both Popup events are subscribed here; XmlDocument.Load throws if either file is
        /// missing, and each extra call adds the handlers again.
        /// </summary>
        public void Initialize(PropertyGrid pg, ImageList il)
        {
            this.ImageList = il;
            this.ContextMenu.Popup += new EventHandler(ContextMenuMsg_Popup);
            propGridParam = pg;
            LoadProperties();
            LoadConfig();
        }

        private void LoadProperties()
        {
            propGridParam.ContextMenu.Popup += new EventHandler(ContextMenuParam_Popup);

            XmlDocument description = new XmlDocument();
            // A null resolver stops the document from fetching external DTDs or entities.
            description.XmlResolver = null;
            description.Load(Environment.CurrentDirectory + "\\"+ZPI_XML_FILE_NAME);
            nlDescription = description.DocumentElement.GetElementsByTagName(XML_TAG_MEMBER_NAME);
        }

        private void LoadConfig()
        {
            docCfg = new XmlDocument();
            docCfg.XmlResolver = null;
            docCfg.Load(Environment.CurrentDirectory + "\\" + MESSAGE_CONFIG_FILE);
            nlConfig = docCfg.DocumentElement.GetElementsByTagName(XML_TAG_MEMBER_NAME);   
        }

        private void SaveConfig()
        {
            // Any save failure is swallowed, so mode changes are silently lost if the file cannot
            // be written.
            try
            {
                docCfg.Save(Environment.CurrentDirectory + "\\" + MESSAGE_CONFIG_FILE);
            }
            catch
            {
            } 
        }

        /// <summary>
        /// Request nodes start with a Type tag and are converted to a CustomClass on first
        /// selection, so edits made in the grid persist when the node is selected again; root and
        /// capability nodes have a null tag and leave the grid showing its previous object.
        /// </summary>
        private void AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (SelectedNode.Tag != null)
            {
                if (SelectedNode.Tag.GetType().Equals(Type.GetType("System.RuntimeType")))
                {
                    // Activator.CreateInstance needs a public parameterless constructor on each
                    // request class.
                    SelectedNode.Tag = new CustomClass(Activator.CreateInstance((Type)SelectedNode.Tag), nlDescription, nlConfig);
                    ((CustomClass)SelectedNode.Tag).OnPropUpdatedHandler += new CustomClass.PropUpdatedEventHandler(propsParams_OnPropUpdatedHandler);
                    ((CustomClass)SelectedNode.Tag).OnModeUpdateHandler += new CustomClass.ModeUpdateEventHandler(MsgListManager_OnModeUpdateHandler);
                }                

                propGridParam.SelectedObject = SelectedNode.Tag;
                propGridParam.Refresh();
            }
        }

        public delegate void SendMessageEventHandler(string devName, object msg);
        public event SendMessageEventHandler OnSendMessageHandler;

        public void ContextMenuMsg_OnClick(object sender, EventArgs e)
        {
            if ((null != this.SelectedNode) && (null != this.SelectedNode.Tag) && (null != OnSendMessageHandler))
            {
                // The cast assumes the tag has already been converted by AfterSelect, which
                // ContextMenuMsg_Popup ensures by selecting the node before the menu shows.
                OnSendMessageHandler(activeDevName, ((CustomClass)this.SelectedNode.Tag).MessageObject);
            }
        }

        public void ContextMenuHelp_OnClick(object sender, EventArgs e)
        {
            if ((null != this.SelectedNode) && (null != this.SelectedNode.Tag))
            {
                MessageBox.Show(((CustomClass)this.SelectedNode.Tag).MessageDescription);
            }
        }

        #endregion Public Interface ------

        #region Event handlers
        protected ToolTip toolTip = new ToolTip();

        private void ContextMenuMsg_Popup(object sender, EventArgs e)
        {
            // Cursor.Position is in screen coordinates; GetNodeAt needs client coordinates.
            Point pt = this.PointToClient(Cursor.Position);
            TreeNode node = GetNodeAt(pt);
            if (node != null)
            {
                // Setting SelectedNode fires AfterSelect, which turns a Type tag into a
                // CustomClass before the menu items can use it.
                SelectedNode = node;
                // The menu is rebuilt on every popup, so nodes without a tag get an empty menu.
                this.ContextMenu.MenuItems.Clear();
                if (node.Tag != null)
                {
                    this.ContextMenu.MenuItems.Add("Send Message", new EventHandler(ContextMenuMsg_OnClick));
                    this.ContextMenu.MenuItems.Add("Help", new EventHandler(ContextMenuHelp_OnClick));
                }
            }
        }

        private void ContextMenuParam_Popup(object sender, EventArgs e)
        {
            propGridParam.ContextMenu.MenuItems.Clear();
            if (propGridParam.SelectedGridItem != null)
            {
                // Items whose parent value is an array (its base type is System.Array) get no
                // menu.
                if ((propGridParam.SelectedGridItem.Parent.Value != null)
                    && (propGridParam.SelectedGridItem.Parent.Value.GetType().BaseType.Equals(Type.GetType("System.Array"))))
                {
                    return;
                }

                // Assumes every grid item descriptor is a CustomPropertyDescriptor; the grid shows
                // CustomClass objects, which supply them.
                CustomPropertyDescriptor cpd = (CustomPropertyDescriptor)propGridParam.SelectedGridItem.PropertyDescriptor;
                if (cpd != null)
                {
                    if (cpd.DisplayFormatMenu != null)
                    {
                        foreach (MenuItem mi in cpd.DisplayFormatMenu)
                        {
                            propGridParam.ContextMenu.MenuItems.Add(mi);
                        }
                        return;
                    }
                    if (cpd.PropertyType.Equals(Type.GetType("System.Byte[]")))
                    {
                        foreach (MenuItem mi in cpd.DisplayFormatMenu)
                        {
                            propGridParam.ContextMenu.MenuItems.Add(mi);
                        }
                    }
                }
            }
        }
        #endregion Event handlers

        #region Protected Methods
        protected override void Dispose(bool disposing)
        {
            // The config is saved on every Dispose call, before the base releases the control.
            SaveConfig();
            base.Dispose(disposing);
        }
  
        protected override void OnMouseHover(EventArgs e)
        {
            Point pt = this.PointToClient(Control.MousePosition);
            TreeNode node = GetNodeAt(pt);
            if (node != null)
            {
                // The root node is skipped, so hovering over it leaves the last tooltip in place.
                if (node.Parent != null)
                {
                    if (node.Tag is string)
                    {
                        toolTip.SetToolTip(this, Convert.ToString(node.Tag));
                    }
                    else
                    {
                        toolTip.SetToolTip(this, "");
                    }
                }
            }
        }

        #endregion Protected Methods

        #region Public Methods
        
        /// <summary>
        /// Only the stored tree is dropped; a tree already on display stays in Nodes.
        /// </summary>
        public void Remove(string devName)
        {
            if (this.Contains(devName))
            {
                msgTreeList.Remove(devName);
            }
        }

        public bool Contains(string devName)
        {
            return msgTreeList.Contains(devName);
        }

        public void SelectDevice(string devName)
        {
            if (msgTreeList.Contains(devName))
            {
                // Clearing first detaches the previous root, since a TreeNode can belong to only
                // one tree; the stored root and its converted tags are kept for the next
                // selection.
                this.Nodes.Clear();
                this.Nodes.Add((TreeNode)msgTreeList[devName]);
                activeDevName = devName;
            }
        }

        /// <summary>
        /// For each nonzero capability value a group node is made, and each IREQUEST class that
        /// implements the interface named "I" plus that value's name is added to the group. For
        /// example, with a mask of 5, a value of 4 gives 5 &amp; 4 == 4, so the group is attached
        /// and filled, while a value of 2 gives 0 and is skipped. A class that matches several
        /// groups gets a separate node in each.
        /// </summary>
        private void PopulateTree(TreeNode treeNodeProject, EVTARIX.ZPI1.SYS_PING_RESPONSE.CAPABILITIES capabilities)
        {
            try
            {
                Assembly a = Assembly.GetAssembly(typeof(EVTARIX.ZPI1.MESSAGE_ID));
                Type[] types = a.GetTypes();
                foreach (EVTARIX.ZPI1.SYS_PING_RESPONSE.CAPABILITIES item in Enum.GetValues(typeof(EVTARIX.ZPI1.SYS_PING_RESPONSE.CAPABILITIES)))
                {
                    if (item != EVTARIX.ZPI1.SYS_PING_RESPONSE.CAPABILITIES.CAP_NONE)
                    {
                        TreeNode treeNodeItem = new TreeNode(item.ToString());
                        AddSubTree(treeNodeProject, treeNodeItem, capabilities, item);

                        foreach (Type t in types)
                        {
                            if (t.IsClass && typeof(EVTARIX.ZPI1.IREQUEST).IsAssignableFrom(t))
                            {
                                TreeNode node = new TreeNode(t.Name);
                                // Image indexes point into the ImageList passed to Initialize: 0
                                // for the root, 2 for capability groups, 6 for requests.
                                node.ImageIndex = 6;
                                node.SelectedImageIndex = 6;
                                node.Tag = t;

                                Type tInf = t.GetInterface(string.Format("I{0}", item.ToString()));
                                if (((capabilities & item) == item) && (null != tInf) && tInf.IsAssignableFrom(t))
                                {
                                    treeNodeItem.Nodes.Add(node);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception emsg)
            {
                string error = "Error Building Command Tree ZPI1" + Environment.NewLine + emsg.Message;
                MessageBox.Show(error);
            }
        }

        /// <summary>
        /// Same as the ZPI1 overload, but with the ZPI2 assembly, enum and IREQUEST interface.
        /// </summary>
        private void PopulateTree(TreeNode treeNodeProject, EVTARIX.ZPI2.SYS_PING_RESPONSE.CAPABILITIES capabilities)
        {
            try
            {
                Assembly a = Assembly.GetAssembly(typeof(EVTARIX.ZPI2.MESSAGE_ID));
                Type[] types = a.GetTypes();
                foreach (EVTARIX.ZPI2.SYS_PING_RESPONSE.CAPABILITIES item in Enum.GetValues(typeof(EVTARIX.ZPI2.SYS_PING_RESPONSE.CAPABILITIES)))
                {
                    if (item != EVTARIX.ZPI2.SYS_PING_RESPONSE.CAPABILITIES.CAP_NONE)
                    {
                        TreeNode treeNodeItem = new TreeNode(item.ToString());
                        AddSubTree(treeNodeProject, treeNodeItem, capabilities, item);

                        foreach (Type t in types)
                        {
                            if (t.IsClass && typeof(EVTARIX.ZPI2.IREQUEST).IsAssignableFrom(t))
                            {
                                TreeNode node = new TreeNode(t.Name);
                                node.ImageIndex = 6;
                                node.SelectedImageIndex = 6;
                                node.Tag = t;

                                Type tInf = t.GetInterface(string.Format("I{0}", item.ToString()));
                                if (((capabilities & item) == item) && (null != tInf) && tInf.IsAssignableFrom(t))
                                {
                                    treeNodeItem.Nodes.Add(node);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception emsg)
            {
                string error = "Error Building Command Tree ZPI2" + Environment.NewLine + emsg.Message;
                MessageBox.Show(error);
            }
        }

        /// <summary>
        /// SPI_1_4 selects the ZPI1 types and any other version selects ZPI2; stat is read as that
        /// version's capability mask. The tree is only stored, and it is not shown until
        /// SelectDevice is called with devName.
        /// </summary>
        public void CreateMessageTree(string devName, string title, UInt16 stat, ZPort.SpiFormatVersion spiVer)
        {
            TreeNode root = new TreeNode(title);

            if (spiVer == ZPort.SpiFormatVersion.SPI_1_4)
            {
                PopulateTree(root, (EVTARIX.ZPI1.SYS_PING_RESPONSE.CAPABILITIES)stat);
            }
            else
            {
                PopulateTree(root, (EVTARIX.ZPI2.SYS_PING_RESPONSE.CAPABILITIES)stat);
            }

            root.Expand();

            root.ImageIndex = 0;
            root.SelectedImageIndex = 0;
            msgTreeList.Add(devName, root);
        }

        private void AddSubTree(TreeNode parent, TreeNode child, EVTARIX.ZPI1.SYS_PING_RESPONSE.CAPABILITIES status, EVTARIX.ZPI1.SYS_PING_RESPONSE.CAPABILITIES bitField)
        {
            // A value with several bits is attached only when every one of its bits is set in
            // status.
            if ((status & bitField) == bitField)
            {
                parent.Nodes.Add(child);
                child.ImageIndex = 2;
                child.SelectedImageIndex = 2;
            }
        }

        private void AddSubTree(TreeNode parent, TreeNode child, EVTARIX.ZPI2.SYS_PING_RESPONSE.CAPABILITIES status, EVTARIX.ZPI2.SYS_PING_RESPONSE.CAPABILITIES bitField)
        {
            if ((status & bitField) == bitField)
            {
                parent.Nodes.Add(child);
                child.ImageIndex = 2;
                child.SelectedImageIndex = 2;
            }
        }

        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// HideSelection false keeps the selected node highlighted while focus is in the property
        /// grid.
        /// </summary>
        private void InitializeComponent()
        {
            this.HideSelection = false;
            this.ItemHeight = 16;
        }

        private void propsParams_OnPropUpdatedHandler()
        {
            propGridParam.Refresh();
        }
        #endregion Private Methods

        #region Event Handler and delegate methods
        /// <summary>
        /// Every config member whose name matches gets the new mode, so duplicates all change; if
        /// none match, a new member is appended under the root element. Changes stay in memory
        /// until SaveConfig runs on Dispose.
        /// </summary>
        private void MsgListManager_OnModeUpdateHandler(string paramName, string mode)
        {
            bool found = false;
            foreach (XmlNode node in nlConfig)
            {
                if (paramName.Equals(node.SelectSingleNode(XML_TAG_NAME_NAME).InnerText))
                {
                    node.SelectSingleNode(XML_TAG_MODE_NAME).InnerText = mode;
                    found = true;
                }
            }

            if (!found)
            {
                XmlElement member = docCfg.CreateElement(XML_TAG_MEMBER_NAME);

                XmlElement nameElement = docCfg.CreateElement(XML_TAG_NAME_NAME);
                nameElement.InnerText = paramName;
                XmlElement modeElement = docCfg.CreateElement(XML_TAG_MODE_NAME);
                modeElement.InnerText = mode;

                member.AppendChild(nameElement);
                member.AppendChild(modeElement);
                docCfg.DocumentElement.AppendChild(member);
            }
        }
        #endregion Event Handler and delegate methods
    }
}
