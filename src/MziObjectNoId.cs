using System;
using System.Collections.Generic;
using System.Xml;

namespace Solvelin.Ace
{
	/// <summary>
	/// Base of objects that are saved without identity: the Id is empty and the Saveable
	/// properties are written and read through SaveableHelper.
	/// </summary>
	[Serializable]
	public abstract class MziObjectNoId : IMziObject
	{
		public string Id
		{
			get { return string.Empty; }
		}

		[field: NonSerialized]
		public event EventHandler PropertyChanged;

		public virtual List<ICommand> GetCurrentCommands(object caller)
		{
			return null;
		}

		public virtual string Caption { get; set; }

		public bool DoSave
		{
			get { return true; }
		}

		[field: NonSerialized]
		public event EventHandler Serializing;

		public XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption)
		{
			if (Serializing != null)
				Serializing(this, EventArgs.Empty);
			return new SaveableHelper(this).GetXmlElement(doc);
		}

		public XmlElement GetXmlElement(XmlDocument doc)
		{
			return GetXmlElement(doc, SaveableOption.Default);
		}

		public void LoadFromElement(XmlElement xmlElement)
		{
			new SaveableHelper(this).LoadProperties(xmlElement);
			if (PropertyChanged != null)
				PropertyChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// A shallow copy.
		/// </summary>
		object ICloneable.Clone()
		{
			return MemberwiseClone();
		}
	}
}
