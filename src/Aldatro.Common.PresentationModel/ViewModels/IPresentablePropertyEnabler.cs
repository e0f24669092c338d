/*
 * Property behavior exposing an enabled flag and IsEnabledChanged for listeners to re-read it.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
    public interface IPresentablePropertyEnabler : IPresentablePropertyBehavior
    {
        bool IsEnabled { get; }
        event EventHandler IsEnabledChanged;
    }
}
