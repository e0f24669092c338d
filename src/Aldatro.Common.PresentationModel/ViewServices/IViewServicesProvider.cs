/*
 * Hands out view services by type and reports availability; ViewModelBase subscribes to both
 * events and checks IsViewServicesAvailable when a provider is attached.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewServices
{
	public interface IViewServicesProvider : IDisposable
	{
		bool IsViewServicesAvailable { get; }
		event EventHandler ViewServicesAvailable;
		event EventHandler ViewServicesUnavailable;

		TViewServices GetViewServices<TViewServices>() where TViewServices : class;
	}
}
