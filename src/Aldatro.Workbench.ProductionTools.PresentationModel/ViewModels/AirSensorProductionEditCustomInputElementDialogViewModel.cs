/*
 * Dialog view model without a model object, titled "Element Name", that only holds the Name string
 * the user enters.
 */
using System.ComponentModel.Composition;
using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirSensorProductionEditCustomInputElementDialogViewModel : DialogViewModelBase
    {
        public AirSensorProductionEditCustomInputElementDialogViewModel() : base("Element Name")
        {
        }

        public string Name { get; set; }
    }
}
