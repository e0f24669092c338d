/*
 * Runs a view model's list-filling Validate on a new list and returns that list, so callers get
 * the validation items directly.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Aldatro.Common.PresentationModel.Validation;
using Aldatro.Common.PresentationModel.ViewModels;

[EditorBrowsable(EditorBrowsableState.Never)]
public static class IViewModelExtensions
{
    public static IEnumerable<ValidationItem> Validate(this IViewModel self)
    {
        var items = new List<ValidationItem>();
        self.Validate(items);
        return items;
    }
}
