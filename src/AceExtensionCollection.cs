/*
 * Holds IAceExtension items in the XML-saving collection; its display text is a localized string
 * looked up through Util.Locale.
 */
using System;
using System.Text;

namespace Solvelin.Ace
{
    [AceObjectImage("Solvelin.Ace.UI.Resources.extension.png;Mzi")]
    public class AceExtensionCollection : AceCollection<IAceExtension>
    {
        /// <summary>
        /// <inheritdoc cref="System.Object.ToString"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Util.Locale.GetString("הרחבות");
        }
    }
}
