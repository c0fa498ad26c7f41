/*
 * Defines event-argument types for a background-work pattern. DoWorkEventArgs carries the caller's
 * Argument in and a Result and cancel flag back out, ProgressChangedEventArgs carries a
 * percentage, and RunWorkerCompletedEventArgs carries the result together with any error and the
 * cancelled flag.
 */
using System;

namespace WinFormsEx
{
	public class CancelEventArgs : EventArgs
	{
		protected bool m_Cancel;

		public bool Cancel
		{
			get
			{
				return m_Cancel;
			}
			set
			{
				m_Cancel = value;
			}
		}
	}

	/// <summary>
	/// Inputs are fixed as readonly fields in the constructors, while Cancel and Result stay
	/// writable for the handler.
	/// </summary>
	public class DoWorkEventArgs : CancelEventArgs
	{
		private object m_Result;

		public readonly object Argument;

		public object Result
		{
			get
			{
				return m_Result;
			}
			set
			{
				m_Result = value;
			}
		}

		public DoWorkEventArgs(object argument)
		{
			Argument = argument;
		}
	}

	public class ProgressChangedEventArgs : EventArgs
	{
		public readonly int ProgressPercentage;

		public ProgressChangedEventArgs(int percentage)
		{
			ProgressPercentage = percentage;
		}
	}

	public class AsyncCompletedEventArgs : EventArgs
	{
		public readonly Exception Error;
		public readonly bool Cancelled;

		public AsyncCompletedEventArgs(Exception error, bool cancel)
		{
			Error = error;
			Cancelled = cancel;
		}
	}

	public class RunWorkerCompletedEventArgs : AsyncCompletedEventArgs
	{
		public readonly object Result;

		public RunWorkerCompletedEventArgs(object result, Exception error, bool cancel) : base(error, cancel)
		{
			Result = result;
		}
	}
}
