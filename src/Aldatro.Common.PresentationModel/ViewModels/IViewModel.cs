using System;
using System.Collections.Generic;
using System.ComponentModel;

using Aldatro.Common.PresentationModel.Validation;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
    /// <summary>
    /// Provides a standard interface for view models, enabling automatic binding of user interface controls to it.
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// A view controller can request to select this view in a user interface.
        /// This event is raised to invoke the view controller. A view controller had presumable subscribed to this event.
        /// </summary>
        event EventHandler SelectionRequested;

        /// <summary>
        /// Raises the <see cref="SelectionRequested"/> event, causing any subscribed view controller to select this view.
        /// </summary>
        void RequestSelection();

        /// <summary>
        /// Notifies the view model that data in the underlying model has changed (by other means than property changes), triggering auxillary revalidation.
        /// </summary>
        void NotifyChange();

        /// <summary>
        /// Gets validation items indicating constraint violations in a view model tree.
        /// </summary>
        /// <param name="items">A collection of validation items that will be extended with respective items for this instance.</param>
        void Validate(IList<ValidationItem> items);
    }
}
