using System;
using System.Xml;
using Lanralin.Misc;

namespace Solvelin.Ace
{
	public enum SaveableOption
	{
		/// <summary>
		/// Options are passed to GetXmlElement; the overload without an option uses Default.
		/// </summary>
		Default,		// Saves all objects in the program by the current processing
		IdentityOnly,	// Saves only minimal identity without deep copy
		Explicit		// Saves only Saveable attributes (for cases of clone)
	}

	public delegate void StringEventHandler(object sender, String message);

    public interface ISaveable
    {
        /// <summary>
        /// When false, the object is expected to be left out of saving.
        /// </summary>
        bool DoSave { get; }
		XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption);
		XmlElement GetXmlElement(XmlDocument doc);
		/// <summary>
		/// Occures at the start of the serialization function
		/// When the sender is derived from ISaveable.
		/// </summary>
		event EventHandler Serializing;

		/// <summary>
		/// Should read the same element shape that GetXmlElement writes.
		/// </summary>
		void LoadFromElement(XmlElement xmlElement);
    }
}
