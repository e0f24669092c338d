/*
 * Draws tracked touch objects and their descriptions onto two stack panels using UI elements
 * supplied and recycled from the caller's pools. Update merges each batch into a per-Id table
 * stamped with its arrival time, drops items reported Lost or not refreshed within 2.5 seconds,
 * redraws the rest through Draw and rebuilds the Id-sorted information list. The two element
 * queues are rotated so the same elements are reused on every update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Aldatro.Workbench.Analyzer.Presentation.Views;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.Presentation
{
    public class TrackingVisualizerDrawHandler
    {
        private StackPanel objectStackPanel;
        private StackPanel informationContentStackPanel;
        private Queue<TextBlock> informationTextBlocks;
        private Queue<EllipseCanvas> objectCanvases;
        /// <summary>
        /// Must hold a brush for every item Color, since Draw and Update both index it directly and
        /// a missing key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<Color, SolidColorBrush> brushes;

        private List<InformationViewModel> informationItems = new List<InformationViewModel>();

        /// <summary>
        /// Latest view model per Id with the UTC time it was last reported; entries older than 2500
        /// ms are dropped in Update.
        /// </summary>
        private Dictionary<int, Tuple<CanvasItemViewModel, DateTime>> activeObjectCanvases =
            new Dictionary<int, Tuple<CanvasItemViewModel, DateTime>>();

        public TrackingVisualizerDrawHandler(StackPanel objectStackPanel, StackPanel informationContentStackPanel, 
            Queue<TextBlock> informationTextBlocks, Queue<EllipseCanvas> objectCanvases, Dictionary<Color, SolidColorBrush> brushes)
        {
            this.objectStackPanel = objectStackPanel;
            this.informationContentStackPanel = informationContentStackPanel;
            this.informationTextBlocks = informationTextBlocks;
            this.objectCanvases = objectCanvases;
            this.brushes = brushes;
        }

        public void Update(IEnumerable<CanvasItemViewModel> items)
        {
            objectStackPanel.Children.Clear();

            var removeList = new List<int>();
            var now = DateTime.UtcNow;

            foreach (var item in items)
            {
                // Removing first lets the Add below replace an existing Id without a duplicate-key
                // exception; a Lost item is removed here and not re-added.
                activeObjectCanvases.Remove(item.Id);
                // Information entries match on both Id and InteractionType, so one Id reported
                // with two interaction types keeps two entries.
                informationItems.Remove(i => i.Id == item.Id && i.InteractionType == item.InteractionType, true);

                if (item.Status != Status.Lost)
                {
                    activeObjectCanvases.Add(item.Id, new Tuple<CanvasItemViewModel, DateTime>(item, now));

                    informationItems.Add(new InformationViewModel(item.Id, item.InteractionType,
                    item.DescriptionText, item.Location, item.Size, item.Color));
                }
            }

            // Expired Ids are collected first because removing from a Dictionary while enumerating
            // it throws InvalidOperationException.
            foreach (var kvp in activeObjectCanvases)
            {
                if (now - kvp.Value.Item2 > TimeSpan.FromMilliseconds(2500))
                {
                    removeList.Add(kvp.Key);
                }
            }
            
            foreach (var id in removeList)
            {
                activeObjectCanvases.Remove(id);
                informationItems.Remove(i => i.Id == id, true);
            }

            foreach (var item in activeObjectCanvases)
            {
                Draw(item.Value.Item1);
            }

            // OrderBy is stable, so entries sharing an Id keep their insertion order.
            informationItems = informationItems.OrderBy(o => o.Id).ToList();

            informationContentStackPanel.Children.Clear();

            // Add the recognized touch information entries.
            foreach (var item in informationItems)
            {
                // Taking from the front and re-enqueuing at the back cycles the pool, so the same
                // text blocks are reused on each update.
                var textBlock = informationTextBlocks.Dequeue();
                informationTextBlocks.Enqueue(textBlock);

                textBlock.Text = TrackingVisualizerSectionView.InformationViewString(item);
                textBlock.Foreground = brushes[item.Color];

                informationContentStackPanel.Children.Add(textBlock);
            }
        }

        /// <summary>
        /// Places one pooled ellipse canvas at the item's position and size, and when the canvas is
        /// a CrosshairEllipseCanvas also draws two centered lines across it.
        /// </summary>
        private void Draw(CanvasItemViewModel item)
        {
            // Fetch the next ellipse from the queue and render it.
            var currentObjectCanvas = objectCanvases.Dequeue();
            objectCanvases.Enqueue(currentObjectCanvas);

            // Add it to the stack panel.
            objectStackPanel.Children.Add(currentObjectCanvas);

            // Determine the brush corresponding to the item's color.
            var objectBrush = brushes[item.Color];

            // Set the ellipse up to be rendered at the item's location.
            currentObjectCanvas.Ellipse.Fill = objectBrush;
            currentObjectCanvas.Ellipse.Width = item.Width;
            currentObjectCanvas.Ellipse.Height = item.Height;

            Canvas.SetLeft(currentObjectCanvas.Ellipse, item.X);
            Canvas.SetTop(currentObjectCanvas.Ellipse, item.Y);

            var crosshairEllipseCanvas = currentObjectCanvas as CrosshairEllipseCanvas;
            if (crosshairEllipseCanvas != null)
            {
                // Line coordinates are local to the ellipse's box and then shifted by the same
                // Left and Top; for a 40 by 20 item the horizontal line runs from (0, 10) to (40,
                // 10) and the vertical one from (20, 0) to (20, 20).
                crosshairEllipseCanvas.HorizontalLine.X1 = 0;
                crosshairEllipseCanvas.HorizontalLine.X2 = item.Width;
                crosshairEllipseCanvas.HorizontalLine.Y1 = item.Height / 2;
                crosshairEllipseCanvas.HorizontalLine.Y2 = item.Height / 2;

                crosshairEllipseCanvas.VerticalLine.Y1 = 0;
                crosshairEllipseCanvas.VerticalLine.Y2 = item.Height;
                crosshairEllipseCanvas.VerticalLine.X1 = item.Width / 2;
                crosshairEllipseCanvas.VerticalLine.X2 = item.Width / 2;

                Canvas.SetLeft(crosshairEllipseCanvas.HorizontalLine, item.X);
                Canvas.SetTop(crosshairEllipseCanvas.HorizontalLine, item.Y);
                
                Canvas.SetLeft(crosshairEllipseCanvas.VerticalLine, item.X);
                Canvas.SetTop(crosshairEllipseCanvas.VerticalLine, item.Y);
            }
        }
    }
}
