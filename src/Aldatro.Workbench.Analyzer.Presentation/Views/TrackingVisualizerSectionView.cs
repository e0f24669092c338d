/*
 * Lays two stack panels over each other in a grid, one for the drawn objects and a right-aligned
 * one for information lines. When a TrackingVisualizerSectionViewModel becomes the data context,
 * the view moves its NewData subscription from the old view model to the new one and builds a
 * fresh draw handler. That handler gets pools of 32 text blocks and 32 crosshair ellipse canvases,
 * and one brush per colour of the view model. Each NewData is handed to the handler on the UI
 * thread. Size changes are written back to the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.Presentation.Views
{
    public class TrackingVisualizerSectionView : UserControl
    {
        private readonly StackPanel objectStackPanel = new StackPanel();
        private readonly StackPanel informationContentStackPanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right };
        private TrackingVisualizerDrawHandler drawHandler;

        public TrackingVisualizerSectionView()
        {
            Content = new Grid { Children = { objectStackPanel, informationContentStackPanel } };
            DataContextChanged += OnDataContextChanged;
            SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// The line of the information panel that describes a touch or a gesture.
        /// </summary>
        public static string InformationViewString(InformationViewModel item)
        {
            // The "0" format rounds to whole numbers. For example, a location X of 12.6 prints as
            // "x 13".
            return $"{item.InteractionType} {item.Id} {item.Type}: x {item.Location.X:0}, y {item.Location.Y:0}, z {item.Location.Z:0}; size {item.Size.X:0} x {item.Size.Y:0}";
        }

        // The touches and gestures of the section's data are drawn by the draw handler, from ellipses and text lines it reuses.
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is TrackingVisualizerSectionViewModel oldViewModel)
                oldViewModel.NewData -= OnNewData;

            if (e.NewValue is TrackingVisualizerSectionViewModel viewModel)
            {
                // A new handler and new pools are made for each new view model, so nothing drawn
                // for the previous one is reused.
                drawHandler = new TrackingVisualizerDrawHandler(objectStackPanel, informationContentStackPanel,
                    new Queue<TextBlock>(Enumerable.Range(0, 32).Select(i => new TextBlock())),
                    new Queue<EllipseCanvas>(Enumerable.Range(0, 32).Select(i => new CrosshairEllipseCanvas())),
                    viewModel.Colors.ToDictionary(color => color, color => new SolidColorBrush(color)));
                viewModel.NewData += OnNewData;
            }
        }

        private void OnNewData(object sender, NewDataEventArgs e)
        {
            // BeginInvoke queues the update on the dispatcher's thread, because WPF children may
            // only be changed there, whatever thread raised NewData.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Lines from the previous data are cleared first, so the panel shows only this
                // update's information.
                informationContentStackPanel.Children.Clear();
                drawHandler.Update(e.CanvasItems);
            }));
        }

        /// <summary>
        /// The size reaches the view model only while the data context is a
        /// TrackingVisualizerSectionViewModel.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DataContext is TrackingVisualizerSectionViewModel viewModel)
            {
                viewModel.ViewWidth = e.NewSize.Width;
                viewModel.ViewHeight = e.NewSize.Height;
            }
        }
    }
}
