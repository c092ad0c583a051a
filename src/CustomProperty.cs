using System;
using System.Windows.Forms;
using System.Reflection;

using EVTARIX.Toolbox;

namespace EVTARIX.ZTool
{
	/// <summary>
	/// Wraps one public field of obj as an editable grid property. Numeric fields are held as the
	/// typed value but shown and entered as dec or hex strings; byte arrays get Edit and Clear menu
	/// items.
	/// </summary>
	public class CustomProperty
	{
		#region Member data

		public delegate void ValueChangedEventHandler(int index, object val);

		public delegate void DisplayChangedEventHandler(string paramName, string mode);

		public delegate void PropUpdatedEventHandler();

		public event ValueChangedEventHandler OnValueChangedHandler;

		public event DisplayChangedEventHandler OnDisplayChangedHandler;

		public event PropUpdatedEventHandler OnPropUpdatedHandler;

		/// <summary>
		/// Module name
		/// </summary>
		private const string moduleName = "CustomProperty";

		private MsgBox msgBox = new MsgBox();

		private string sName = string.Empty;
		private string sDesc = string.Empty;
		private string sCat = string.Empty;
		private object paramValue;
		private int length;
		private int index;
		private FieldInfo fieldInfo;
		private bool isDynamicLen;
		/// <summary>
		/// For numbers, slot 0 is Dec and slot 1 is Hex; for byte arrays, and fields declared as
		/// object, the same slots hold Edit and Clear. Stays null for other types.
		/// </summary>
		private MenuItem[] displayFmts;
		private object obj;

		private const int DEC_INDEX = 0;
		private const int HEX_INDEX = 1;
		#endregion

		public CustomProperty(string sName, string sDesc, string sCat,
			FieldInfo fi, object obj, string dispMode)
		{
			this.sName = sName;
			this.sDesc = sDesc;
			this.sCat = sCat;
			this.fieldInfo = fi;
			// GetLength may set the field to null when the array is 255 or longer, so it must run
			// before the field value is read below.
			this.length = GetLength(fi, obj);
			this.obj = obj;

			// We need to create the proper menus
			if (IsNumber())
			{
				displayFmts = new MenuItem[2];
				displayFmts[DEC_INDEX] = new MenuItem("Dec",
					new EventHandler(ContextMenuParamDec_OnClick));
				displayFmts[DEC_INDEX].RadioCheck = true;

				displayFmts[HEX_INDEX] = new MenuItem("Hex",
					new EventHandler(ContextMenuParamHex_OnClick));
				displayFmts[HEX_INDEX].RadioCheck = true;

				// Set the selected for the display format
				if (dispMode.ToUpper() == "HEX")
				{
					SelectMenuItem(displayFmts[HEX_INDEX]);
				}
				else
				{
					// Default to dec
					SelectMenuItem(displayFmts[DEC_INDEX]);
				}
			}
			else if (fieldInfo.FieldType.Equals(System.Type.GetType("System.Byte[]")) ||
			         fieldInfo.FieldType.Equals(System.Type.GetType("System.Object")))
			{
				displayFmts = new MenuItem[2];
				displayFmts[DEC_INDEX] = new MenuItem("Edit",
					new EventHandler(ContextMenuParamEdit_OnClick));

				displayFmts[HEX_INDEX] = new MenuItem("Clear",
					new EventHandler(ContextMenuParamClear_OnClick));
			}

			// The menus must exist before this assignment, because the Value setter reads the Hex
			// check state of displayFmts.
			this.Value = GetDefaultValue(fi, fi.GetValue(obj));

			// The current stored value is the correct param to use
			this.ParamFieldInfo.SetValue(obj,
				GetDefaultValue(fi, fi.GetValue(obj)));

			// we need to add a note for dynamic length array types
			if (length == 0)
			{
				this.sDesc += " (Note: Use length field above to enter the length first.)";
				isDynamicLen = true;
			}
			else
			{
				isDynamicLen = false;
			}
		}

