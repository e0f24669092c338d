/*
 * Dialog view model that offers every ArticleNumberFormat value for selection, starting at
 * ProductName_SensorIdentifier. The model is only handed to the base.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.Model;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirSensorProductionArticleFormatDialogViewModel :
        DialogViewModelBase<AirSensorProductionArticleNumber>
    {
        public AirSensorProductionArticleFormatDialogViewModel(AirSensorProductionArticleNumber model) : base(
            model, "Article Number Format")
        {
        }

        public ArticleNumberFormat SelectedFormat { get; set; } = ArticleNumberFormat.ProductName_SensorIdentifier;

        /// <summary>
        /// Enumerates the enum by reflection on each read, so new enum members appear without
        /// changes here.
        /// </summary>
        public IEnumerable<ArticleNumberFormat> Formats =>
        typeof(ArticleNumberFormat).GetEnumValues().Cast<ArticleNumberFormat>();
    }
}
