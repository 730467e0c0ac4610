using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Lanralin.Misc;

namespace Solvelin.Ace
{
    /// <summary>
    /// Mother of all Ace-compatible objects, thats most the objects in Ace
    /// Any inheriting class must implement an empty construction, but you can implement a constructor too.
    /// </summary>
    public interface IMziObject : ISaveable, ICloneable
    {
        /// <summary>
        /// SaveableDictionary returns an empty Id, so Id need not be unique.
        /// </summary>
        String Id { get; }
        /// <summary>
        /// Raised with EventArgs.Empty when a property changes; it carries no name.
        /// </summary>
        event EventHandler PropertyChanged;

		/// <summary>
		/// A list of current commands that are associated with this object.
		/// </summary>
		/// <param name="caller">The caller that the commands will be executed from (i.e. the ToolStrip that will hold them.</param>
		/// <returns>The list of ICommands.</returns>
		List<ICommand> GetCurrentCommands(Object caller);

		/// <summary>
		/// This property is the CAPTION property when the object belongs to a gui parent.
		/// Returns null if the object does not belong to a gui parent.
		/// </summary>
        String Caption { get; set; }
    }
}
