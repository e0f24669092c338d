/*
 * Dialog view model for an air sensor article number: its name and a list of name/value elements,
 * with thresholds, sensor sizes and light pipe angles offered as choices. The add and remove
 * commands change Model.Elements first and then rebuild the bound Elements copy from it, so both
 * keep the same order. OK is accepted only for a non-empty name that no other article uses, with
 * every element having a name and a value and no element name repeated.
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
    public class AirSensorProductionAddAirSensorArticleDialogViewModel : DialogViewModelBase<AirSensorProductionArticleNumber>
    {
        private readonly List<AirSensorProductionArticleNumber> articleNumbers;
        private readonly string originalName;

        public AirSensorProductionAddAirSensorArticleDialogViewModel(AirSensorProductionArticleNumber model, List<AirSensorProductionArticleNumber> articleNumbers, List<string> thresholds, List<int> sensorSizes) : base(model, "Article Number")
        {
            // Kept so that an unchanged name passes the duplicate check in OnOk.
            originalName = model.Name;
            this.articleNumbers = articleNumbers;
            Thresholds = thresholds;
            SensorSizes = sensorSizes;
            // Fixed choices of 0 and 90; unlike thresholds and sizes, they are not passed in.
            LightPipeAngles = new List<int> {0, 90};
            AddArticleNumberElementCommand = CreateCommand(OnAddArticleNumberElementPressed);
            RemoveArticleNumberElementCommand = CreateCommand(OnRemoveArticleNumberElementPressed);
            // Binding copy of Model.Elements. Edits go to the model list, and this copy is
            // refilled after each one.
            Elements = new ObservableCollection<AirSensorProductionArticleNumberElement>();
            Elements.AddRange(Model.Elements);
        }

        public ICommand AddArticleNumberElementCommand { get; }

        public ICommand RemoveArticleNumberElementCommand { get; }

        public AirSensorProductionArticleNumberElement SelectedArticleNumberElement { get; set; }

        public ObservableCollection<AirSensorProductionArticleNumberElement> Elements { get; }

        public List<string> Thresholds { get; set; }

        public List<int> SensorSizes { get; set; }

        public List<int> LightPipeAngles { get; set; }

        private void OnAddArticleNumberElementPressed()
        {
            // New elements are inserted at the front, so they appear at the top after the rebuild.
            Model.Elements.Insert(0, new AirSensorProductionArticleNumberElement());
            Elements.Clear();
            Elements.AddRange(Model.Elements);
        }

        private void OnRemoveArticleNumberElementPressed()
        {
            if (SelectedArticleNumberElement == null)
            {
                return;
            }

            Model.Elements.Remove(SelectedArticleNumberElement);
            Elements.Clear();
            Elements.AddRange(Model.Elements);
        }

        protected override void OnOk()
        {
            if (string.IsNullOrEmpty(Model.Name))
            {
                return;
            }

            // With the null-conditional and == true, a null list skips the duplicate check instead
            // of throwing.
            if (!Model.Name.Equals(originalName) && articleNumbers?.Any(a => a.Name.Equals(Model.Name)) == true)
            {
                return;
            }

            if (Elements.Any(element => string.IsNullOrEmpty(element.Name) ||
                                        string.IsNullOrEmpty(element.Value)))
            {
                return;
            }

            // Names are compared case-sensitively. For example, names A, B, A give a count of 3
            // against 2 distinct names, so OK is refused.
            var elementNames = Elements?.Select(e => e.Name).ToList();
            if (elementNames.Count != elementNames.Distinct().Count())
            {
                return;
            }

            base.OnOk();
        }
    }
}
