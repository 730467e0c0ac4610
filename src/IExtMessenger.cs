using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;


namespace Solvelin.Ace
{
	/// <summary>
	/// This is a special class for AddIn's to message the main form of an ace.
	/// </summary>
	public interface IExtMessenger
	{
		/// <summary>
		/// issues a native (only for ace's) message-box.
		/// </summary>
		void MessageBox(TraceEventType severeLevel, String caption, String text, params Object[] parms);
		/// <summary>
		/// parms are arguments for the text, as the MessageBox signature suggests.
		/// </summary>
		void PopUpErrorMessage(TraceEventType severeLevel, String sender, String subject, String text, params Object[] parms);
		/// <summary>
		/// id identifies the tray icon, so TrayIconRemove must be given the same id.
		/// </summary>
		void TrayIconSet(String id, Image image, String toolTip);
		void TrayIconRemove(String id);
	}
}
