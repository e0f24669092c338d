/*
 * Turns an optional sequence of strings into a list of item view models, each pairing a one-based
 * position with its string, and reports whether the list holds more than one entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Aldatro.Common.PresentationModel;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    public class DeviceInformationListViewModel
    {
        public List<DeviceInformationListItemViewModel> Items { get; } = new List<DeviceInformationListItemViewModel>();

        public DeviceInformationListViewModel(IEnumerable<string> items = null)
        {
            // Numbering starts at 1 and follows enumeration order, so "a","b" become (1,"a") and
            // (2,"b"); null or empty input leaves Items empty.
            int i = 1;
            if (items != null && items.Any())
            {
                foreach (string item in items)
                {
                    this.Items.Add(new DeviceInformationListItemViewModel(i++, item));
                }

            }
        }

        public bool HasMultipleItems => this.Items.Count > 1;
    }

    public class DeviceInformationListItemViewModel
    {
        public DeviceInformationListItemViewModel(int index, string value)
        {
            this.Index = index;
            this.Value = value;
        }

        public int Index { get; private set; }

        public string Value { get; private set; }
    }
}
