/*
 * Edits one named Thresholds object in place: the setters write straight into it, and the getters
 * show a missing value as 0.
 */
using Aldatro.Common.ZForce.Communication.ErrorThresholds;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels
{
    public class ErrorThresholdViewModel
    {
        private readonly Thresholds thresholds;

        public ErrorThresholdViewModel(string name, Thresholds thresholds)
        {
            Name = name;
            this.thresholds = thresholds;
        }

        public string Name { get; }
        public int Low
        {
            get
            {
                // A null Low is shown as 0. Setting any value, 0 included, stores a non-null
                // number. High behaves the same way.
                var low = thresholds.Low;

                return low ?? 0;
            }
            set
            {
                thresholds.Low = value;
            }
        }

        public int High
        {
            get
            {
                var high = thresholds.High;

                return high ?? 0;
            }
            set
            {
                thresholds.High = value;
            }
        }
    }
}
