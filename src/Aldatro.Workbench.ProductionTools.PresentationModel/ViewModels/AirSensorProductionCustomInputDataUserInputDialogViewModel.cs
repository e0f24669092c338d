/*
 * Dialog view model for entering custom input data values. OK is accepted only when every
 * non-optional column in every row has a non-empty value.
 */
using System.ComponentModel.Composition;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.Model;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirSensorProductionCustomInputDataUserInputDialogViewModel :
        DialogViewModelBase<AirSensorProductionConfiguration.CustomInputData>
    {
        public AirSensorProductionCustomInputDataUserInputDialogViewModel(
            AirSensorProductionConfiguration.CustomInputData model) : base(model, "Custom Input Data") { }

        /// <summary>
        /// Width offered to the view, starting at 100; nothing here changes it.
        /// </summary>
        public double ColumnWidth { get; set; } = 100;

        protected override void OnOk()
        {
            foreach (var row in Model.Rows)
            {
                foreach (var column in row.Columns)
                {
                    // One empty required cell anywhere stops OK. Optional cells may stay empty.
                    if (string.IsNullOrEmpty(column.Value) && !column.Optional)
                    {
                        return;
                    }                    
                }
            }

            base.OnOk();
        }
    }
}
