using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;

namespace EVTARIX.ZTool
{
  /// <summary>
  /// Script file tree manager.  This tree allows the user to see a display
  /// of script files in a given set of folders and right-click popup menu
  /// that allows the user to run, edit, and refresh the list of scripts.
  /// </summary>
  public class ScriptListManager : System.Windows.Forms.TreeView
  {
    private const string SCRIPT_EXTENSION = ".zjs";  // Script file extension
    private string currentScript = null;             // name of current script file
    private string editorPath = null;                // Script editor's pathname
    private string[] scriptFolders = null;           // list of script folders

    // Define delegate for the run script event and the event's name
    public delegate void RunScriptEventHandler();
    private RunScriptEventHandler onRunScriptHandler = null;
    public event RunScriptEventHandler OnRunScriptHandler
    {
      add { onRunScriptHandler += value; }
      remove { onRunScriptHandler -= value; }
    }

    // Define delegate to inform others of current script selection
    public delegate void ScriptSelectedEventHandler(string scriptName);
    private ScriptSelectedEventHandler onScriptSelectedHandler = null;
    public event ScriptSelectedEventHandler OnScriptSelectedHandler
    {
      add { onScriptSelectedHandler += value; }
      remove { onScriptSelectedHandler -= value; }
    }

    /// <summary>
    /// Name of Currently selected script file
    /// </summary>
    public string SelectedScript
    {
      get { return currentScript; }
    }

    #region Constructor and interface functions

    /// <summary>
    /// SCript file tree manager constructor
    /// </summary>
    public ScriptListManager()
    {
      InitializeComponent();
      // A plain AfterSelect here would mean the private method of that name, so base is needed to
      // reach the TreeView event.
      base.AfterSelect += new TreeViewEventHandler(this.AfterSelect);
    }

    /// <summary>
    /// Initializes the Script editor tree manager
    /// </summary>
    /// <param name="il">List of imnages to display in tree</param>
    public void Initialize(ImageList il)
    {
      //  Set image list to be shown
      //
      this.ImageList = il;

      // Only a ContextMenu assigned before this call gets its items filled in.
      if (this.ContextMenu != null)
        this.ContextMenu.Popup += new System.EventHandler(this.ContextMenu_Popup);
    }

    /// <summary>
    /// Update the current list of folders and thn editor program
    /// </summary>
    /// <param name="folders">List of folders</param>
    /// <param name="editor">Pathname of script editor program</param>
    public void UpdateSettings(string[] folders, string editor)
    {
      editorPath = editor;
      CreateScriptFileTree(folders);
    }

    #endregion
    #region Script tree handlers

    /// <summary>
    /// Track change of the current script file selection and update the
    /// script value
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void AfterSelect(object sender, TreeViewEventArgs e)
    {
      currentScript = null;
      // Only file nodes carry a Tag, so picking the root or a folder clears the current script and
      // raises no event.
      if (SelectedNode.Tag != null)
      {
        // Track the current script and tell others it has changed
        currentScript = ((string)SelectedNode.Tag).Substring(((string)SelectedNode.Tag).LastIndexOf('\\') + 1);
        if (onScriptSelectedHandler != null)
          onScriptSelectedHandler((string)SelectedNode.Tag);
      }
    }

    /// <summary>
    /// Run selected script file
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ContextMenu_OnRun(object sender, EventArgs e)
    {
      // Tell main to run the script file
      if (onRunScriptHandler != null)
        onRunScriptHandler();
    }

    #endregion
    #region Script list support

    /// <summary>
    /// Create a file tree of the script files found in the specified folders.
    /// </summary>
    /// <param name="folders">List of folders to search for script files</param>
    private void CreateScriptFileTree(string[] folders)
    {
      // Kept so Refresh can rescan the same folders; the array must not be null.
      scriptFolders = folders;
      //  Add base of script files
      //
      TreeNode folderNode = new TreeNode("Z-Scripts");
      if (!FindScripts(folderNode, scriptFolders, "*" + SCRIPT_EXTENSION))
      {
        MessageBox.Show("Script files not found in specified location");
      }
      folderNode.Expand();
      // Images 0, 2 and 4 are used for root, folders and files, so the ImageList must hold at
      // least five.
      folderNode.ImageIndex = 0;
      folderNode.SelectedImageIndex = 0;

      //  Update the tree
      //
      this.Nodes.Clear();
      this.Nodes.Add(folderNode);
    }

    #endregion
    #region Popup menu support

    /// <summary>
    /// Get pointer to the node named on the popup menu and select it
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ContextMenu_Popup(object sender, System.EventArgs e)
    {
      // get node at mouse position
      Point pt = this.PointToClient(Cursor.Position);
      TreeNode node = GetNodeAt(pt);
      // The menu is rebuilt on every popup; without the clear, items would pile up each time it
      // opens.
      this.ContextMenu.MenuItems.Clear();

      currentScript = null;
      if (node != null)
      {
        if (node.Tag != null)
        {
          // add menu options
          this.SelectedNode = node;
          // Right-click does not move the TreeView selection by itself, so this keeps
          // SelectedScript and the Run and Edit items on the node under the cursor.
          currentScript = ((string)node.Tag).Substring(((string)node.Tag).LastIndexOf('\\') + 1);
          if (onScriptSelectedHandler != null)
            onScriptSelectedHandler((string)SelectedNode.Tag);
          this.ContextMenu.MenuItems.Add("Run Script", new System.EventHandler(this.ContextMenu_OnRun));
          this.ContextMenu.MenuItems.Add("Edit Script", new System.EventHandler(this.ContextMenu_OnEditScript));
        }
      }
      // Refresh is offered even over empty space or a folder node.
      this.ContextMenu.MenuItems.Add("Refresh", new System.EventHandler(this.RefreshScripts));
    }
    #endregion
    #region More script list handlers