		/// <summary>
		/// Only acts on dynamic-length fields. Resizes the array to len and keeps the leading
		/// min(old, new) elements, e.g. going from 4 to 2 keeps 2 and going from 2 to 4 keeps 2 and
		/// zero-fills the rest.
		/// </summary>
		public void SetLength(int len)
		{
			int cpyLen = 0;

			if (isDynamicLen)
			{
				// Only copy history if there is some
				if (length >= len)
				{
					cpyLen = len;
				}
				else
				{
					cpyLen = length;
				}

				// Set the new length
				length = len;

				// We need to create new arrays, to set the new length
				if (fieldInfo.FieldType.Equals(System.Type.GetType("System.Byte[]")))
				{
					byte[] newArr = new byte[length];

					// Only copy history if there is some
					if (cpyLen > 0)
					{
						Array.Copy((byte[])paramValue, 0, newArr, 0, cpyLen);
					}

					// Goes through the Value setter so the value-changed event fires with the
					// resized array.
					Value = newArr;
				}
				else if (fieldInfo.FieldType.Equals(System.Type.GetType("System.UInt16[]")))
				{
					UInt16[] newArr = new UInt16[length];

					// Only copy history if there is some
					if (cpyLen > 0)
					{
						Array.Copy((UInt16[])paramValue, 0, newArr, 0, cpyLen);
					}

					Value = newArr;
				}
				else if (fieldInfo.FieldType.Equals(System.Type.GetType("System.Object")))
				{
					byte[] newArr = new byte[length];

					if (cpyLen > 0)
					{
						Array.Copy((byte[])paramValue, 0, newArr, 0, cpyLen);
					}

					Value = newArr;
				}
			}
		}

		public int Index
		{
			get { return index; }
			set { index = value; }
		}

		public bool IsDynamicLength
		{
			get { return isDynamicLen; }
		}

		public string Name
		{
			get { return sName; }
		}

		public string Description
		{
			get { return sDesc; }
		}

		public string Category
		{
			get { return sCat; }
		}

		public FieldInfo ParamFieldInfo
		{
			get { return fieldInfo; }
		}

		public object Value
		{
			get
			{
				// Dec shows the plain value; Hex shows "0x" plus upper-case digits, e.g. 255 gives
				// "0xFF" and an Int16 of -1 gives "0xFFFF". The Dec check state is read, so the
				// menus must exist.
				if (IsNumber())
				{
					if (displayFmts[DEC_INDEX].Checked)
					{
						return paramValue.ToString();
					}
					else
					{
						return "0x" + ((IFormattable)paramValue).ToString("X", null);
					}
				}
				else
				{
					return paramValue;
				}
			}

			set
			{
				if (IsNumber())
				{
					// Removes only a lower-case "0x" prefix. Text is parsed in the base of the current
					// menu choice, so "10" is 16 in Hex mode; a number, as the constructor passes,
					// is always decimal. Convert throws on bad or out-of-range text and the value
					// stays unchanged.
					string sVal = value.ToString().Replace("0x", "");
					int numBase;

					if (displayFmts[HEX_INDEX].Checked && value is string)
					{
						// Hex
						numBase = 16;
					}
					else
					{
						// Dec
						numBase = 10;
					}

					if (fieldInfo.FieldType.Equals(System.Type.GetType("System.Byte")))
					{
						paramValue = Convert.ToByte(sVal, numBase);
					}
					else if (fieldInfo.FieldType.Equals(System.Type.GetType("System.Int16")))
					{
						paramValue = Convert.ToInt16(sVal, numBase);
					}
					else if (fieldInfo.FieldType.Equals(System.Type.GetType("System.UInt16")))
					{
						paramValue = Convert.ToUInt16(sVal, numBase);
					}
					else if (fieldInfo.FieldType.Equals(System.Type.GetType("System.UInt32")))
					{
						paramValue = Convert.ToUInt32(sVal, numBase);
					}
					else if (fieldInfo.FieldType.Equals(System.Type.GetType("System.UInt64")))
					{
						paramValue = Convert.ToUInt64(sVal, numBase);
					}
				}
				else if (fieldInfo.FieldType.Equals(System.Type.GetType("System.Byte[]")))
				{
					paramValue = (byte[])value;
				}
				else if (fieldInfo.FieldType.Equals(System.Type.GetType("System.UInt16[]")))
				{
					paramValue = (UInt16[])value;
				}
				else if (fieldInfo.FieldType.Equals(System.Type.GetType("System.Object")))
				{
					paramValue = (byte[])value;
				}
				else if (fieldInfo.FieldType.BaseType.Equals(System.Type.GetType("System.Enum")))
				{
					paramValue = value;
				}
				else
				{
					throw (new Exception("Invalid value"));
				}

				// Call the event function that wants to know about this change
				if (this.OnValueChangedHandler != null)
					this.OnValueChangedHandler(this.index, paramValue);
			}
		}

