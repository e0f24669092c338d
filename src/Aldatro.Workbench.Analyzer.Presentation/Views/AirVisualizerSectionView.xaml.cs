/*
 * Code-behind that turns mouse and arrow-key input into panning and zooming of the air visualizer
 * section, and supplies the view's available size to its view model. On Loaded it resolves a
 * hotspots rendering view model and gives it the signal canvas and the section view model. It also
 * starts a loop that, about every 10 ms, marshals onto the dispatcher and pans by the arrow keys
 * currently held. Preview key handlers fill pressedKeys, and the loop reads it, so keyboard
 * panning is time-based rather than tied to key-repeat. Left-button dragging pans by pointer
 * deltas, and the mouse wheel changes zoom in fixed steps within a bounded range.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Aldatro.Common.Presentation;
using Aldatro.Workbench.Analyzer.Model.ProjectItems;
using Aldatro.Common.PresentationModel.ViewServices;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels;
using Aldatro.Workbench.Analyzer.Presentation.ViewModels;
using Point = System.Windows.Point;
using System.Windows.Controls.Primitives;

namespace Aldatro.Workbench.Analyzer.Presentation.Views
{
    /// <summary>
    /// Interaction logic for AirVisualizerSectionView.xaml
    /// </summary>
    public partial class AirVisualizerSectionView : IAirVisualizerViewSizeServices
    {
        /// <summary>
        /// Last pointer position during a left-button drag; null when no drag is active.
        /// </summary>
        private Point? lastPanPosition = null;
        private HotspotsRenderingViewModel hotspotsRenderingViewModel;
        /// <summary>
        /// Arrow keys held right now; only keys in keysToHandle are ever added.
        /// </summary>
        private HashSet<Key> pressedKeys = new HashSet<Key>();
        private HashSet<Key> keysToHandle = new HashSet<Key>() { Key.Up, Key.Left, Key.Right, Key.Down };

        public AirVisualizerSectionView()
        {
            PreviewKeyDown += OnKeyDown;
            PreviewKeyUp += OnKeyUp;

            DataContextChanged += (d, e) =>
            {
                if (DataContext != null)
                {
                    ((AirVisualizerSectionViewModel)DataContext).ViewSizeServices = this;
                }
            };

            Loaded += (d, e) =>
            {
                var services = this.Find<IContainerServices>();

                var container = services.Container;

                hotspotsRenderingViewModel = container.Resolve<HotspotsRenderingViewModel>();
                hotspotsRenderingViewModel.SignalCanvas = SignalCanvas;
                hotspotsRenderingViewModel.SectionViewModel = (AirVisualizerSectionViewModel)DataContext;

                d3dImageControl.DataContext = hotspotsRenderingViewModel;

                // Runs the panning loop off the UI thread. It ends when the dispatcher is shutting
                // down, when the view is no longer loaded, or when the dispatcher call throws.
                System.Threading.Tasks.Task.Factory.StartNew(async () =>
                {
                    // Real elapsed time is passed to each tick, so pan speed does not depend on
                    // how regularly the ticks run.
                    var lastTime = DateTime.UtcNow;
                    var run = true;

                    while (run)
                    {
                        if (Dispatcher.HasShutdownStarted)
                        {
                            break;
                        }

                        try
                        {
                            await Dispatcher.InvokeAsync(() =>
                            {
                                // Being unloaded stops this loop; if the view loads again, Loaded
                                // starts a new one.
                                if (!IsLoaded)
                                {
                                    run = false;
                                    return;
                                }

                                var time = DateTime.UtcNow;
                                UpdateKeybasedPanning(time - lastTime);
                                lastTime = time;
                            });
                        }
                        catch
                        {
                            // Ignore since the window is probably closing
                            break;
                        }

                        await System.Threading.Tasks.Task.Delay(10);
                    }
                });
            };

            InitializeComponent();
        }

        private void UpdateKeybasedPanning(TimeSpan frameTime)
        {
            var pixelsPerSecond = 500;
            // 500 pixels per second scaled by the frame time; a 20 ms frame gives 10 pixels.
            // Opposite keys cancel out.
            var delta = frameTime.TotalSeconds * pixelsPerSecond;

            var horizontalDelta = 0.0;

            if (pressedKeys.Contains(Key.Right))
            {
                horizontalDelta += delta;
            }
            if (pressedKeys.Contains(Key.Left))
            {
                horizontalDelta -= delta;
            }

            var verticalDelta = 0.0;

            if (pressedKeys.Contains(Key.Down))
            {
                verticalDelta += delta;
            }
            if (pressedKeys.Contains(Key.Up))
            {
                verticalDelta -= delta;
            }

            hotspotsRenderingViewModel.SectionViewModel.Pan((float)horizontalDelta, (float)verticalDelta);
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs args)
        {
            args.Handled = true;

            var visualizerProjectItem = hotspotsRenderingViewModel.SectionViewModel.Model;
            // Delta divided by its absolute value gives only the sign, so each wheel event changes
            // zoom by exactly 0.1, whatever its size.
            var newZoom = visualizerProjectItem.Zoom + 0.1*(args.Delta / Math.Abs(args.Delta));

            // Steps that would leave 0.5 to 8 are dropped rather than clamped. For example, 8.0 +
            // 0.1 is ignored.
            if (newZoom < 0.5 || newZoom > 8)
            {
                return;
            }

            visualizerProjectItem.Zoom = newZoom;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            lastPanPosition = e.GetPosition(this);

            e.Handled = true;

            // Focus is queued on the dispatcher so it runs after the current input event, which
            // lets arrow-key events reach this view.
            Dispatcher.InvokeAsync(() =>
            {
                Focus();
                Keyboard.Focus(this);
            });
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            lastPanPosition = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            if (!lastPanPosition.HasValue)
            {
                return;
            }

            var currentPosition = e.GetPosition(this);
            // Pans by the movement since the last event, then advances the anchor, so each move
            // adds only its own increment.
            var offset = currentPosition - lastPanPosition.Value;

            hotspotsRenderingViewModel.SectionViewModel.Pan((float)offset.X, (float)offset.Y);
            lastPanPosition = currentPosition;
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (!keysToHandle.Contains(e.Key))
            {
                return;
            }

            pressedKeys.Remove(e.Key);
            e.Handled = true;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!keysToHandle.Contains(e.Key))
            {
                return;
            }

            pressedKeys.Add(e.Key);
            e.Handled = true;
        }

        private void SensorToggleButton_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same deferred refocus as OnMouseDown, so keyboard focus comes back to this view
            // after the toggle button is pressed.
            Dispatcher.InvokeAsync(() =>
            {
                Focus();
                Keyboard.Focus(this);
            });
        }

        Size IAirVisualizerViewSizeServices.GetAvailableSize()
        {
            // Uses the reference border's rendered size, which stays zero until layout has run.
            return new Size(SizeReferenceBorder.ActualWidth, SizeReferenceBorder.ActualHeight);
        }
    }
}
