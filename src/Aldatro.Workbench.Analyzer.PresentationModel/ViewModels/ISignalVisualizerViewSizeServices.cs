/*
 * Exposes the available size for the signal visualizer as a WPF Size.
 */
using System.Windows;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public interface ISignalVisualizerViewSizeServices
    {
        Size GetAvailableSize();
    }
}
