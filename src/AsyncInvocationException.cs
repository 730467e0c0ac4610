/*
 * Exception that wraps an inner exception from an asynchronous invocation, plus event arguments
 * that carry one to AsyncInvocationExceptionEventHandler subscribers.
 */
using System;

namespace Solvelin.Ace
{
	public class AsyncInvocationException : Exception
	{
		public AsyncInvocationException(String message, Exception innerException) :
			base(message, innerException)
		{ }
	}

	public class AsyncInvocationExceptionEventArgs
	{
		AsyncInvocationException m_e;
		public AsyncInvocationExceptionEventArgs(AsyncInvocationException e)
		{
			m_e = e;
		}

		public AsyncInvocationException Exception
		{
			get { return m_e; }
		}
	}
}
