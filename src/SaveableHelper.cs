/*
 * Saves an object's properties into an XmlElement named after its encoded type name, and loads
 * them back into the same object. A property is saved if it is on the white list or is public and
 * carries a Saveable attribute with DoSave set. It becomes an attribute when it converts to a
 * string, and a child element when it is a SaveAsElement string (as CDATA), an XmlElement or an
 * ISaveable. On load, child elements are read first, in an order that honours DependsOn, and
 * attributes are set afterwards by name through reflection. An optional callback sees properties
 * first and, by setting Handled, can take over how attributes are written and read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Xml;
using Lanralin;

namespace Solvelin.Ace
{
    /// <summary>
    /// Saves the saveable properties of an object to an xml element and loads them back
    /// </summary>
    public class SaveableHelper
    {
        /// <summary>
        /// Every save and load works on the runtime type of this object, so it must not be null.
        /// </summary>
        private object m_Object;
        private SaveablePropertyCallback m_SaveablePropertyCallback;
        /// <summary>
        /// These names are written as attributes before the attribute-driven pass, whether or not
        /// the properties carry Saveable; GetNamedProperty also finds them when they are not
        /// public.
        /// </summary>
        private Collection<string> m_WhiteList = new Collection<string>();

        public SaveableHelper(object obj)
        {
            m_Object = obj;
        }

        public object Object
        {
            get { return m_Object; }
        }

        public Collection<string> WhiteList
        {
            get { return m_WhiteList; }
        }

        public SaveablePropertyCallback PropertyCallback
        {
            get { return m_SaveablePropertyCallback; }
            set { m_SaveablePropertyCallback = value; }
        }

        /// <summary>
        /// Compares names exactly and case-sensitively, returning on the first match; an empty list
        /// gives false.
        /// </summary>
        private static bool IsInList(List<string> al, string propertyName)
        {
            foreach (string name in al)
            {
                if (name == propertyName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The callback gets the first chance to write the property. If it sets Handled, nothing is
        /// written. A null string form writes no attribute at all, and an empty Id is also left
        /// out, so a later load does not set an empty Id.
        /// </summary>
        private void SetSingleProperty(string propName, XmlElement el)
        {
            if (m_SaveablePropertyCallback != null)
            {
                SaveablePropertyInfo spi = new SaveablePropertyInfo(m_Object, propName, el);
                m_SaveablePropertyCallback.DynamicInvoke(spi);
                if (spi.Handled)
                {
                    return;
                }
            }
            string value = Util.Reflection.GetPropertyString(m_Object, propName);
            if (value == null)
            {
                return;
            }
            if (propName == "Id" && string.IsNullOrEmpty(value))
            {
                return;
            }
            el.SetAttribute(propName, value);
        }

        public XmlElement GetXmlElement(XmlDocument doc)
        {
            if (doc == null)
            {
                throw new AceNullParameterException("doc");
            }
            Type type = m_Object.GetType();
            XmlElement element;
            try
            {
                // Encoding escapes characters such as the backquote and brackets in generic type
                // names that an XML name cannot hold; CreateBareFromElement decodes the name back.
                element = doc.CreateElement(XmlConvert.EncodeName(type.FullName));
            }
            catch (XmlException ex)
            {
                throw new Lanralin.AceException(string.Format("Cannot create an element {0}. {1}", type.FullName, ex.Message));
            }
            foreach (string name in m_WhiteList)
            {
                SetSingleProperty(name, element);
            }
            foreach (PropertyInfo pi in type.GetProperties())
            {
                Attribute attr = Util.Reflection.GetAttribute(typeof(SaveableAttribute), pi);
                // Properties without Saveable are still offered to the callback with the element,
                // so it can write them itself; Handled is not checked here.
                if (attr == null)
                {
                    if (m_SaveablePropertyCallback != null)
                    {
                        SaveablePropertyInfo spi = new SaveablePropertyInfo(m_Object, pi.Name, element);
                        m_SaveablePropertyCallback.DynamicInvoke(spi);
                    }
                    continue;
                }
                SaveableAttribute saveable = attr as SaveableAttribute;
                if (saveable == null || !saveable.DoSave)
                {
                    continue;
                }
                object value = pi.GetValue(m_Object, null);
                // False when SaveAsElement is on the property's declared type, on the property
                // itself, or on the runtime type of the value; only then are the element forms
                // below used.
                if (CanConvertToString(pi, value))
                {
                    SetSingleProperty(pi.Name, element);
                }
                else if (value is string)
                {
                    XmlElement propElement = doc.CreateElement(pi.Name);
                    // Strings marked to save as elements go into CDATA, which keeps markup
                    // characters and line breaks as they are. A "]]>" cannot stand inside one
                    // section, so the text is cut after each "]]" into sections that load joins.
                    string text = value as string;
                    int cut;
                    // For example, "a]]>b" gives cut 1, a first section "a]]" and a remaining
                    // ">b", and loading reads the joined text "a]]>b".
                    while ((cut = text.IndexOf("]]>", StringComparison.Ordinal)) >= 0)
                    {
                        propElement.AppendChild(doc.CreateCDataSection(text.Substring(0, cut + 2)));
                        text = text.Substring(cut + 2);
                    }
                    XmlCDataSection cdata = doc.CreateCDataSection(text);
                    propElement.AppendChild(cdata);
                    element.AppendChild(propElement);
                }
                else if (value is XmlElement)
                {
                    XmlElement propElement = doc.CreateElement(pi.Name);
                    // The copy is wrapped in an element named after the property, and LoadProperty
                    // later restores its first child element.
                    propElement.AppendChild(Lanralin.Misc.Misc.CopyXmlElement(value as XmlElement, doc));
                    element.AppendChild(propElement);
                }
                else
                {
                    // A value that fits none of the forms, including null, writes nothing for this
                    // property.
                    ISaveable saveableValue = value as ISaveable;
                    if (saveableValue != null)
                    {
                        XmlElement propElement = doc.CreateElement(pi.Name);
                        propElement.AppendChild(saveableValue.GetXmlElement(doc));
                        element.AppendChild(propElement);
                    }
                }
            }
            return element;
        }

        /// <summary>
        /// Non-public properties are found as well. An unknown name gives null, and the caller
        /// skips it.
        /// </summary>
        private NamedProperty GetNamedProperty(string name)
        {
            Type type = m_Object.GetType();
            PropertyInfo pi = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (pi == null)
            {
                return null;
            }
            object value = pi.GetValue(m_Object, null);
            return new NamedProperty(name, pi.PropertyType, value);
        }

        /// <summary>
        /// Selects the same properties as GetXmlElement but returns their raw values and types
        /// without converting them. The callback gets a null element for properties without
        /// Saveable.
        /// </summary>
        public NamedPropertyCollection GetNamedProperties()
        {
            Type type = m_Object.GetType();
            NamedPropertyCollection properties = new NamedPropertyCollection();
            foreach (string name in m_WhiteList)
            {
                NamedProperty property = GetNamedProperty(name);
                if (property != null)
                {
                    properties.Add(property);
                }
            }
            foreach (PropertyInfo pi in type.GetProperties())
            {
                Attribute attr = Util.Reflection.GetAttribute(typeof(SaveableAttribute), pi);
                if (attr == null)
                {
                    if (m_SaveablePropertyCallback != null)
                    {
                        XmlElement noElement = null;
                        SaveablePropertyInfo spi = new SaveablePropertyInfo(m_Object, pi.Name, noElement);
                        m_SaveablePropertyCallback.DynamicInvoke(spi);
                    }
                    continue;
                }
                SaveableAttribute saveable = attr as SaveableAttribute;
                if (saveable != null && saveable.DoSave)
                {
                    object value = pi.GetValue(m_Object, null);
                    properties.Add(new NamedProperty(pi.Name, pi.PropertyType, value));
                }
            }
            return properties;
        }

        /// <summary>
        /// A null PropertyInfo counts as convertible. The attribute on the declared type is checked
        /// before the one on the property.
        /// </summary>
        private bool CanConvertToString(PropertyInfo pi)
        {
            if (pi == null)
            {
                return true;
            }
            Type type = pi.PropertyType;
            Attribute attr = Util.Reflection.GetAttribute(typeof(SaveAsElementAttribute), type);
            if (attr != null)
            {
                return false;
            }
            attr = Util.Reflection.GetAttribute(typeof(SaveAsElementAttribute), pi);
            return attr == null;
        }

        private bool CanConvertToString(PropertyInfo pi, object value)
        {
            if (!CanConvertToString(pi))
            {
                return false;
            }
            if (value == null)
            {
                return true;
            }
            Attribute attr = Util.Reflection.GetAttribute(typeof(SaveAsElementAttribute), value.GetType());
            return attr == null;
        }

        public static string GetXml(ISaveable obj)
        {
            // The new XmlDocument only serves as a factory for the nodes. The caller gets the
            // outer XML text and never the document.
            return obj.GetXmlElement(new XmlDocument()).OuterXml;
        }

        /// <summary>
        /// Decodes the element name back to the type's full name and asks AceObjectsCreator for a
        /// new instance. No properties are loaded here.
        /// </summary>
        public static object CreateBareFromElement(XmlElement xmlElement)
        {
            if (xmlElement == null)
            {
                throw new AceNullParameterException("xmlElement");
            }
            string typeName = XmlConvert.DecodeName(xmlElement.Name);
            return AceObjectsCreator.Create(typeName);
        }

        /// <summary>
        /// Makes one status for each child element, all starting unloaded. Text, CDATA and comment
        /// nodes at this level are ignored, and attributes are handled separately by
        /// LoadProperties.
        /// </summary>
        private Collection<PropertyLoadingStatus> GetInitialStatus(XmlElement el)
        {
            Collection<PropertyLoadingStatus> statuses = new Collection<PropertyLoadingStatus>();
            foreach (XmlNode node in el.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child != null)
                {
                    statuses.Add(new PropertyLoadingStatus(child));
                }
            }
            return statuses;
        }

        /// <summary>
        /// Loads one property from its child element, at most once per LoadProperties call, as
        /// tracked by Loaded. The first usable child node decides the value, and the loop then
        /// breaks.
        /// </summary>
        private void LoadProperty(Collection<PropertyLoadingStatus> allProperties, PropertyLoadingStatus pls)
        {
            if (pls.Loaded)
            {
                return;
            }
            string propName = pls.Name;
            object obj = m_Object;
            PropertyInfo pi = obj.GetType().GetProperty(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (pi == null)
            {
                return;
            }
            // For example, if Y carries DependsOn("X") and Y's element comes first, X is loaded
            // and marked Loaded before Y, so the outer loop skips X afterwards.
            DependsOnAttribute dependsOn = Util.Reflection.GetAttribute(typeof(DependsOnAttribute), pi) as DependsOnAttribute;
            if (dependsOn != null)
            {
                string dependsOnName = dependsOn.Name;
                foreach (PropertyLoadingStatus other in allProperties)
                {
                    if (other.Name == dependsOnName)
                    {
                        LoadProperty(allProperties, other);
                        break;
                    }
                }
            }
            // An empty element leaves the property at its current value.
            if (pls.XmlElement.ChildNodes.Count == 0)
            {
                return;
            }
            foreach (XmlNode node in pls.XmlElement.ChildNodes)
            {
                object value = null;
                XmlElement childElement = node as XmlElement;
                if (childElement == null)
                {
                    XmlCDataSection cdata = node as XmlCDataSection;
                    if (cdata == null)
                    {
                        continue;
                    }
                    // InnerText of the whole property element joins all the CDATA sections that
                    // GetXmlElement split, so one string comes back.
                    value = pls.XmlElement.InnerText;
                }
                else if (typeof(XmlElement).IsAssignableFrom(pi.PropertyType))
                {
                    // A saved XmlElement is restored as the child element itself.
                    pi.SetValue(obj, childElement, null);
                    break;
                }
                else
                {
                    // For other elements, the current property value is used, so an existing
                    // ISaveable instance is loaded in place further down.
                    value = pi.GetValue(obj, null);
                }
                ISaveable saveable = null;
                // When the property is null, an object is created from the child element's name.
                // It must be assignable to the property type; otherwise the error is logged and
                // the next child is tried. An exception is logged and ends the loop.
                if (value == null)
                {
                    try
                    {
                        saveable = pi.GetValue(obj, null) as IMziObject;
                        if (saveable == null)
                        {
                            saveable = AceObjectsCreator.Create(childElement.Name);
                            if (saveable == null)
                            {
                                Logger.WriteInfo("LoadProperty: Cannot create an ace object with type name {0}", childElement.Name);
                                continue;
                            }
                            if (!pi.PropertyType.IsAssignableFrom(saveable.GetType()))
                            {
                                Logger.WriteInfo("LoadProperty: object of type {0} is not derived from {1}", saveable.GetType().FullName, pi.PropertyType.FullName);
                                continue;
                            }
                        }
                        saveable.LoadFromElement(childElement);
                        pi.SetValue(obj, saveable, null);
                        break;
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteError("Exception in LoadProperty '{0}': {1}, {2}", propName, ex.Message, ex.Source);
                        break;
                    }
                }
                if (value is string)
                {
                    pi.SetValue(obj, value, null);
                    break;
                }
                // An existing instance loads itself from the element, and the property setter is
                // not called again.
                saveable = value as ISaveable;
                if (saveable != null)
                {
                    saveable.LoadFromElement(childElement);
                    break;
                }
            }
            // The property is marked loaded even when no child matched or an exception was logged,
            // so it is not tried again.
            pls.Loaded = true;
        }

        /// <summary>
        /// Child elements are loaded before attributes, so a plain attribute value is set after any
        /// nested object properties. Each attribute that fails is logged and skipped, so one bad
        /// value does not stop the rest.
        /// </summary>
        public void LoadProperties(XmlElement el)
        {
            if (el == null)
            {
                throw new AceNullParameterException("el");
            }
            object obj = m_Object;
            Collection<PropertyLoadingStatus> statuses = GetInitialStatus(el);
            foreach (PropertyLoadingStatus pls in statuses)
            {
                LoadProperty(statuses, pls);
            }
            foreach (XmlAttribute attribute in el.Attributes)
            {
                try
                {
                    if (m_SaveablePropertyCallback != null)
                    {
                        // The callback gets the whole element and the attribute's name. Setting
                        // Handled stops the default string conversion for that attribute.
                        SaveablePropertyInfo spi = new SaveablePropertyInfo(obj, attribute.Name, el);
                        m_SaveablePropertyCallback.DynamicInvoke(spi);
                        if (spi.Handled)
                        {
                            continue;
                        }
                    }
                    Util.Reflection.SetProperty(obj, attribute.Name, attribute.Value);
                }
                catch (Exception ex)
                {
                    Logger.WriteInfo("Failed to load property: " + obj + "." + attribute.Name + "=" + attribute.Value + " message: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Pairs one child element with a Loaded flag for the length of a single load. The element
        /// name must equal the property name for the property to be found.
        /// </summary>
        private class PropertyLoadingStatus
        {
            private string m_Name;
            private XmlElement m_XmlElement;
            private bool m_Loaded;

            internal PropertyLoadingStatus(XmlElement xmlElement)
            {
                m_XmlElement = xmlElement;
                m_Name = xmlElement.Name;
            }

            public string Name
            {
                get { return m_Name; }
            }

            public XmlElement XmlElement
            {
                get { return m_XmlElement; }
            }

            public bool Loaded
            {
                get { return m_Loaded; }
                set { m_Loaded = value; }
            }
        }

        /// <summary>
        /// This is handed to the callback. SaveableElement is the element being written or read,
        /// and it is null when it comes from GetNamedProperties. The callback sets Handled to stop
        /// the default handling where the caller checks it.
        /// </summary>
        public class SaveablePropertyInfo
        {
            private string m_PropertyName;
            private object m_Object;
            private bool m_Handled;
            private XmlElement m_SaveableElement;

            public SaveablePropertyInfo(object obj, string propertyName, XmlElement saveableElement)
            {
                m_Object = obj;
                m_PropertyName = propertyName;
                m_SaveableElement = saveableElement;
            }

            public string PropertyName
            {
                get { return m_PropertyName; }
            }

            public object Object
            {
                get { return m_Object; }
            }

            public bool Handled
            {
                get { return m_Handled; }
                set { m_Handled = value; }
            }

            public XmlElement SaveableElement
            {
                get { return m_SaveableElement; }
            }
        }

        /// <summary>
        /// It is called through DynamicInvoke, so an exception thrown by the callback arrives
        /// wrapped in a TargetInvocationException.
        /// </summary>
        public delegate void SaveablePropertyCallback(SaveablePropertyInfo spi);
    }
}
