/*
 * Describes a signal by an axis number and an index, shown as "axis:index" in both its caption and
 * its key, and passes precision, position, visualization mode and bar height on to the shared
 * signal setup.
 */
using System.ComponentModel.Composition;
using Aldatro.Common.Model;
using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    // This class provides view-model backing for a single axis signal

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class AxesSignalViewModel : SignalViewModel
    {
        public void Setup(int axis, int index, SamplePrecision precision, double x, double y,
            SignalVisualizationMode visualizationMode, int barHeight)
        {
            // Axis and Index must be set before the base Setup runs, because that call reads
            // Caption for the details panel; axis 2, index 5 gives "2:5".
            Axis = axis;
            Index = index;

            Setup(precision, x, y, visualizationMode, barHeight);
        }

        public int Axis { get; private set; }

        public int Index { get; private set; }

        public override string Caption => $"{Axis}:{Index}";

        public override string Key => $"{Axis}:{Index}";
    }
}
