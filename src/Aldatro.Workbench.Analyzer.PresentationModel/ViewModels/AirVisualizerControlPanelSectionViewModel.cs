namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    using System.ComponentModel.Composition;

    using Aldatro.Common.Model;
    using Aldatro.Common.Model.Enums;
    using Aldatro.Common.PresentationModel.ViewModels;
    using Aldatro.Workbench.Analyzer.Model.ProjectItems;
    using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels.Documents;
    using Aldatro.Workbench.Framework.PresentationModel.Services;
    using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

    /// <summary>
    /// View-model for the control panel section of a <see cref="AirVisualizerDocumentViewModel"/> document.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirVisualizerControlPanelSectionViewModel : VisualizerControlPanelSectionViewModelBase<AirVisualizerProjectItem>
    {
        /// <summary>
        /// Gets or sets the zoom factor.
        /// </summary>
        [PresentableProperty("Zoom", MinValue = 0.2, MaxValue = 8, Increment = 0.1)]
        public double Zoom
        {
            // Zoom is stored on the model, so the value stays with the project item. The
            // attribute's range of 0.2 to 8 is not checked in this setter.
            get { return this.Model.Zoom; }
            set { this.Model.Zoom = value; }
        }

        /// <summary>
        /// Gets the range of allowed channel data types.
        /// </summary>
        protected override ChannelDataType? AllowedChannelDataTypes
        {
            // Only signal channels can be picked for this visualizer.
            get { return ChannelDataType.Signals; }
        }

        /// <summary>
        /// Gets the device type to filter for.
        /// </summary>
        protected override DeviceType? AllowedDeviceType
        {
            // Restricts device choices to air devices.
            get { return DeviceType.Air; }
        }
    }
}
