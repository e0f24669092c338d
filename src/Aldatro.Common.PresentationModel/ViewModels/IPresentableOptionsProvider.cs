/*
 * Supplies choices for a property, with OptionsChanged telling listeners to call GetOptions again.
 */
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
    public interface IPresentableOptionsProvider : IPresentablePropertyBehavior
    {
        IEnumerable<Object> GetOptions();
        event EventHandler OptionsChanged;
    }
}
