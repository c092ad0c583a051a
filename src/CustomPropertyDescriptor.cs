/*
 * Presents one CustomProperty to a property grid as a PropertyDescriptor. Name, description and
 * category come from the wrapped property, and reads and writes go through its Value property, so
 * the Dec/Hex formatting and parsing there also apply here.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace EVTARIX.ZTool
{
	public class CustomPropertyDescriptor : PropertyDescriptor
	{
		private CustomProperty m_Property;
		public CustomPropertyDescriptor(ref CustomProperty myProperty,
			Attribute[] attrs) : base(myProperty.Name, attrs)
		{
			m_Property = myProperty;
		}

		public MenuItem[] DisplayFormatMenu
		{
			get { return m_Property.DisplayFormatMenu; }
		}

		#region PropertyDescriptor specific
		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override Type ComponentType
		{
			get { return null; }
		}

		/// <summary>
		/// Numbers report String because Value returns formatted text such as "0xFF"; object fields
		/// report byte[] because CustomProperty stores byte arrays for them.
		/// </summary>
		public override Type PropertyType
		{
			get
			{
				if (m_Property.IsNumber())
				{
					return System.Type.GetType("System.String");
				}
				else if (m_Property.ParamType.Equals(System.Type.GetType("System.Object")))
				{
					return System.Type.GetType("System.Byte[]");
				}
				else
				{
					return (m_Property.ParamType);
				}
			}
		}

		/// <summary>
		/// The component argument is ignored; the value comes only from the wrapped property.
		/// </summary>
		public override object GetValue(object component)
		{
			return m_Property.Value;
		}

		public override string Description
		{
			get { return m_Property.Description; }
		}

		public override string Category
		{
			get { return m_Property.Category; }
		}

		public override string DisplayName
		{
			get { return m_Property.Name; }
		}

		public override bool IsReadOnly
		{
			get { return false; }
		}

		public override void ResetValue(object component)
		{
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}

		/// <summary>
		/// Text is parsed in the current Dec/Hex mode; bad text throws from here.
		/// </summary>
		public override void SetValue(object component, object val)
		{
			m_Property.Value = val;
		}
		#endregion
	}
}
