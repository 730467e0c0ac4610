/*
 * Dictionary that takes part in the Ace object model and serializes to XML. GetXmlElement writes
 * one element named after the dictionary's encoded runtime type, with one KVPair child per entry.
 * Each child's attributes and children come from SaveableHelper run on a KVPair wrapper.
 * LoadFromElement clears the dictionary and reverses this: for every child element it fills a
 * fresh KVPair through SaveableHelper.LoadProperties and adds its key and value.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Solvelin.Ace
{
	[Serializable]
    public class SaveableDictionary<T, U> : AceDictionary<T, U>, IMziObject
    {
        #region MziObject Members

        public virtual String Id
        {
            get { return String.Empty; }
        }

		/// <summary>
		/// NonSerialized on the backing field keeps event subscribers out of binary serialization
		/// of the dictionary.
		/// </summary>
		[field:NonSerialized]
		public event EventHandler PropertyChanged;

		protected void OnPropertyChanged()
		{
			if (PropertyChanged != null)
				PropertyChanged(this, EventArgs.Empty);
		}

		public virtual List<ICommand> GetCurrentCommands(Object caller) { return null; }

		public String Caption
		{
			get { return "מילון"; }
			set { }
		}

        #endregion

        #region Saving and Loading Members

		public bool DoSave
        {
            get { return true; }
        }

		[field:NonSerialized]
        public event EventHandler Serializing;

		public XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption)
		{
			// EncodeName escapes characters not allowed in XML names, such as the backtick and
			// brackets in a generic FullName like SaveableDictionary`2[[...]].
			XmlElement root = doc.CreateElement(XmlConvert.EncodeName(GetType().FullName));
			
			foreach (KeyValuePair<T, U> item in this)
			{
				KVPair<T, U> P = new KVPair<T, U>(item);
				SaveableHelper sh = new SaveableHelper(P);
				XmlElement pairXmlElement = sh.GetXmlElement(doc);
				XmlElement elem = doc.CreateElement("KVPair");
				// Attributes are copied by value and children are moved one at a time, always
				// taking FirstChild, so the helper's output is re-homed under the short KVPair
				// element name.
				foreach (XmlAttribute a in pairXmlElement.Attributes)
					elem.SetAttribute(a.Name, a.Value);
				while (pairXmlElement.HasChildNodes)
					elem.AppendChild(pairXmlElement.RemoveChild(pairXmlElement.FirstChild));
				root.AppendChild(elem);
			}
			
			return root;
		}

		public XmlElement GetXmlElement(XmlDocument doc)
		{
			return GetXmlElement(doc, SaveableOption.Default);
		}

        public void LoadFromElement(XmlElement xmlElement)
		{
			Clear();
			foreach (XmlNode xn in xmlElement.ChildNodes)
			{
				XmlElement elem = xn as XmlElement;
				if (elem != null)
				{
					KVPair<T, U> P = new KVPair<T, U>();
					SaveableHelper sh = new SaveableHelper(P);
					XmlDocument doc = xmlElement.OwnerDocument;
					// LoadProperties gets an element named by KVPair's encoded type name that
					// carries the stored attributes. Children are moved rather than copied, so
					// each source KVPair element is emptied as it loads.
					XmlElement pairXmlElement = doc.CreateElement(String.Format(@"{0}", XmlConvert.EncodeName(P.GetType().FullName)));
					foreach (XmlAttribute a in elem.Attributes)
						pairXmlElement.SetAttribute(a.Name, a.Value);
					while (elem.HasChildNodes)
						pairXmlElement.AppendChild(elem.RemoveChild(elem.FirstChild));

					sh.LoadProperties(pairXmlElement);
					Add(P.Key, P.Value);
				}
			}
			
		}

        #endregion

		public SaveableDictionary() : base() { }
		public SaveableDictionary(IEqualityComparer<T> comparer) : base(comparer) { }

		#region ICloneable Members

		/// <summary>
		/// Needs a public parameterless constructor on the runtime type; the copy is shallow,
		/// sharing the keys and values.
		/// </summary>
		public virtual object Clone()
		{
			var copy = GetType().GetConstructor(Type.EmptyTypes).Invoke(new object[0]) as SaveableDictionary<T, U>;
			foreach (KeyValuePair<T, U> item in this)
				copy.Add(item.Key, item.Value);
			return copy;
		}

		#endregion
    }

	/// <summary>
	/// Mutable key/value holder for SaveableHelper. Loading uses the parameterless constructor to
	/// create an empty pair before its Saveable properties are filled.
	/// </summary>
	public class KVPair<T,U>
	{
		private T m_Key;
		private U m_Value;
		public KVPair() { }
		public KVPair(T key, U value)
		{
			m_Key = key;
			m_Value = value;
		}
		public KVPair(KeyValuePair<T,U> pair) : this(pair.Key, pair.Value) { }

		[Saveable]
		public T Key
		{
			get { return m_Key; }
			set { m_Key = value; }
		}
		[Saveable]
		public U Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}
	}
}