    /// <summary>
    /// Simulate a context menu click on double click event
    /// </summary>
    /// <param name="e"></param>
    protected override void OnDoubleClick(EventArgs e)
    {
      // See if Control key depressed before running the script
      Keys modKeys = ModifierKeys;
      // Exact match means Ctrl alone opens the editor; Ctrl with Shift or Alt runs the script.
      if (modKeys == Keys.Control)
        ContextMenu_OnEditScript(this, e);
      else
        ContextMenu_OnRun(this, e);
    }

    /// <summary>
    /// Edit the script located in the selected tree node.  Spawn a separate application
    /// to open the selected file with it.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void ContextMenu_OnEditScript(object sender, EventArgs e)
    {
      TreeNode node = this.SelectedNode;
      if (node != null && node.Tag is string)
      {
        if ((this.editorPath != "") && (this.editorPath != null))
        {
          try
          {
            // Create parameter string
            //
            string param = "\"";
            param += Convert.ToString(node.Tag);
            param += "\"";

            // Start the configured script editor with the script file.
            //
            using (Process test = Process.Start(this.editorPath, param)) { }
          }
          catch
          {
            // Any failure to start the editor is reported with this one message.
            MessageBox.Show("Invalid script editor pathname.", "Message");
          }
        }
        else
          MessageBox.Show("Script editor not defined", "Message");
      }
    }


    /// <summary>
    /// Redisplay the list of scripts found in the script folders.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void RefreshScripts(object sender, System.EventArgs e)
    {
      CreateScriptFileTree(scriptFolders);
    }

    /// <summary>
    /// Add a tool tip when the mouse is hovering over a node.  Only show
    /// when the node has a path (tag) to the actual script file.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnMouseHover(EventArgs e)
    {
      // Get the node at the current mouse pointer location.
      TreeNode theNode = this.GetNodeAt(this.PointToClient(Control.MousePosition));

      // Set a ToolTip only if the mouse is over a node and there is a parent listed.
      if (theNode != null)
      {
        // The root has no parent, so hovering it leaves the previous tip in place.
        if (theNode.Parent != null)
        {
          if (theNode.Tag is string)
            ToolTip.SetToolTip(this, Convert.ToString(theNode.Tag));
          else
            ToolTip.SetToolTip(this, "");
        }
      }

    }

    /// <summary>
    /// One tooltip serves the whole control, and its text is reset on each hover.
    /// </summary>
    protected System.Windows.Forms.ToolTip ToolTip = new System.Windows.Forms.ToolTip();

    #endregion
    #region Generated code

    /// <summary>
    /// Initialize the editor settings
    /// </summary>
    private void InitializeComponent()
    {
      this.HideSelection = false;
    }
    #endregion
    #region Folder tree handling


    /// <summary>
    /// Adds file to the given node collection
    /// </summary>
    /// <param name="nodeCollection"></param>
    /// <param name="name"></param>
    /// <param name="fullName"></param>
    public void AddFile(TreeNodeCollection nodeCollection, string name, string fullName)
    {
      // See if the file is already in the collection
      foreach (TreeNode child in nodeCollection)
        if (child.Tag != null)
          if (((string)child.Tag).Equals(fullName))
            return;

      // Define the node text, tag, and image at time of creation
      //
      TreeNode newNode = nodeCollection.Add(name);
      newNode.Tag = fullName;
      newNode.ImageIndex = 4;
      newNode.SelectedImageIndex = 4;
    }

    /// <summary>
    /// Add the script files to the script tree
    /// </summary>
    /// <param name="folderNode">Directory node</param>
    /// <param name="strPaths">Script folders (paths)</param>
    /// <param name="p_strExt">File pattern to look for</param>
    /// <returns>True if files found</returns>
    private bool FindScripts(TreeNode folderNode, string[] strPaths, string p_strExt)
    {
      bool found = false;
      for (int i = 0; i < strPaths.Length; i++)
      {
        // Missing folders are skipped silently, while every existing folder gets a node, even with
        // no scripts.
        if (Directory.Exists(strPaths[i]))
        {
          //  Create folder node and add to directory
          //
          TreeNode subFolderNode = new TreeNode(strPaths[i]);
          subFolderNode.ImageIndex = 2;
          subFolderNode.SelectedImageIndex = 2;

          //  Add files found in this directory
          //
          FileInfo[] aFiles = new System.IO.DirectoryInfo(strPaths[i]).GetFiles(p_strExt);
          if (aFiles.Length != 0)
          {
            found = true;
            for (int j = 0; j < aFiles.Length; j++)
              AddFile(subFolderNode.Nodes, aFiles[j].Name, aFiles[j].FullName);
          }

          //  Find any folders in this directory
          //
          DirectoryInfo[] dirs = new DirectoryInfo(strPaths[i]).GetDirectories();
          if (dirs.Length != 0)
          {
            string[] newPaths = new string[dirs.Length];
            for (int j = 0; j < dirs.Length; j++)
              newPaths[j] = strPaths[i] + "\\" + dirs[j].Name;

            //  Look for folders in the folder
            //
            if (FindScripts(subFolderNode, newPaths, p_strExt))
              found = true;
          }

          //  Add it to the drive folders
          //
          folderNode.Nodes.Add(subFolderNode);
        }
      }

      return found;
    }
    #endregion
  }
}
