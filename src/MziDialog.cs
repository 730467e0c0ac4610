using System.Windows.Forms;

namespace Solvelin.Ace
{
	/// <summary>
	/// Base of the dialogs that AceObjectsCreator registers and creates by type name.
	/// </summary>
	public class MziDialog : Form
	{
	}
}
