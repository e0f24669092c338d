/*
 * Keeps a canvas of item view models built from a source of positionable objects. It lets the user
 * select them by toggling or by dragging a region, and change them by dragging, by grid steps, by
 * flipping or by rotating, with undo and redo. Each change is wrapped in a position-snapshot
 * operation: positions are captured before and after, and the result is pushed onto a linear
 * history. Dragging needs BeginDragItem, any number of MoveDraggedItem calls, then EndDragItem,
 * and it becomes one history entry. Region selection follows the same pattern with
 * BeginSelectionRegion, ExtendSelectionRegion and EndSelectionRegion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.Presentation.ViewModels
{
    public class GridCanvasViewModel : ViewModelBase
    {
        private IEnumerable itemsSource;
        /// <summary>
        /// Rebuilt from scratch by UpdateItems whenever the source is replaced or reports a change,
        /// so the old item view models are discarded and new ones are created.
        /// </summary>
        private ObservableCollection<GridCanvasItemViewModel> itemViewModels = new ObservableCollection<GridCanvasItemViewModel>();
        /// <summary>
        /// Set only between BeginDragItem and EndDragItem, so it also tells whether a drag is in
        /// progress.
        /// </summary>
        private GridCanvasItemViewModel draggedItemViewModel;
        /// <summary>
        /// Where the pointer sits inside the dragged item; it is subtracted from the pointer so the
        /// item does not jump to the cursor.
        /// </summary>
        private Point dragOffset;
        private readonly ObservableCollection<object> overlayViewModels = new ObservableCollection<object>();
        private double gridSize;
        private SelectionRegionViewModel selectionRegionViewModel;
        /// <summary>
        /// Created at drag start, before any position changes, so its old positions are the
        /// pre-drag layout.
        /// </summary>
        private Move currentMove;
        private readonly OperationManager operationManager = new OperationManager();

        /// <summary>
        /// Undoable edit on a fixed set of items. Complete must run after the change has been
        /// applied, and Undo and Redo replay the stored result.
        /// </summary>
        private abstract class Operation
        {
            protected Operation(GridCanvasItemViewModel[] itemViewModels)
            {
                ItemViewModels = itemViewModels;
            }

            public GridCanvasItemViewModel[] ItemViewModels { get; private set; }

            public abstract void Complete();
            public abstract void Redo();
            public abstract void Undo();
        }

        private abstract class PositionalChangeOperation : Operation
        {
            protected PositionalChangeOperation(GridCanvasItemViewModel[] itemViewModels) : base(itemViewModels)
            {
                // Snapshot taken in the constructor, so the operation must be created before the
                // items are changed.
                OldPositions = ItemViewModels.Select(i => i.Position).ToArray();
            }

            public Vector[] OldPositions { get; private set; }
            public Vector[] NewPositions { get; private set; }

            public override void Complete()
            {
                // Captures the positions after the change; Redo relies on this having been called.
                NewPositions = ItemViewModels.Select(i => i.Position).ToArray();
            }

            public override void Undo()
            {
                // OldPositions and NewPositions are parallel to ItemViewModels by index.
                for (var i = 0; i < ItemViewModels.Length; i++)
                {
                    ItemViewModels[i].Position = OldPositions[i];
                }
            }

            public override void Redo()
            {
                for (var i = 0; i < ItemViewModels.Length; i++)
                {
                    ItemViewModels[i].Position = NewPositions[i];
                }
            }
        }

        /// <summary>
        /// Move, Flip and Rotation differ only in type and share the snapshot behaviour of their
        /// base.
        /// </summary>
        private class Move : PositionalChangeOperation
        {
            public Move(GridCanvasItemViewModel[] itemViewModels) : base(itemViewModels)
            {
            }
        }

        private class Flip : PositionalChangeOperation
        {
            public Flip(GridCanvasItemViewModel[] itemViewModels) : base(itemViewModels)
            {
            }
        }

        private class Rotation : PositionalChangeOperation
        {
            public Rotation(GridCanvasItemViewModel[] itemViewModels) : base(itemViewModels)
            {
            }
        }

        private class OperationManager
        {
            private List<Operation> operations = new List<Operation>();
            /// <summary>
            /// Index of the last applied operation; -1 means nothing is applied, and entries after
            /// it are redoable.
            /// </summary>
            private int currentIndex = -1;

            public void AddOperation(Operation operation)
            {
                // Drops the redo tail before appending. For example, with 3 entries and
                // currentIndex 0 after two undos, it removes 3-0-1 = 2 entries, adds the new one
                // and moves the index to 1.
                operations.RemoveRange(currentIndex + 1, operations.Count - currentIndex - 1);
                operations.Add(operation);
                currentIndex++;
            }

            public void Redo()
            {
                // Already at the newest entry, so there is nothing to redo.
                if (currentIndex == operations.Count - 1)
                {
                    // No more operations
                    return;
                }
                currentIndex++;
                operations[currentIndex].Redo();
            }

            public void Undo()
            {
                if (currentIndex == -1)
                {
                    // No operations
                    return;
                }
                // Reverts the current entry first, then steps back, so a later Redo reapplies that
                // same entry.
                operations[currentIndex].Undo();
                currentIndex--;
            }

            public void Clear()
            {
                operations.Clear();
                currentIndex = -1;
            }
        }

        public IEnumerable<GridCanvasItemViewModel> ItemViewModels => itemViewModels;

        public IEnumerable<object> OverlayViewModels => overlayViewModels; 

        public double GridSize
        {
            get { return gridSize; }
            set { SetPropertyBackingField(ref gridSize, value); }
        }

        public SelectionRegionViewModel SelectionRegionViewModel
        {
            get { return selectionRegionViewModel; }
            // Swaps the overlay entry, so at most one selection region is in the overlays at a
            // time.
            set
            {
                if (selectionRegionViewModel != null)
                {
                    overlayViewModels.Remove(selectionRegionViewModel);
                }

                selectionRegionViewModel = value;

                if (selectionRegionViewModel != null)
                {
                    overlayViewModels.Add(selectionRegionViewModel);
                }
            }
        }

        public void SetItemSource(IEnumerable itemsSource)
        {
            this.itemsSource.As<INotifyCollectionChanged>(n => n.CollectionChanged -= OnItemsChanged);

            this.itemsSource = itemsSource;

            this.itemsSource.As<INotifyCollectionChanged>(n => n.CollectionChanged += OnItemsChanged);
            NotifyPropertyChanged("ItemViewModels");

            // Rebuilds the items at once, so the new source shows without waiting for a change
            // event.
            UpdateItems();
        }

        public void BeginDragItem(GridCanvasItemViewModel draggedItemViewModel, Point dragOffset)
        {
            this.draggedItemViewModel = draggedItemViewModel;
            // Selects the dragged item before the snapshot below, so it is always part of the
            // recorded move.
            this.draggedItemViewModel.IsSelected = true;
            this.dragOffset = dragOffset;
            currentMove = new Move(GetSelectedItemViewModels());
        }

        public void MoveDraggedItem(Point position)
        {
            if (draggedItemViewModel == null)
            {
                return;
            }

            var iPosition = position - dragOffset;
            // Snaps the dragged item's target to the nearest grid multiple and turns that into a
            // delta from its current position. With GridSize 10, a target X of 37 and a current X
            // of 20: Round(3.7)*10 = 40, so the delta is 20.
            var snapOffset = new Point(Math.Round(iPosition.X / GridSize) * GridSize - draggedItemViewModel.X, Math.Round(iPosition.Y / GridSize) * GridSize - draggedItemViewModel.Y);

            // All selected items shift by the same delta, which keeps their relative layout. Items
            // that were off the grid stay off it.
            foreach (var vm in itemViewModels.Where(i => i.IsSelected))
            {
                vm.X += snapOffset.X;
                vm.Y += snapOffset.Y;
            }
        }

        public void EndDragItem()
        {
            if (draggedItemViewModel == null)
            {
                return;
            }

            // Records the final positions; because the move is added only here, the whole drag is
            // one undo step.
            currentMove.Complete();
            operationManager.AddOperation(currentMove);
            currentMove = null;
            draggedItemViewModel = null;
        }

        public void BeginSelectionRegion(Point position)
        {
            // Starts as a zero-size region at the press point; both corners begin equal.
            SelectionRegionViewModel = new SelectionRegionViewModel(position.X, position.Y, position.X, position.Y);
        }

        public void Undo()
        {
            operationManager.Undo();
        }

        public void Redo()
        {
            operationManager.Redo();
        }

        public void ExtendSelectionRegion(Point position)
        {
            if (SelectionRegionViewModel == null)
            {
                return;
            }

            // Only the second corner follows the pointer, while the start corner stays where the
            // region began.
            SelectionRegionViewModel.X1 = position.X;
            SelectionRegionViewModel.Y1 = position.Y;
        }

        public void EndSelectionRegion(double zoom)
        {
            if (SelectionRegionViewModel == null)
            {
                return;
            }

            var rect = SelectionRegionViewModel.GetRect();

            foreach (var itemViewModel in itemViewModels)
            {
                // Tests the item's position shifted by 24 on each axis and scaled by zoom. For
                // example, X 100, Y 50 at zoom 2 gives (248, 148). Matching items are added to the
                // selection, and nothing is deselected here.
                var vmPosition = (new Vector(itemViewModel.X + 24, itemViewModel.Y + 24)) * zoom;
                if (rect.Contains(vmPosition.X, vmPosition.Y))
                {
                    itemViewModel.IsSelected = true;
                }
            }

            // Clearing the property also removes the region from the overlays.
            SelectionRegionViewModel = null;
        }

        public void ToggleItemSelection(GridCanvasItemViewModel itemViewModel)
        {
            itemViewModel.ToggleSelection();
        }

        public void ClearItemSelection()
        {
            foreach (var itemViewModel in itemViewModels)
            {
                itemViewModel.IsSelected = false;
            }
        }


        public void MoveSelection(int stepX, int stepY)
        {
            // Steps are in grid cells. For example, stepX -1 with GridSize 10 moves the selection
            // by -10.
            MoveSelectedViewModels(new Vector(stepX * GridSize, stepY * GridSize));
        }

        public void FlipSelection(bool flipX, bool flipY)
        {
            PerformOperationOnSelectedViewModels<Flip>(itemViewModels => new Flip(itemViewModels), itemViewModels =>
            {
                // Bounding extents of the selected items' positions, used as the mirror frame.
                var minX = double.MaxValue;
                var minY = double.MaxValue;
                var maxX = double.MinValue;
                var maxY = double.MinValue;

                foreach (var itemViewModel in itemViewModels)
                {
                    if (itemViewModel.X < minX)
                    {
                        minX = itemViewModel.X;
                    }
                    if (itemViewModel.Y < minY)
                    {
                        minY = itemViewModel.Y;
                    }
                    if (itemViewModel.X > maxX)
                    {
                        maxX = itemViewModel.X;
                    }
                    if (itemViewModel.Y > maxY)
                    {
                        maxY = itemViewModel.Y;
                    }
                }

                foreach (var itemViewModel in itemViewModels)
                {
                    if (flipX)
                    {
                        // Mirrors within the extents, so the bounds stay the same. With minX 0,
                        // maxX 40 and X 10, the new X is 30.
                        itemViewModel.X = maxX - itemViewModel.X + minX;
                    }
                    if (flipY)
                    {
                        itemViewModel.Y = maxY - itemViewModel.Y + minY;
                    }
                }
            });
        }

        public void RotateSelection()
        {
            // Quarter-turns the selection around the top-left of its bounds, mapping (X, Y) to
            // (maxY - Y + minX, X - minX + minY). With minX = minY = 0 and maxY 20, (10, 0)
            // becomes (20, 10) and (0, 20) becomes (0, 0).
            PerformOperationOnSelectedViewModels<Rotation>(itemViewModels => new Rotation(itemViewModels), itemViewModels =>
            {
                var minX = double.MaxValue;
                var minY = double.MaxValue;

                foreach (var itemViewModel in itemViewModels)
                {
                    if (itemViewModel.X < minX)
                    {
                        minX = itemViewModel.X;
                    }
                    if (itemViewModel.Y < minY)
                    {
                        minY = itemViewModel.Y;
                    }
                }

                var maxY = itemViewModels.Max(i => i.Y);
                foreach (var itemViewModel in itemViewModels)
                {
                    // The old X is saved because X is overwritten before the new Y is computed
                    // from it.
                    var tempX = itemViewModel.X - minX;
                    itemViewModel.X = maxY - itemViewModel.Y + minX;
                    itemViewModel.Y = tempX + minY;
                }
            });
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateItems();
        }

        private void UpdateItems()
        {
            // Cleared before the null check, so a null source leaves the canvas empty.
            itemViewModels.Clear();

            if (itemsSource == null)
            {
                return;
            }

            // Every source element must be an IPositionable, otherwise Cast throws when the
            // sequence is enumerated.
            itemViewModels.AddRange(itemsSource.Cast<IPositionable>().Select(p => new GridCanvasItemViewModel(p)));
        }

        private void MoveSelectedViewModels(Vector offset)
        {
            PerformOperationOnSelectedViewModels<Move>(itemViewModels => new Move(itemViewModels), itemViewModels =>
            {
                foreach (var itemViewModel in itemViewModels)
                {
                    itemViewModel.X += offset.X;
                    itemViewModel.Y += offset.Y;
                }
            });
        }

        private GridCanvasItemViewModel[] GetSelectedItemViewModels()
        {
            return ItemViewModels.Where(i => i.IsSelected).ToArray();
        }

        /// <summary>
        /// Runs the steps in order: snapshot, apply, complete, record. An empty selection returns
        /// early, so no empty history entries are created.
        /// </summary>
        private void PerformOperationOnSelectedViewModels<TOperation>(System.Func<GridCanvasItemViewModel[], TOperation> createOperation, System.Action<GridCanvasItemViewModel[]> action) where TOperation : Operation
        {
            var itemViewModels = GetSelectedItemViewModels();

            if (!itemViewModels.Any())
            {
                return;
            }

            var operation = createOperation(itemViewModels);
            action(itemViewModels);
            operation.Complete();
            operationManager.AddOperation(operation);
        }
    }
}
