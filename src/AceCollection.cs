/*
 * A generic collection that writes its items into an XML element and rebuilds them from one,
 * choosing per element type how each item is stored. The static constructor decides once per
 * closed type whether items are ISaveable objects, strings, or values made by a public static
 * Parse(string) method, and fails type initialization otherwise. GetXmlElement first lets
 * SaveableHelper write the collection's own properties, then appends one child per item;
 * LoadFromElement clears the list, recreates each child element the matching way, then loads the
 * collection's properties. Duplicate suppression lives in InsertItem and SetItem, so Add, AddRange
 * and Clone all pass through it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections.ObjectModel;
using System.Reflection;
using Lanralin;

namespace Solvelin.Ace
{
    /// <summary>
    /// implements an <see cref="IMziObject"/> for an arbirary type.
    /// Plain text items are wrapped with an Item xml element.
    /// The type must either be <see cref="ISaveable"/>, a string or have a Parse method, otherwise an exception is thrown.
    /// The items are saved as inner elements.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable()]
    public class AceCollection<T> : Collection<T>, IMziObject, ISaveable, ICloneable
    {
        /// <summary>
        /// fills the <see href="_parseMethod"/> according to the type of IT
        /// </summary>
        static AceCollection()
        {
            Type type = typeof(T);
            if (typeof(ISaveable).IsAssignableFrom(type))
                return;

            if (type == typeof(string))
                return;


            // FlattenHierarchy lets an inherited static Parse be found; only an overload taking
            // exactly one string matches, e.g. int.Parse(string).
            m_ParseMethod = type.GetMethod(
                "Parse",
                BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy,
                null,
                new Type[] { typeof(string) },
                null);

            // An exception thrown here surfaces as a TypeInitializationException on the first use
            // of AceCollection<T> for this T.
            if (m_ParseMethod == null)
                throw new AceException("No parse method for type T and T is not ISaveable");
        }

        //a pointer to a function of the form T Parse(string)
        private static MethodInfo m_ParseMethod;

        /// <summary>
        /// True only when T is ISaveable, because the static constructor then returns before
        /// setting m_ParseMethod; string also leaves m_ParseMethod null, hence the second test.
        /// </summary>
        private static bool IsSaveable { get { return m_ParseMethod == null && typeof(T) != typeof(string); } }

        /// <summary>
        /// Filled lazily by the Id getter; null or empty counts as unset.
        /// </summary>
        private string m_Id;

        #region IMziObject Members

        /// <summary>
        /// <inheritdoc cref="IMziObject.PropertyChanged"/>
        /// </summary>
        public event EventHandler PropertyChanged;

        /// <summary>
        /// <inheritdoc cref="IMziObject.GetCurrentCommands"/>
        /// </summary>
        /// <param name="caller"></param>
        /// <returns></returns>
        public virtual List<ICommand> GetCurrentCommands(object caller)
        {
            // No command list is offered; derived classes can override.
            return null;
        }

        /// <summary>
        /// invokes hte PropertyChanged event
        /// </summary>
        protected void OnPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// <inheritdoc cref="IMziObject.Caption"/>
        /// </summary>
        public string Caption
        {
            // The caption is a fixed literal and the setter discards any value.
            get { return "אוסף אובייקטים"; }
            set { }
        }

        /// <summary>
        /// <inheritdoc cref="ISaveable.DoSave"/>
        /// </summary>
        public bool DoSave { get { return true; } }

        /// <summary>
        /// <inheritdoc cref=" IMziObject.Id"/>
        /// </summary>
        public virtual string Id
        {
            get
            {
                // Built on first read from the runtime type name and hash code, e.g.
                // "Solvelin.Ace.AceExtensionCollection.12345", then cached so later reads return
                // the same string.
                if (string.IsNullOrEmpty(m_Id))
                    m_Id = String.Format("{0}.{1}", this.GetType().FullName, this.GetHashCode());

                return m_Id;
            }
            protected internal set
            {
                m_Id = value;
            }
        }
        #endregion

        #region ISaveable Members


        /// <summary>
        /// <inheritdoc cref="ISaveable.GetXmlElement(XmlDocument, SaveableOption)"/>
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="saveableOption"></param>
        /// <returns></returns>
        public virtual XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption)
        {
            SaveableHelper sh = new SaveableHelper(this);

            switch (saveableOption)
            {
                case SaveableOption.Default:
                    break;
                case SaveableOption.IdentityOnly:
                    // The callback marks every property except Id as handled, and the early return
                    // below skips the items, so only the identity is written.
                    sh.PropertyCallback = new SaveableHelper.SaveablePropertyCallback(IdentityOnlyPropertyCallback);
                    break;
                case SaveableOption.Explicit:
                    throw new NotImplementedException("SaveableOption.Explicit");
            }
            // Id is whitelisted for every option that reaches here.
            sh.WhiteList.Add("Id");

            // Raised before the helper reads properties, so handlers can adjust state that is
            // about to be written.
            if (Serializing != null)
                Serializing(this, EventArgs.Empty);

            XmlElement el = sh.GetXmlElement(doc);

            if (saveableOption == SaveableOption.IdentityOnly)
                return el;


            // Each ISaveable item writes its own element; items whose DoSave is false are skipped,
            // and a null element is logged and skipped rather than appended.
            if (IsSaveable)
            {
                foreach (T val in this)
                {
                    ISaveable saveable = val as ISaveable;
                    if (saveable != null)
                    {
                        if (!saveable.DoSave) continue;
                        // Here saveableOption can only be Default, since IdentityOnly returned and
                        // Explicit threw above.
                        XmlElement item = saveable.GetXmlElement(doc, saveableOption);
                        if (item == null)
                        {
                            Logger.WriteError("XmlElement is null. How come? {0}", val.GetType().FullName);
                            continue;
                        }
                        el.AppendChild(item);
                    }
                    else if (typeof(T) == typeof(string))
                    {
                        XmlElement item = GetXmlElement(doc, val.ToString());
                        if (item == null)
                        {
                            Logger.WriteError("XmlElement is null. How come? {0}", val.GetType().FullName);
                            continue;
                        }
                        el.AppendChild(item);
                    }

                }
            }
            else
            {
                // Strings and parsed types are written as an Item element holding ToString text,
                // which LoadFromElement reads back through InnerText and Parse; e.g. the int 42
                // becomes <Item>42</Item>.
                foreach (T s in this)
                {
                    XmlElement item = GetXmlElement(doc, s.ToString());
                    el.AppendChild(item);
                }
            }

            return el;
        }

        /// <summary>
        /// Wraps one plain text value in an Item element with a single text node.
        /// </summary>
        private XmlElement GetXmlElement(XmlDocument doc, string item)
        {
            XmlElement itemElem = doc.CreateElement("Item");
            XmlText text = doc.CreateTextNode(item);
            itemElem.AppendChild(text);
            return itemElem;
        }

        /// <summary>
        /// <inheritdoc cref="ISaveable.GetXmlElement(XmlDocument)"/>
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public virtual XmlElement GetXmlElement(XmlDocument doc)
        {
            return GetXmlElement(doc, SaveableOption.Default);
        }

        /// <summary>
        /// only the identity properties are returned on the propertycallback
        /// </summary>
        /// <param name="spi"></param>
        private void IdentityOnlyPropertyCallback(SaveableHelper.SaveablePropertyInfo spi)
        {
            // Marking a property handled makes the helper skip it, so only Id is left.
            if (spi.PropertyName != "Id") spi.Handled = true;
        }

        public event EventHandler Serializing;
        #endregion

        #region IXmlSerializingObject Members

        /// <summary>
        /// <inheritdoc cref="ISaveable.LoadFromElement"/>
        /// </summary>
        /// <param name="xmlElement"></param>
        public virtual void LoadFromElement(XmlElement xmlElement)
        {
            SaveableHelper sh = new SaveableHelper(this);

            // Existing items are dropped first, so loading replaces the contents rather than
            // merging.
            this.Clear();

            // When T carries SingletonAttribute and its TypeConverter can read strings, each
            // child's Id attribute is converted back into an instance instead of building a new
            // object; otherwise this path is turned off.
            Attribute singleton = Util.Reflection.GetAttribute(typeof(SingletonAttribute), typeof(T));
            bool isSingletone = singleton != null;
            System.ComponentModel.TypeConverter converter = null;
            if (isSingletone)
            {
                converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                if (converter == null || !converter.CanConvertFrom(typeof(string)))
                    isSingletone = false;
            }

            foreach (XmlNode node in xmlElement.ChildNodes)
            {
                // Only element children are read; text, comment and whitespace nodes are ignored.
                if (node.NodeType == XmlNodeType.Element)
                {
                    XmlElement el = node as XmlElement;
                    T t;
                    if (isSingletone)
                    {
                        string id = el.GetAttribute("Id");
                        t = (T)converter.ConvertFromString(id);
                    }
                    else if (IsSaveable)
                    {
                        // Elements that do not yield a T are skipped silently; a matching object
                        // is created bare and then loads its own content from the same element.
                        object ot = Solvelin.Ace.SaveableHelper.CreateBareFromElement(el);
                        if (!(ot is T)) continue;
                        t = (T)ot;
                        var saveable = t as ISaveable;
                        saveable.LoadFromElement(el);
                    }
                    else if (typeof(T) == typeof(string))
                    {
                        string inner = el.InnerText;
                        object o = inner;
                        // The detour through object is needed because C# does not allow a direct
                        // cast from string to an open T.
                        t = (T)o;
                    }
                    else
                    {
                        string inner = el.InnerText;
                        // Invokes the Parse found at type initialization, e.g. "42" becomes 42 for
                        // T = int; a failing Parse propagates wrapped in a
                        // TargetInvocationException.
                        object o = m_ParseMethod.Invoke(null, new object[] { inner });
                        t = (T)o;
                    }

                    // Add goes through InsertItem, so with AllowDuplicates false, repeated items
                    // in the XML are dropped.
                    this.Add(t);
                }
            }


            // The collection's own properties load after the items, and PropertyChanged fires once
            // at the end rather than per item.
            sh.LoadProperties(xmlElement);
            if (PropertyChanged != null)
                PropertyChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Defaults to true; turning it off later does not remove duplicates already present.
        /// </summary>
        private bool m_AllowDuplicates = true;
        public bool AllowDuplicates
        {
            get
            {
                return m_AllowDuplicates;
            }
            set
            {
                m_AllowDuplicates = value;
            }
        }
        #endregion

        protected AceCollection()
        {
        }

        /// <summary>
        /// <inheritdoc cref="System.Collections.ObjectModel.Collection&lt;t&gt;.InsertItem(T)"/>
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        protected override void InsertItem(int index, T item)
        {
            // A rejected duplicate is dropped without an exception, so Add gives the caller no
            // sign that nothing was inserted.
            if (!AllowDuplicates && Contains(item))
                return;

            base.InsertItem(index, item);
        }

        /// <summary>
        /// <inheritdoc cref="System.Collections.ObjectModel.Collection&lt;t&gt;.SetItem(int, T)" />
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        protected override void SetItem(int index, T item)
        {
            // Writing an equal item back to its own index is allowed; it is refused only when an
            // equal item sits elsewhere, e.g. setting index 2 to a value already at index 0.
            if (!AllowDuplicates && Contains(item) && IndexOf(item) != index)
                return;

            base.SetItem(index, item);
        }

        public virtual AceCollection<T> Clone()
        {
            // GetConstructor with Type.EmptyTypes finds only a public parameterless constructor on
            // the runtime type, so a derived class needs one to be cloned. Items are added as they
            // are, not cloned, and the copy gets its own Id and the default AllowDuplicates.
            ConstructorInfo ci = this.GetType().GetConstructor(Type.EmptyTypes);
            AceCollection<T> copy = ci.Invoke(new object[] { }) as AceCollection<T>;

            foreach (T t in this)
                copy.Add(t);

            return copy;
        }

        public void AddRange(IEnumerable<T> vals)
        {
            foreach (T t in vals)
                this.Add(t);
        }

        #region ICloneable Members

        /// <summary>
        /// Forwards to the typed Clone so both entry points give the same copy.
        /// </summary>
        Object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
