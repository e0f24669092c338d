/*
 * Hosts the rendering surface for signal rows and offers its own size to its view model. On Loaded
 * it resolves a SignalsRenderingViewModel from the container, gives it the grid canvas and
 * d3dImageControl, and passes signal views on to it. Views that register before Loaded are queued
 * and handed over then, and zoom changes on the model mark the rendering dirty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Aldatro.Common.Graphics.Interop.Controls;
using Aldatro.Common.Ioc;
using Aldatro.Common.Presentation;
using Aldatro.Common.PresentationModel.ViewServices;
using Aldatro.Workbench.Analyzer.Model.ProjectItems;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels;
using Aldatro.Workbench.Analyzer.Presentation.ViewModels;
using Size = System.Windows.Size;

namespace Aldatro.Workbench.Analyzer.Presentation.Views
{
    public partial class SignalsVisualizerSectionView : UserControl, ISignalVisualizerViewSizeServices
    {
        private SignalsRenderingViewModel signalRenderingViewModel;
        /// <summary>
        /// Holds signal views that asked to be added before Loaded created the rendering view
        /// model; emptied once they are passed on.
        /// </summary>
        private readonly List<SignalView> pendingSignalViews = new List<SignalView>();

        public SignalsVisualizerSectionView()
        {
            DataContextChanged += (d, e) =>
            {
                if (DataContext != null)
                {
                    // A non-null data context must be a SignalsVisualizerSectionViewModel, or this
                    // cast throws.
                    var dataCtx = (SignalsVisualizerSectionViewModel) DataContext;
                    dataCtx.ViewSizeServices = this;
                }
            };

            Loaded += (d, e) =>
            {
                var container = ViewServices.Find<IContainerServices>(this).Container;

                signalRenderingViewModel = container.Resolve<SignalsRenderingViewModel>();
                signalRenderingViewModel.GridCanvas = gridCanvas;
                d3dImageControl.DataContext = signalRenderingViewModel;
                foreach (var pending in pendingSignalViews)
                    signalRenderingViewModel.AddSignalView(pending);
                pendingSignalViews.Clear();

                ((SignalsVisualizerSectionViewModel)DataContext).Model.ZoomChanged += (i, n) =>
                {
                    // Flagging the renderer dirty on each zoom change is how a new zoom level
                    // reaches the rendering view model.
                    signalRenderingViewModel.IsDirty = true;
                };
            };

            InitializeComponent();
        }

        public void AddSignalView(SignalView signalView)
        {
            if (signalRenderingViewModel == null)
            {
                pendingSignalViews.Add(signalView);
                return;
            }
            signalRenderingViewModel.AddSignalView(signalView);
        }

        public void RemoveSignalView(SignalView signalView)
        {
            // Unlike AddSignalView there is no queue here, so this expects Loaded to have already
            // created the rendering view model.
            signalRenderingViewModel.RemoveSignalView(signalView);
        }

        Size ISignalVisualizerViewSizeServices.GetAvailableSize()
        {
            // Reports the laid-out size, which is 0 by 0 until the first layout pass.
            return new Size(ActualWidth, ActualHeight);
        }
    }
}
