/*
 * Property behavior exposing a visibility flag and IsVisibleChanged for listeners to re-read it.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
    public interface IPresentablePropertyVisibilityEnabler : IPresentablePropertyBehavior
    {
        bool IsVisible { get; }
        event EventHandler IsVisibleChanged;
    }
}
