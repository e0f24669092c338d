/*
 * Appends ValidationItem results for one property to a caller-supplied list; unlike the other
 * behaviors it is not disposable and holds no view model.
 */
using System.Collections.Generic;

using Aldatro.Common.PresentationModel.Validation;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
    public interface IPresentablePropertyValidator
    {
        void Validate(PresentablePropertyViewModel presentablePropertyViewModel, IViewModel viewModel, IList<ValidationItem> items);
    }
}
