/*
 * Wraps the writable public fields of a message object as a list of CustomProperty items and
 * presents them to a property grid through ICustomTypeDescriptor. The constructor looks up each
 * field's description and display mode in two XML node lists, then adds a property wired to this
 * collection's handlers. When an item's value changes, the handler may first resize a following
 * dynamic-length field and then writes the value back into the message object by reflection.
 * Display-mode and update events from items are passed on to this class's subscribers. Field
 * descriptors are built on the first GetProperties(Attribute[]) call and cached until Remove
 * clears them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Xml;
using EVTARIX.ZPortLib;
using EVTARIX.Toolbox;

namespace EVTARIX.ZTool
{
    /// <summary>
    /// Summary description for CustomClass.
    /// </summary>
    public class CustomClass :CollectionBase, ICustomTypeDescriptor
    {
        /// <summary>
        /// Passed to the message box as the source of error messages raised in the value-change
        /// handler.
        /// </summary>
        private const string moduleName = "CustomClass";
        /// <summary>
        /// Child element names read from the XML nodes. If a node lacks the child, SelectSingleNode
        /// returns null and reading InnerText throws.
        /// </summary>
        private const string XML_TAG_NAME_NAME = "name";
        private const string XML_TAG_DESC_NAME = "summary";
        private const string XML_TAG_MODE_NAME = "mode";
        #region Event Handler
        public delegate void PropUpdatedEventHandler();
        /// <summary>
        /// Raised with no arguments when a dependent field's length changes, when a display mode
        /// changes, or when an item reports its own update, so subscribers must re-read the data
        /// themselves.
        /// </summary>
        public event PropUpdatedEventHandler OnPropUpdatedHandler;

        public delegate void ModeUpdateEventHandler(string paramName, string mode);
        public event ModeUpdateEventHandler OnModeUpdateHandler;
        #endregion

        /// <summary>
        /// Used only to show errors caught in Value_OnValueChangedHandler.
        /// </summary>
        private EVTARIX.Toolbox.MsgBox msgBox = new MsgBox(); 
        private object messageObject;
        /// <summary>
        /// Nodes with "name" and "summary" children, searched for both the message type and each
        /// field.
        /// </summary>
        private XmlNodeList nlDescription;
        /// <summary>
        /// Nodes with "name" and "mode" children, matched against the field keys built in the
        /// constructor.
        /// </summary>
        private XmlNodeList nlDisplayMode;
        private string msgDesc;
        /// <summary>
        /// Cached descriptors. Null means GetProperties(Attribute[]) rebuilds them on its next
        /// call.
        /// </summary>
        private PropertyDescriptorCollection pdcFields;

        /// <summary>
        /// msgObj must not be null. The message description is read before the fields. Readonly
        /// fields are skipped, so each remaining public field becomes one property, in reflection
        /// order.
        /// </summary>
        public CustomClass(object msgObj, XmlNodeList nlDesc, XmlNodeList nlCfg)
        {
            this.messageObject = msgObj;
            this.nlDescription = nlDesc;
            this.nlDisplayMode = nlCfg;
            this.msgDesc = GetMsgDescription(msgObj);
            
            foreach(FieldInfo fieldInfo in msgObj.GetType().GetFields())
            {
                if(!fieldInfo.IsInitOnly)
                {
                    string fieldDesc = this.GetParamDescription(fieldInfo);
                    // The key is the declaring type's full name plus the field name. For example,
                    // field Len in Ns.Msg gives "Ns.Msg.Len", and a nested type shows as
                    // "Ns.Outer+Msg.Len".
                    string fieldDisplayMode = this.GetDisplayMode(fieldInfo.DeclaringType + "." + fieldInfo.Name);
                    // The description is null when no node matches, and the display mode is ""
                    // when none is configured.
                    CustomProperty customProp = new CustomProperty(fieldInfo.Name,
                                                                   fieldDesc,
                                                                   "Message Parameters",
                                                                   fieldInfo,
                                                                   messageObject,
                                                                   fieldDisplayMode);
                    this.Add(customProp);                    

                }
            }
            
        }

        #region Custom Methods
        /// <summary>
        /// Remove Custom Property by name
        /// </summary>
        public void Remove(string Name)
        {
            // Only the first property with a matching name is removed; returning at once also
            // avoids changing the list while enumerating it. The later properties move up, so
            // their indexes and the cached descriptors are renewed.
            foreach(CustomProperty value in List)
            {
                // The names are compared with ordinal, case-sensitive string equality.
                if(value.Name == Name)
                {
                    List.Remove(value);
                    for (int i = 0; i < this.Count; i++)
                        this[i].Index = i;
                    pdcFields = null;
                    return;
                }
            }            
        }
        #endregion
        
        #region Item Overload
        /// <summary>
        /// Indexer to the collection
        /// </summary>
        public CustomProperty this[int index]
        {
            get
            {
                return (CustomProperty) List[index];
            }
            // The setter stores the item as given. It does not subscribe to the item's events, set
            // its Index, or clear pdcFields, as Add and Remove do.
            set
            {
                List[index] = value;
            }       
        }

        public object MessageObject
        {
            get { return messageObject; }
        }

        public string MessageDescription
        {
            get { return this.msgDesc; }
        }
        #endregion
        
        #region ICustomTypeDescriptor Implementation
        /// <summary>
        /// Called to get the class name
        /// </summary>
        public string GetClassName()
        {
            // The pass-through methods pass noCustomTypeDesc as true, so TypeDescriptor reads this
            // class's own metadata instead of calling back into these methods, which would
            // recurse.
            return TypeDescriptor.GetClassName(this, true);
        }
        /// <summary>
        /// Called to get the attributes
        /// </summary>
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }
        /// <summary>
        /// Called to get the component name
        /// </summary>
        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        /// <summary>
        /// Called to get the converter
        /// </summary>
        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }
        /// <summary>
        /// Called to get the default event
        /// </summary>
        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }
        /// <summary>
        /// Called to get the default property
        /// </summary>
        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
            }
            
        /// <summary>
        /// Called to get the editor
        /// </summary>
        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        /// <summary>
        /// Called to get the events
        /// </summary>
        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }
        /// <summary>
        /// Called to get the events
        /// </summary>
        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }
        /// <summary>
        /// Called to get the properties
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The descriptor collection is built once and cached until a property is removed, so
            // attributes passed on later calls are ignored.
            if (pdcFields == null)
            {
                // Each item gets one descriptor in list order, so descriptor i matches this[i].
                PropertyDescriptor[] props = new PropertyDescriptor[this.Count];
                for (int i=0; i<this.Count; i++)
                {
                    CustomProperty cp = this[i];
                    // Only the first custom attribute on the field's type is checked below. If an
                    // enum carries another attribute first, it does not get the flags editor.
                    object[] objType = cp.ParamFieldInfo.FieldType.GetCustomAttributes(true);
                    if(objType.Length > 0)
                    {
                        // Attribute equality compares the attribute type and its field values.
                        // FlagsAttribute has no fields, so any FlagsAttribute instance matches.
                        if(objType[0].Equals(new System.FlagsAttribute()))
                        {
                            // The attributes argument must not be null on this path. The editor is
                            // appended after a copy: with 2 attributes passed, u has 3, with the
                            // editor at index 2, and the caller's array is left unchanged.
                            Attribute[] u = new Attribute[attributes.Length+1];
                            Array.Copy(attributes, u, attributes.Length);
                            u[attributes.Length] = new System.ComponentModel.EditorAttribute(typeof(FlagEnumUIEditor), typeof(UITypeEditor));
                            props[i] = new CustomPropertyDescriptor(ref cp, u);
                        }
                        else
                        {
                            props[i] = new CustomPropertyDescriptor(ref cp, attributes);
                        }
                    }
                    else
                    {
                        props[i] = new CustomPropertyDescriptor(ref cp, attributes);
                    }
                }
                // This collection is returned by later calls regardless of their attributes.
                pdcFields = new PropertyDescriptorCollection(props);
            }
            return pdcFields;
        }
        /// <summary>
        /// Called to get the properties
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {            
            // Returns the class's own public properties, such as MessageObject and
            // MessageDescription, not the per-field descriptors.
            return TypeDescriptor.GetProperties(this, true);
        }
        /// <summary>
        /// Called to get the property owner
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every descriptor is owned by the collection itself, not by the message object.
            return this;
        }
        #endregion
        #region Event Handling_OnValueChangedHandler
        /// <summary>
        /// Value_OnValueChangedHandler
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        private void Value_OnValueChangedHandler(int index, Object value)
        {           
            //Update data for Dynamic Length parameter.
            try
            {
                // Only a following item can be dynamic-length. With Count 3 and index 2, the
                // length step is skipped.
                if( this.Count > (index + 1) )
                {
                    if( this[index + 1].IsDynamicLength)
                    {
                        // Only Byte or UInt16 fields act as length fields. For example, a byte
                        // value of 5 calls SetLength(5) on the next property.
                        if( this[index].ParamType.Equals(Type.GetType("System.Byte")) ||
                            this[index].ParamType.Equals(Type.GetType("System.UInt16"))
                          )
                        {
                            this[index + 1].SetLength(Convert.ToInt32(value));
                            // This event is raised before the new value is stored in the message
                            // object by SetValue below.
                            if(OnPropUpdatedHandler != null)
                            {
                                this.OnPropUpdatedHandler();
                            }
                        }
                    }
                }            
                // SetValue throws if the value does not fit the field's type, and that exception
                // is caught below.
                this[index].ParamFieldInfo.SetValue(messageObject, value);
            }
            catch(Exception ex)
            {
                // Any exception, including one from SetLength or from a subscriber, is shown to
                // the user and not rethrown. The field keeps its old value if the exception occurs
                // before SetValue.
                string msg = "Error In Value On Value Changed Handler" +
                             System.Environment.NewLine +
                             ex.Message +                             
                             System.Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, 
                                  MsgBox.MsgTypes.Error, 
                                  msg, 
                                  moduleName);                
            }
        }
        /// <summary>
        /// Value_OnDisplayChangedHandler
        /// </summary>        
        private void Value_OnDisplayChangedHandler(string paramName, string mode)
        {
            // The mode event is raised first, then the general update event.
            if(OnModeUpdateHandler != null)
            {
                OnModeUpdateHandler(paramName, mode);
            }
            if(OnPropUpdatedHandler != null)
            {       
                this.OnPropUpdatedHandler();
            }
        }

        private void Value_OnPropUpdatedHandler()
        {
            if(OnPropUpdatedHandler != null)
            {                            
                this.OnPropUpdatedHandler();
            }
        }
        #endregion

        #region class methods
        private string GetParamDescription(FieldInfo fi)
        {
            foreach(XmlNode node in nlDescription)
            {
                // Uses the same key format as the constructor, compared exactly.
                if(node.SelectSingleNode(XML_TAG_NAME_NAME).InnerText == (fi.DeclaringType + "." + fi.Name))
                {
                    // For example, "System.UInt16" becomes "UInt16", and a nested enum
                    // "Ns.Msg+Kind" becomes "Kind". Without a '+', IndexOf returns -1, so the
                    // substring starts at 0 and the whole name is kept. The result is the type
                    // name, a period and two spaces, then the summary text.
                    string sType = fi.FieldType.ToString().Replace("System.","");
                    sType = sType.Substring(sType.IndexOf('+') + 1);
                    return sType + ".  " + node.SelectSingleNode(XML_TAG_DESC_NAME).InnerText;                                        
                }
            }            
            // Null becomes the property's description when no node matches.
            return null;
        }
        private string GetMsgDescription(object msg)
        {
            foreach(XmlNode node in nlDescription)
            {
                if(node.SelectSingleNode(XML_TAG_NAME_NAME).InnerText == msg.GetType().ToString())
                {
                    // For example, type "Ns.Msg" yields "Msg:", a newline, four spaces, then the
                    // summary. A nested type such as "Ns.Outer+Msg" keeps "Outer+Msg".
                    return msg.GetType().ToString().Substring(msg.GetType().ToString().LastIndexOf('.') + 1) + ":" + 
                           "\n" + "    " +
                           node.SelectSingleNode(XML_TAG_DESC_NAME).InnerText;                                        
                }
            }            
            return null;
        }

        private string GetDisplayMode(string fieldName)
        {
            foreach(XmlNode node in nlDisplayMode)
            {
                if(node.SelectSingleNode(XML_TAG_NAME_NAME).InnerText.Equals(fieldName))
                {
                    return node.SelectSingleNode(XML_TAG_MODE_NAME).InnerText;
                }
            }
            // Fields without a configured mode get an empty string, never null.
            return "";
        }
        /// <summary>
        /// Add Custom Property
        /// </summary>
        /// <param name="Value"></param>
        void Add(CustomProperty Value) 
        {            
            // Items enter the list only through this private method, so every item added by the
            // constructor reports back to this collection's handlers.
            Value.OnValueChangedHandler  += new CustomProperty.ValueChangedEventHandler(Value_OnValueChangedHandler);
            Value.OnDisplayChangedHandler+= new CustomProperty.DisplayChangedEventHandler(Value_OnDisplayChangedHandler);
            Value.OnPropUpdatedHandler   += new CustomProperty.PropUpdatedEventHandler(Value_OnPropUpdatedHandler);
            // Index is the position at insertion, and the change handler uses it to find the
            // following field; Remove renews it.
            Value.Index = List.Count;
            // Index is the item's position at insertion. The change handler uses it to find the
            // following field, and Remove renumbers it.
            List.Add(Value);
        }
        #endregion
    }
}
