/*
 * Dialog view model for editing a firmware configuration's sensor sizes. The add and remove
 * commands change Model.SensorSizes directly and then call UpdateSensorSizes. That method sorts
 * the model list in place and refills the bound collection, so both stay in ascending order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.Model;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirSensorProductionEditSensorSizesDialogViewModel : DialogViewModelBase<AirSensorProductionConfiguration.Firmware>
    {
        public AirSensorProductionEditSensorSizesDialogViewModel(AirSensorProductionConfiguration.Firmware model)
        : base(model, "Edit Sensor Sizes")
        {
            UpdateSensorSizes();
            AddSensorSizeCommand = CreateCommand(OnAddSensorSizePressed);
            RemoveSensorSizeCommand = CreateCommand(OnRemoveSensorSizePressed);
        }

        public ObservableCollection<int> SensorSizes { get; } = new ObservableCollection<int>();

        public int SelectedSensorSize { get; set; }

        public int SizeToAdd { get; set; }

        public ICommand AddSensorSizeCommand { get; }

        public ICommand RemoveSensorSizeCommand { get; }

        /// <summary>
        /// If the model has no list yet, the bound collection is left unchanged. The first add
        /// creates the list.
        /// </summary>
        private void UpdateSensorSizes()
        {
            if (Model.SensorSizes == null)
            {
                return;
            }
            
            Model.SensorSizes.Sort();
            SensorSizes.Clear();
            SensorSizes.AddRange(Model.SensorSizes.ToList());
            NotifyPropertyChanged(nameof(SensorSizes));
        }

        private void OnRemoveSensorSizePressed()
        {
            // Zero counts as no selection, so a size of 0 can never be removed. The add path
            // likewise refuses 0.
            if (SelectedSensorSize == 0 || Model.SensorSizes == null || !Model.SensorSizes.Contains(SelectedSensorSize))
            {
                return;
            }
            Model.SensorSizes.Remove(SelectedSensorSize);
            UpdateSensorSizes();
        }

        private void OnAddSensorSizePressed()
        {
            // Duplicates are ignored. For example, with sizes 8 and 16, adding 16 does nothing,
            // while adding 12 gives 8, 12, 16 after sorting.
            if (SizeToAdd == 0 || Model.SensorSizes?.Contains(SizeToAdd) == true)
            {
                return;
            }

            Model.SensorSizes = Model.SensorSizes ?? new List<int>();
            Model.SensorSizes.Add(SizeToAdd);
            UpdateSensorSizes();
        }
    }
}