		public Type ParamType
		{
			get { return (this.fieldInfo.FieldType); }
		}

		public MenuItem[] DisplayFormatMenu
		{
			get { return displayFmts; }
		}

		public bool IsNumber()
		{
			if (fieldInfo.FieldType.Equals(System.Type.GetType("System.Byte")) ||
			    fieldInfo.FieldType.Equals(System.Type.GetType("System.Int16")) ||
			    fieldInfo.FieldType.Equals(System.Type.GetType("System.UInt16")) ||
			    fieldInfo.FieldType.Equals(System.Type.GetType("System.UInt32")) ||
			    fieldInfo.FieldType.Equals(System.Type.GetType("System.UInt64")))
			{
				return (true);
			}
			else
			{
				return (false);
			}
		}

		/// <summary>
		/// Returns 1 for scalars, the element count for arrays, or 0 to mark a dynamic array.
		/// Fields declared as object are treated as byte arrays.
		/// </summary>
		private int GetLength(FieldInfo fi, object obj)
		{
			int len = 1;

			try
			{
				if (fi.FieldType.Equals(System.Type.GetType("System.Byte[]")))
				{
					byte[] arr = (byte[])fi.GetValue(obj);
					len = arr.Length;
				}
				else if (fi.FieldType.Equals(System.Type.GetType("System.UInt16[]")))
				{
					UInt16[] arr = (UInt16[])fi.GetValue(obj);
					len = arr.Length;
				}
				else if (fi.FieldType.Equals(System.Type.GetType("System.Object")))
				{
					byte[] arr = (byte[])fi.GetValue(obj);
					len = arr.Length;
				}

				// Make sure this isn't a byte array type that has invalid length
				if (len >= 255)
				{
					fi.SetValue(obj, null);
					len = 0; // Dynamic array
				}
			}
			catch
			{
				len = 0;     // Dynamic array
			}

			return (len);
		}

		private object GetDefaultValue(FieldInfo fi, object paramValue)
		{
			try
			{
				// Set enumeration to the first entry predefined value, if wasn't set in param file
				if (fi.FieldType.BaseType.Equals(System.Type.GetType("System.Enum")) &&
				    (Convert.ToInt32(paramValue) == 0))
				{
					// Set to the predefined enum 0
					FieldInfo[] fieldArray = fi.FieldType.GetFields(BindingFlags.Public | BindingFlags.Static);

					// Set to the first enum value
					return (fieldArray[0].GetValue(null));
				}
			}
			catch
			{
			}

			// Set to the default value from class param file
			return (paramValue);
		}

		private void ContextMenuParamDec_OnClick(Object sender, EventArgs e)
		{
			this.SelectMenuItem(this.displayFmts[DEC_INDEX]);

			// Call the event function that wants to know about this change
			if (this.OnDisplayChangedHandler != null)
				this.OnDisplayChangedHandler(this.fieldInfo.DeclaringType + "." + this.fieldInfo.Name, "DEC");
		}

