/*
 * Common base for property behaviors: the view model they act on, plus disposal.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
    public interface IPresentablePropertyBehavior : IDisposable
    {
        IViewModel ViewModel { get; set; }
    }
}
