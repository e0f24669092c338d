/*
 * Dialog view model for entering an article number name. OK is refused when the name is empty or
 * matches another article in the supplied list.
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
    public class AirSensorProductionAddAirBarArticleDialogViewModel :
        DialogViewModelBase<AirSensorProductionArticleNumber>
    {
        private readonly List<AirSensorProductionArticleNumber> articleNumbers;
        /// <summary>
        /// Name captured at construction, so that keeping the unchanged name in OnOk is not counted
        /// as a duplicate.
        /// </summary>
        private readonly string originalName;

        public AirSensorProductionAddAirBarArticleDialogViewModel(AirSensorProductionArticleNumber model,
                                                                  List<AirSensorProductionArticleNumber> articleNumbers) :
            base(
                model, "Article Number")
        {
            originalName = model.Name;
            this.articleNumbers = articleNumbers;
        }

        protected override void OnOk()
        {
            if (string.IsNullOrEmpty(Model.Name))
            {
                return;
            }

            // string.Equals is case-sensitive here. For example, renaming to "ABC" is refused if
            // another entry is "ABC", but not if it is "abc".
            if (!Model.Name.Equals(originalName) && articleNumbers.Any(a => a.Name.Equals(Model.Name)))
            {
                return;
            }

            base.OnOk();
        }
    }
}