		private void ContextMenuParamHex_OnClick(Object sender, EventArgs e)
		{
			this.SelectMenuItem(this.displayFmts[HEX_INDEX]);

			// Call the event function that wants to know about this change
			if (this.OnDisplayChangedHandler != null)
				this.OnDisplayChangedHandler(this.fieldInfo.DeclaringType + "." + this.fieldInfo.Name, "HEX");
		}

		private void ContextMenuParamEdit_OnClick(Object sender, EventArgs e)
		{
			string strMsg;

			try
			{
				byte[] paramIn = (byte[])this.Value;

				// Get the parameter data from the parameter editor
				FormDataEditor dataEditor = new FormDataEditor();
				if (dataEditor.LoadData(paramIn))
				{
					dataEditor.ShowDialog();

					// Did the array change?
					bool changed = false;
					int index = 0;
					// Walks dataNew by index into paramIn; if dataNew is longer than paramIn,
					// the index error falls to the catch and the change is not saved.
					foreach (byte val in dataEditor.dataNew)
					{
						if (val != paramIn[index++])
						{
							changed = true;
							break;
						}
					}

					if (changed)
					{
						// Save the new array
						this.ParamFieldInfo.SetValue(obj, dataEditor.dataNew);
						// Stores the array directly, with no value-changed event; only
						// OnPropUpdatedHandler runs, and it throws if nothing is subscribed.
						paramValue = dataEditor.dataNew;

						this.OnPropUpdatedHandler();
					}
				}
			}
			catch (Exception ex)
			{
				strMsg = "Error In Context Menu Param Edit On Click" +
					Environment.NewLine + ex.Message + Environment.NewLine;

				msgBox.UserMsgBox(SharedObjects.mainWin,
					MsgBox.MsgTypes.Error, strMsg, moduleName);
			}
		}

		private void ContextMenuParamClear_OnClick(Object sender, EventArgs e)
		{
			string strMsg;

			try
			{
				byte[] paramIn = (byte[])this.Value;

				// Make sure there is some data to clear
				if (paramIn == null)
				{
					strMsg = "No Data Is Available To Clear" +
						Environment.NewLine + "Check If The Data Length Is Set To Zero" +
						Environment.NewLine;

					msgBox.UserMsgBox(SharedObjects.mainWin,
						MsgBox.MsgTypes.Error, strMsg, moduleName);
					return;
				}

				// Make sure there is some data to clear
				if (paramIn.Length == 0)
				{
					strMsg = "Cannot Clear Data" +
						Environment.NewLine + "The Data Length Is Set To Zero" +
						Environment.NewLine;

					msgBox.UserMsgBox(SharedObjects.mainWin,
						MsgBox.MsgTypes.Error, strMsg, moduleName);
					return;
				}

				// Overwrite the section of data selected with zeros
				int index = 0;
				// Zeros the array in place, so the field array held by obj changes even before
				// SetValue.
				foreach (byte val in paramIn)
				{
					paramIn[index++] = 0;
				}

				// Save the new array
				this.ParamFieldInfo.SetValue(obj, paramIn);
				paramValue = paramIn;

				this.OnPropUpdatedHandler();
			}
			catch (Exception ex)
			{
				strMsg = "Error In Context Menu Param Clear On Click" +
					Environment.NewLine + ex.Message + Environment.NewLine;

				msgBox.UserMsgBox(SharedObjects.mainWin,
					MsgBox.MsgTypes.Error, strMsg, moduleName);
			}
		}

		private void SelectMenuItem(MenuItem miSelected)
		{
			if (displayFmts != null)
			{
				foreach (MenuItem item in displayFmts)
				{
					if (item == miSelected)
					{
						item.Checked = true;
					}
					else
					{
						item.Checked = false;
					}
				}
			}
		}
	}
}
