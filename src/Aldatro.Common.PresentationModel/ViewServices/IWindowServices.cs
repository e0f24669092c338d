/*
 * Window lifecycle access: a readiness flag and event, closing, and a cancelable Closing event.
 */
using System;
using System.ComponentModel;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewServices
{
	public interface IWindowServices
	{
		bool IsReady { get; }
		void Close();
		event EventHandler Ready;
		event CancelEventHandler Closing;
	}
}
