using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace EVTARIX.ZTool
{
	/// <summary>
	/// Grid editor for [Flags] enum fields: a drop-down checked list of the enum's values. The new
	/// value is the OR of the checked ones.
	/// </summary>
	public class FlagEnumUIEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService edSvc = (provider == null) ? null :
				(IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (edSvc == null || !(value is Enum))
			{
				return value;
			}

			Type enumType = value.GetType();
			ulong current = Convert.ToUInt64(value);
			CheckedListBox list = new CheckedListBox();
			list.CheckOnClick = true;
			foreach (object item in Enum.GetValues(enumType))
			{
				ulong bits = Convert.ToUInt64(item);
				// The zero value has no bit to check.
				if (bits != 0)
				{
					list.Items.Add(item, (current & bits) == bits);
				}
			}

			edSvc.DropDownControl(list);

			ulong result = 0;
			foreach (object item in list.CheckedItems)
			{
				result |= Convert.ToUInt64(item);
			}
			return Enum.ToObject(enumType, result);
		}
	}
}
