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

        public SignalsVisualizerSectionView()
        {
            DataContextChanged += (d, e) =>
            {
                if (DataContext != null)
                {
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

                ((SignalsVisualizerSectionViewModel)DataContext).Model.ZoomChanged += (i, n) =>
                {
                    signalRenderingViewModel.IsDirty = true;
                };
            };

            InitializeComponent();
        }

        public void AddSignalView(SignalView signalView)
        {
            signalRenderingViewModel.AddSignalView(signalView);
        }

        public void RemoveSignalView(SignalView signalView)
        {
            signalRenderingViewModel.RemoveSignalView(signalView);
        }

        Size ISignalVisualizerViewSizeServices.GetAvailableSize()
        {
            return new Size(ActualWidth, ActualHeight);
        }
    }
}
