/*
 * Tree node for error information, holding a name, description, status, optional low and high
 * thresholds and an expansion flag. Children are kept in an observable collection, so bound tree
 * views see nodes as they are added. Each node knows its parent, and CalculateLevel turns the
 * parent chain into a depth that NameColumnWidth uses to narrow the name column as nodes nest.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels
{
    public class ErrorInformationNodeViewModel : ViewModelBase
    {
        private bool isExpanded;
        private bool hasThresholds;
        private string status;
        private int thresholdLow;
        private int thresholdHigh;

        private readonly ObservableCollection<ErrorInformationNodeViewModel> childViewModels =
            new ObservableCollection<ErrorInformationNodeViewModel>();

        /// <summary>
        /// Children may be given here or later through AddChildNodeViewModels, and a null children
        /// argument leaves the collection empty. The parent is not told about this node, so the
        /// caller must also add the node to the parent's children.
        /// </summary>
        public ErrorInformationNodeViewModel(string name, string description, string status,
            ErrorInformationNodeViewModel parent, IEnumerable<ErrorInformationNodeViewModel> children = null)
        {
            Name = name;
            Description = description;
            Status = status;
            Parent = parent;

            if (children != null)
            {
                foreach (var child in children)
                {
                    childViewModels.Add(child);
                }
            }
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public double Level { get; private set; }
        public ErrorInformationNodeViewModel Parent { get; private set; }

        /// <summary>
        /// Narrows by 19 per depth step from a base of 400: Level 0 gives 381 and Level 2 gives
        /// 343. It reads Level, so it reflects depth only after CalculateLevel has run.
        /// </summary>
        public double NameColumnWidth
        {
            get
            {
                return 400 - 19*(Level + 1);
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                SetPropertyBackingField(ref status, value, "Status");
            }
        }

        public int ThresholdLow
        {
            get { return thresholdLow; }
            set
            {
                SetPropertyBackingField(ref thresholdLow, value, "ThresholdLow");
            }
        }

        public int ThresholdHigh
        {
            get { return thresholdHigh; }
            set
            {
                SetPropertyBackingField(ref thresholdHigh, value, "ThresholdHigh");
            }
        }

        public bool HasThresholds
        {
            get { return hasThresholds; }
            set
            {
                SetPropertyBackingField(ref hasThresholds, value, "HasThresholds");
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                SetPropertyBackingField(ref isExpanded, value, "IsExpanded");
            }
        }

        public IEnumerable<ErrorInformationNodeViewModel> ChildViewModels
        {
            get { return childViewModels; }
        }

        /// <summary>
        /// A null sequence is ignored. Items are appended in order, with no check for duplicates.
        /// </summary>
        public void AddChildNodeViewModels(IEnumerable<ErrorInformationNodeViewModel> children)
        {
            if (children == null)
                return;

            foreach (var child in children)
            {
                childViewModels.Add(child);
            }
        }

        /// <summary>
        /// Walks the Parent links up to the root and adds one to Level per ancestor, so a root
        /// stays at 0 and a grandchild reaches 2.
        /// </summary>
        public void CalculateLevel()
        {
            var parentNode = Parent;
            while (parentNode != null)
            {
                Level++;
                parentNode = parentNode.Parent;
            }
        }
    }
}
