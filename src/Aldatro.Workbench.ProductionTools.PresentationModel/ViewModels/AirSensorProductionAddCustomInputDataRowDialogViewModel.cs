/*
 * Dialog view model for one custom input data row. It pairs each supplied header with a column of
 * the row, so the view can show one labelled field per header.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.Model;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirSensorProductionAddCustomInputDataRowDialogViewModel :
        DialogViewModelBase<AirSensorProductionCustomInputDataRow>
    {
        public AirSensorProductionAddCustomInputDataRowDialogViewModel(AirSensorProductionCustomInputDataRow model,
                                                                       IReadOnlyList<string> headers) : base(model,
        "Custom Input Data Row")
        {
            ColumnViewModels = new List<CustomInputDataColumnViewModel>();

            // Builds one view model per header. With 3 headers and a row of 2 columns, the third
            // header gets a new column object that is not added to model.Columns. Columns beyond
            // the header count are not shown.
            for (var i = 0; i < headers.Count; i++)
            {
                var column = i < model.Columns.Count ? model.Columns[i] : new AirSensorProductionCustomInputDataColumn();
                ColumnViewModels.Add(new CustomInputDataColumnViewModel(headers[i], column));
            }
        }

        public List<CustomInputDataColumnViewModel> ColumnViewModels { get; set; }

        public class CustomInputDataColumnViewModel
        {
            public CustomInputDataColumnViewModel(string header, AirSensorProductionCustomInputDataColumn column)
            {
                Header = header;
                Column = column;
            }

            public string Header { get; set; }
            public AirSensorProductionCustomInputDataColumn Column { get; set; }
        }
    }
}
