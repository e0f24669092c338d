/*
 * Shows an element only while the current visualization mode equals the mode it is set up for,
 * turning that equality test into a Visibility through a BoolToVisibilityConverter.
 */
using System.Windows;
using Aldatro.Common.Presentation.ValueConverters;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.Presentation.Converters
{
    public class SignalVisualizationModeToVisibilityConverter : 
        ValueConverterBase<SignalVisualizationMode, Visibility>
    {
        /// <summary>
        /// The mode this instance treats as a match, so elements tied to different modes need
        /// separate instances.
        /// </summary>
        public SignalVisualizationMode UsedForMode { get; set; }
        private BoolToVisibilityConverter boolToVisibilityConverter = new BoolToVisibilityConverter();

        #region Overrides of ValueConverterBase<SignalVisualizationMode,Visibility>

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        public override Visibility Convert(SignalVisualizationMode value)
        {
            return boolToVisibilityConverter.Convert(value == UsedForMode);
        }

        #endregion
    }
}
