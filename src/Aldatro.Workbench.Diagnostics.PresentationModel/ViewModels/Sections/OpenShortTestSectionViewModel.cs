/*
 * Shows Open Short test results. The section view model listens to the test item, and after each
 * finished test it builds an OpenShortTestResultViewModel from the model's result and records the
 * time. That result holds one AsicOpenShortInformationViewModel per ASIC, which turns each of four
 * flag arrays into lists of index and status pairs for display. A gadget change or gadget
 * connection clears the shown result.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Aldatro.DeviceInterface.Message;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    [Export]
    public class OpenShortTestSectionViewModel : SectionViewModelBase<OpenShortTestProjectItem>
    {
        public OpenShortTestResultViewModel OpenShortTestResultViewModel { get; private set; }
        public string LastUpdated { get; private set; }

        protected OpenShortTestSectionViewModel()
            : base(null, null, "Open Short Test Results")
        {
        }

        /// <summary>
        /// Each handler added here is removed in OnUnsubscribeFromModel using the same delegate.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            Model.OpenShortTestFinished += OnOpenShortTestPerformed;
            Model.GadgetChanged += OnGadgetChanged;
            Model.GadgetConnected += OnGadgetChanged;
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.OpenShortTestFinished -= OnOpenShortTestPerformed;
            Model.GadgetChanged -= OnGadgetChanged;
            Model.GadgetConnected -= OnGadgetChanged;

            base.OnUnsubscribeFromModel();
        }

        private void OnGadgetChanged(object sender, EventArgs e)
        {
            // Runs through InvokeOnUIThread because it changes a bound property. LastUpdated keeps
            // its old text.
            InvokeOnUIThread(() =>
            {
                OpenShortTestResultViewModel = null;
                NotifyPropertyChanged("OpenShortTestResultViewModel");
            });
        }

        private void OnOpenShortTestPerformed(object sender, EventArgs e)
        {
            InvokeOnUIThread(() =>
            {
                // If the model has no result, the previous result view model is kept, but the
                // timestamp still updates.
                if (Model.OpenShortTestResult != null)
                {
                   OpenShortTestResultViewModel = new OpenShortTestResultViewModel(Model.OpenShortTestResult);
                }

                // Uses local time with the day before the month and a 24-hour hour without a
                // leading zero, so the time part reads like 9:05:07 or 21:05:07.
                LastUpdated = "Last updated: " + DateTime.Now.ToString("dd/MM/yyyy H:mm:ss");
                
                NotifyPropertyChanged("OpenShortTestResultViewModel");
                NotifyPropertyChanged("LastUpdated");
            });
        }
    }

    /// <summary>
    /// Snapshot of one test result: the total error count plus one view model per ASIC, in source
    /// order.
    /// </summary>
    public class OpenShortTestResultViewModel
    {
        private readonly System.Collections.ObjectModel.ObservableCollection<AsicOpenShortInformationViewModel>
            asicOpenShortInformations =
                new System.Collections.ObjectModel.ObservableCollection<AsicOpenShortInformationViewModel>();

        /// <summary>
        /// Wraps each AsicOpenShortInformation as the sequence is enumerated. Only the copied
        /// counts and flags are kept, so later changes to the source data do not show here.
        /// </summary>
        public OpenShortTestResultViewModel(OpenShortInformationData openShortInformationData)
        {
            TotalNumErrors = openShortInformationData.TotalNumErrors;

            foreach (var asicOpenShortInformationVM
                in
                openShortInformationData.AsicOpenShortInformations.Select(
                    openShortInformation => new AsicOpenShortInformationViewModel(openShortInformation)))
            {
                asicOpenShortInformations.Add(asicOpenShortInformationVM);
            }
        }

        public int TotalNumErrors { get; }

        public System.Collections.Generic.IEnumerable<AsicOpenShortInformationViewModel> AsicOpenShortInformations
        {
            get { return asicOpenShortInformations; }
        }
    }

    public class AsicOpenShortInformationViewModel
    {
        /// <summary>
        /// Each flag array becomes a list of OpenShortStatus that keeps the element position as
        /// Index, so LedsOpen {false, true} gives (0, false) and (1, true). An empty array gives an
        /// empty list, and the four lists can differ in length.
        /// </summary>
        public AsicOpenShortInformationViewModel(AsicOpenShortInformation asicOpenShortInformation)
        {
            AsicIndex = asicOpenShortInformation.AsicIndex;

            LedsOpen = new System.Collections.Generic.List<OpenShortStatus>();
            for (var index = 0; index < asicOpenShortInformation.LedsOpen.Length; index++)
            {
                LedsOpen.Add(new OpenShortStatus(index, asicOpenShortInformation.LedsOpen[index]));
            }

            LedsShort = new System.Collections.Generic.List<OpenShortStatus>();
            for (var index = 0; index < asicOpenShortInformation.LedsShort.Length; index++)
            {
                LedsShort.Add(new OpenShortStatus(index, asicOpenShortInformation.LedsShort[index]));
            }

            PdsOpen = new System.Collections.Generic.List<OpenShortStatus>();
            for (var index = 0; index < asicOpenShortInformation.PdsOpen.Length; index++)
            {
                PdsOpen.Add(new OpenShortStatus(index, asicOpenShortInformation.PdsOpen[index]));
            }

            PdsShort = new System.Collections.Generic.List<OpenShortStatus>();
            for (var index = 0; index < asicOpenShortInformation.PdsShort.Length; index++)
            {
                PdsShort.Add(new OpenShortStatus(index, asicOpenShortInformation.PdsShort[index]));
            }
        }

        public int AsicIndex { get; }

        public System.Collections.Generic.List<OpenShortStatus> LedsOpen { get; }
        public System.Collections.Generic.List<OpenShortStatus> LedsShort { get; }
        public System.Collections.Generic.List<OpenShortStatus> PdsOpen { get; }
        public System.Collections.Generic.List<OpenShortStatus> PdsShort { get; }
    }

    /// <summary>
    /// Pairs an element position with its flag, so a list view can show which LED or PD the flag
    /// belongs to.
    /// </summary>
    public class OpenShortStatus
    {
        public OpenShortStatus(int index, bool status)
        {
            Index = index;
            Status = status;
        }

        public int Index { get; }
        public bool Status { get; }
    }
}
