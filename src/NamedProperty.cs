using System;
using System.Collections.Generic;
using System.Xml;
using Lanralin;

namespace Solvelin.Ace
{
    /// <summary>
    /// represents a named property.
    /// The property can also represent a <c>null</c> value when the type is a reference type
    /// </summary>
    public class NamedProperty : IMziObject, ISaveable, ICloneable
    {
        private NamedProperty()
        {
        }

        /// <summary>
        /// creates a new named property with the specified name
        /// </summary>
        /// <param name="name">name of the property</param>
        /// <param name="type">type pf the property</param>
        /// <param name="value">value of the property</param>
        public NamedProperty(string name, Type type, Object value)
        {
            m_Name = name;
            m_Value = value;
            m_Type = type;
        }

        private string m_Name;
        /// <summary>
        /// name of the property
        /// </summary>
        [Saveable]
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        private Object m_Value;
        /// <summary>
        /// value of the property
        /// </summary>
        public Object Value
        {
            get
            {
                // A string value is taken as serialized text and converted lazily through Type's
                // converter on first read.
                if (m_Value == null)
                    return null;
                if (!(m_Value is string))
                    return m_Value;
                if (m_Type == null)
                    return m_Value;
                System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(m_Type);
                if (converter == null) return m_Value;
                if (!converter.CanConvertFrom(typeof(string))) return m_Value;
                // The converted result replaces the stored string, so later reads skip conversion;
                // invariant culture must match the saving side.
                m_Value = converter.ConvertFromInvariantString(m_Value as string);
                return m_Value;

            }
            set
            {
                m_Value = value;
            }
        }

        private Type m_Type;
        /// <summary>
        /// type of the property
        /// </summary>
        [Saveable]
        public Type Type
        {
            get
            {
                return m_Type;
            }
            set
            {
                m_Type = value;
            }
        }

        /// <summary>
        /// <inheritdoc cref="System.Object.ToString"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? GetType().FullName : Name;
        }

        #region ISaveable Members

        /// <summary>
        /// <inheritdoc cref="ISaveable.DoSave"/>
        /// </summary>
        public bool DoSave
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// <inheritdoc cref="ISaveable.GetXmlElement(XmlDocument, SaveableOption)"/>
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="saveableOption"></param>
        /// <returns></returns>
        public virtual XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption)
        {
            SaveableHelper sh = new SaveableHelper(this);

            if (Serializing != null)
                Serializing(this, EventArgs.Empty);

            XmlElement selement = sh.GetXmlElement(doc);

            // Null values write no Value, so loading yields null again.
            if (this.Value == null) return selement;
            // Boxed values are compared with ==, a reference comparison, so this check does not
            // match equal defaults by value.
            if (Type != null && Type.IsValueType && Util.Reflection.GetDefaultValue(Type) == Value)
            {
                return selement;
            }

            // Types marked SaveAsElement are nested as a child Value element; all others are
            // written as a string attribute. Without a Type the value's own type decides.
            Attribute saWithElementAttribute = Util.Reflection.GetAttribute(typeof(SaveAsElementAttribute), Type ?? Value.GetType());
            if (saWithElementAttribute == null)
            {
                string val = Util.Reflection.GetPropertyString(this, "Value");
                
                if (val == null) return selement;
                selement.SetAttribute("Value", val);
            }
            else
            {
                ISaveable saveable = this.Value as ISaveable;
                if (saveable == null)
                {
                    throw new AceException("This is very strange, object of type {0} is marked with SaveAsElementAttribute but is not saveable", Value.GetType().FullName);
                }
                
                XmlElement vel = saveable.GetXmlElement(doc, SaveableOption.Default);
                XmlElement elTwo = doc.CreateElement("Value");
                elTwo.AppendChild(vel);
                selement.AppendChild(elTwo);
            }
            return selement;
        }

        /// <summary>
        /// <inheritdoc cref="ISaveable.GetXmlElement(XmlDocument)"/>
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public XmlElement GetXmlElement(XmlDocument doc)
        {
            return GetXmlElement(doc, SaveableOption.Default);
        }

        /// <summary>
        /// <inheritdoc cref="ISaveable.Serializing"/>
        /// </summary>
        public event EventHandler Serializing;

        /// <summary>
        /// <inheritdoc cref="ISaveable.Loading"/>
        /// </summary>
        public event EventHandler Loading;

        /// <summary>
        /// <inheritdoc cref="ISaveable.Loaded"/>
        /// </summary>
        public event EventHandler Loaded;

        /// <summary>
        /// <inheritdoc cref="ISaveable.LoadFromElement"/>
        /// </summary>
        /// <param name="xmlElement"></param>
        public virtual void LoadFromElement(XmlElement xmlElement)
        {
            if (Loading != null)
                Loading(this, EventArgs.Empty);

            SaveableHelper sh = new SaveableHelper(this);
            // The flag stays set only while the helper loads, so code reached from property
            // setters can tell a load from a user edit.
            m_IsLoading = true;
            sh.LoadProperties(xmlElement);
            m_IsLoading = false;

            if (Loaded != null)
                Loaded(this, EventArgs.Empty);
        }

        #endregion

        #region ISaveable Members

        /// <summary>
        /// <inheritdoc cref="IMziObject.Id"/>
        /// </summary>
        public string Id
        {
            get
            {
                // An empty Id means named properties are saved without identity.
                return string.Empty;
            }
        }

        /// <summary>
        /// <inheritdoc cref="IMziObject.PropertyChanged" />
        /// </summary>
        public event EventHandler PropertyChanged;

        /// <summary>
        /// <inheritdoc cref="IMziObject.GetCurrentCommands"/>
        /// </summary>
        /// <param name="caller"></param>
        /// <returns></returns>
        public List<ICommand> GetCurrentCommands(Object caller)
        {
            return null;
        }

        #endregion

        #region IMziObject Members

        /// <summary>
        /// <inheritdoc cref="IMziObject.Caption"/>
        /// </summary>
        public string Caption
        {
            get
            {
                return "תכונה עם שם";
            }
            set
            {

            }
        }

        #endregion

        protected bool m_IsLoading;

        #region ICloneable Members

        public Object Clone()
        {
            NamedProperty clone = new NamedProperty();
            clone.Name = this.Name;
            clone.Type = this.Type;
            // Cloneable values are deep-copied; all others are shared between the original and the
            // clone.
            ICloneable cloneableValue = this.Value as ICloneable;
            if (cloneableValue != null)
                clone.Value = cloneableValue.Clone();
            else
                clone.Value = this.Value;
            return clone;
        }

        #endregion
    }
}
