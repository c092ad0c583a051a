using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EVTARIX.ZPortLib;

namespace EVTARIX.ZTool
{
	/// <summary>
	/// A ListView whose chosen cells can be edited in place. Clicking such a cell opens a text box,
	/// or an editable combo box, over it; Enter or leaving it writes the text into the cell, and
	/// Escape cancels.
	/// </summary>
	public class ListViewEx : ListView
	{
		/// <summary>
		/// Maps "row,col" of each editable cell to the value listed in its combo box, or to null for
		/// a plain text cell.
		/// </summary>
		private Dictionary<string, byte[]> cells = new Dictionary<string, byte[]>();
		private Control editor;
		private ListViewItem.ListViewSubItem editCell;

		public void AddEditableCell(int row, int col)
		{
			cells[row + "," + col] = null;
		}

		/// <summary>
		/// The cell's combo box lists the current text of value.
		/// </summary>
		public void AddComboBoxCell(int row, int col, byte[] value)
		{
			cells[row + "," + col] = (value == null) ? new byte[0] : value;
		}

		public void ClearCells()
		{
			EndEdit(false);
			cells.Clear();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			ListViewItem item = GetItemAt(e.X, e.Y);
			if (item == null)
			{
				return;
			}
			int left = item.Bounds.Left;
			for (int col = 0; col < Columns.Count && col < item.SubItems.Count; col++)
			{
				if (e.X < left + Columns[col].Width)
				{
					byte[] value;
					if (cells.TryGetValue(item.Index + "," + col, out value))
					{
						StartEdit(item.SubItems[col], value, new Rectangle(left, item.Bounds.Top, Columns[col].Width, item.Bounds.Height));
					}
					return;
				}
				left += Columns[col].Width;
			}
		}

		private void StartEdit(ListViewItem.ListViewSubItem cell, byte[] value, Rectangle bounds)
		{
			EndEdit(false);
			if (value == null)
			{
				editor = new TextBox();
			}
			else
			{
				ComboBox comboBox = new ComboBox();
				comboBox.DropDownStyle = ComboBoxStyle.DropDown;
				comboBox.Items.Add(ZPort.GetDisplayText(value));
				editor = comboBox;
			}
			editCell = cell;
			editor.Bounds = bounds;
			editor.Text = cell.Text;
			editor.KeyDown += new KeyEventHandler(editor_KeyDown);
			editor.Leave += new EventHandler(editor_Leave);
			Controls.Add(editor);
			editor.BringToFront();
			editor.Focus();
		}

		/// <summary>
		/// Closes the open editor, writing its text into the cell when save is true.
		/// </summary>
		private void EndEdit(bool save)
		{
			Control closing = editor;
			if (closing == null)
			{
				return;
			}
			editor = null;
			if (save)
			{
				editCell.Text = closing.Text;
			}
			Controls.Remove(closing);
			closing.Dispose();
		}

		private void editor_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
			{
				EndEdit(e.KeyCode == Keys.Enter);
				e.Handled = true;
			}
		}

		private void editor_Leave(object sender, EventArgs e)
		{
			EndEdit(true);
		}
	}
}
