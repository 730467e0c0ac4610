using System;

namespace Solvelin.Ace
{
	/// <summary>
	/// Sets how an object appears in the object browser.
	/// </summary>
	public enum ObjectBrowserUsage
	{
		Standard,
		/// <summary>
		/// The object should be shown in the browser and always shows children.
		/// For example ScalesController
		/// </summary>
		ShowChildren,
		Hidden
	}

	/// <summary>
	/// Initialize is called to set the extension up; Name gives its name.
	/// </summary>
	public interface IAceExtension : IMziObject
	{
		void Initialize();
		String Name { get; }
	}
}
