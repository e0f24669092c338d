/*
 * Named group of error threshold view models. The list is stored as passed, so later changes the
 * caller makes to it show through the ErrorThresholds property.
 */
using System.Collections.Generic;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels
{
    public class ErrorThresholdGroupViewModel
    {
        public ErrorThresholdGroupViewModel(string name, List<ErrorThresholdViewModel> errorThresholds)
        {
            Name = name;
            ErrorThresholds = errorThresholds;
        }

        public string Name { get; }

        public List<ErrorThresholdViewModel> ErrorThresholds { get; }
    }
}
