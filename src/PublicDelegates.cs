/*
 * Declares ICommand, the command contract with caption, image and toolbar name, sub-commands, and
 * execute and undo. Its enablement and visibility each come with a change event. The file also
 * holds general-purpose delegate types and the handler type for async invocation failures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;


namespace Solvelin.Ace
{
	/// <summary>
	/// An Ace's command encapslulation
	/// </summary>
	public interface ICommand
	{
		bool Enabled { get; }
		event System.EventHandler EnabledChanged;
		bool Visible { get; }
		event System.EventHandler VisibleChanged;
		string Caption { get; }
		Image Image { get; }
		void Execute();
		void UnExecute();
		bool CanUndo { get; }
		List<ICommand> SubCommands { get; }
		/// <summary>
		/// for open docs toolbar
		/// </summary>
		string ToolbarName { get; }
	}

    public delegate void VoidDelegateVoid();
    public delegate bool BoolDelegateVoid();

    public delegate String StringDelegateVoid();

    public delegate void VoidDelegateInt(int i);

    public delegate void VoidDelegateString(String s);

	/// <summary>
	/// Handlers receive the AsyncInvocationExceptionEventArgs that wraps the failure.
	/// </summary>
	public delegate void AsyncInvocationExceptionEventHandler(
		object sender, AsyncInvocationExceptionEventArgs e);
}
