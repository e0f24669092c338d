/*
 * Builds and maintains a tree of status nodes for device error information, plus a flat list of
 * error thresholds, for the Error Status Reports section. When the model reports new error
 * information, both are rebuilt on the UI thread. The tree has a root with optional groups for
 * system tests, Asics and visible LED drivers, down to per-component leaves whose status strings
 * come from error flags or diode open/short data. Parent statuses are then rolled up from the
 * leaves and each node's level is calculated. Later error notifications find a leaf by name, patch
 * its status in place and run the roll-up again. A command saves thresholds through the model on a
 * background task and then shows a confirmation message box.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Aldatro.Common.ZForce.Communication;
using Aldatro.Common.ZForce.Communication.ErrorInformation;
using Aldatro.Common.ZForce.Communication.ErrorNotifications;
using Aldatro.Common.ZForce.Communication.ErrorThresholds;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;


namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    /// <summary>
    /// Exported for composition; its model is an ErrorSettingsProjectItem, whose events drive every
    /// rebuild and update here.
    /// </summary>
    [Export]
    public class ErrorStatusReportSectionViewModel : SectionViewModelBase<ErrorSettingsProjectItem>
    {
        /// <summary>
        /// Holds either no node or one root node. UpdateErrorStatusTree treats an empty collection
        /// as "no tree yet" and ignores notifications until CreateErrorStatusTree adds a root.
        /// </summary>
        private readonly ObservableCollection<ErrorInformationNodeViewModel> errorInformationViewModels = new ObservableCollection<ErrorInformationNodeViewModel>();
        /// <summary>
        /// Cleared and refilled by CreateErrorThresholds with up to six rows: four Asic rows and
        /// two visible LED rows.
        /// </summary>
        private readonly ObservableCollection<ErrorThresholdViewModel> errorThresholdViewModels = new ObservableCollection<ErrorThresholdViewModel>();
        /// <summary>
        /// These names are node display names and also the keys GetNode searches by. Building and
        /// updating must format them the same way, e.g. "IR Led 3", or notifications will not find
        /// their node.
        /// </summary>
        private const string ErrorInformationName = "Error Information";
        
        private const string SystemTestsName = "System Tests";
        
        /// <summary>
        /// Names used with an index, such as AsicName and IrLedName, become "Asic 0" or "IR Led 3"
        /// when combined with the component's Index.
        /// </summary>
        private const string AsicInformationName = "Asic Information";
        private const string AsicName = "Asic";
        private const string IrLedsName = "IR Leds";
        private const string IrPdsName = "IR Pds";
        private const string IrLedName = "IR Led";
        private const string IrPdName = "IR Pd";
        private const string AsicErrorsName = "Asic Errors";

        /// <summary>
        /// Same scheme for visible LED drivers, e.g. "Visible Led Driver 1" and "Visible Led 4".
        /// </summary>
        private const string VisibleLedDriverInformationName = "Visible Led Driver Information";
        private const string VisibleLedDriverName = "Visible Led Driver";
        private const string VisibleLedsName = "Visible Leds";
        private const string VisibleLedName = "Visible Led";
        private const string VisibleLedErrorsName = "Visible Led Errors";


        /// <summary>
        /// The command is created here so it exists before the view binds to it; CanWriteThresholds
        /// decides when it is enabled.
        /// </summary>
        protected ErrorStatusReportSectionViewModel() : base(null, null, "Error Status Reports")
        {
            WriteThresholdsCommand = CreateAsyncCommand(OnWriteThresholds, CanWriteThresholds);
        }


        /// <summary>
        /// Exposed as IEnumerable but backed by an ObservableCollection, so Clear and Add still
        /// reach the bound view.
        /// </summary>
        public IEnumerable<ErrorThresholdViewModel> ErrorThresholdViewModels
        {
            get
            {
                return errorThresholdViewModels;
            }
        }
        /// <summary>
        /// Backed by the observable collection holding at most one root node; UpdateErrorStatusTree
        /// also raises a change notification for this property by name.
        /// </summary>
        public IEnumerable<ErrorInformationNodeViewModel> ErrorInformationViewModels
        {
            get
            {
                return errorInformationViewModels;
            }
        }
        public ICommand WriteThresholdsCommand { get; }


        /// <summary>
        /// Enabled only while the model reports a valid gadget; OnDeviceChanged calls
        /// UpdateCommands so this is checked again when the device changes.
        /// </summary>
        private bool CanWriteThresholds()
        {
            return Model.HasValidGadget();
        }
        private async Task OnWriteThresholds()
        {
            // SaveThresholds runs on a task so the UI thread stays responsive. The message box is
            // awaited only after saving finishes, so an exception from saving surfaces at this
            // await and no message box is shown.
            await Task.Factory.StartNew(() =>
                {
                    Model.SaveThresholds();
                }
            );

            await this.DialogServices.ShowOkMessageBox(
                "Thresholds saved",
                "Error thresholds has been saved.",
                MessageBoxImage.Exclamation
            );
        }


        /// <summary>
        /// Rebuilds the whole tree from scratch. The collection is cleared first, so null input
        /// leaves the view empty rather than showing stale data.
        /// </summary>
        private void CreateErrorStatusTree(ErrorInformation errorInformation)
        {
            errorInformationViewModels.Clear();
            if(errorInformation == null)
            {
                return;
            }

            // The root has no parent and an empty status; its status is set later by the roll-up.
            var rootViewModel = new ErrorInformationNodeViewModel(ErrorInformationName, "", "", null);
            var viewModels = new List<ErrorInformationNodeViewModel>();

            // A group is added only when its source list is non-null, so the root can have zero to
            // three children. With zero, SetStatusForTree returns early and the root's status
            // stays empty.
            if (errorInformation.SystemTests != null)
            {
                var systemInformationViewModel = CreateSystemTestNode(errorInformation, rootViewModel);
                viewModels.Add(systemInformationViewModel);
            }
            
            if (errorInformation.Asics != null)
            {
                var asicInformationViewModel = CreateAsicInformationNode(errorInformation, rootViewModel);
                viewModels.Add(asicInformationViewModel);
            }

            if (errorInformation.VisibleLedDrivers != null)
            {
                var visibleLedDriverViewModel = CreateVisibleLedDriverNode(errorInformation, rootViewModel);
                viewModels.Add(visibleLedDriverViewModel);
            }

            // Children are attached in the order system tests, Asics, visible LED drivers, which
            // is the display order.
            rootViewModel.AddChildNodeViewModels(viewModels);
            errorInformationViewModels.Add(rootViewModel);

            // The roll-up and level calculation run only after every node is attached, because
            // both walk the finished tree from the root.
            SetStatusForTree(rootViewModel);
            SetNumberOfParentsOnNodes(rootViewModel);
        }
        private ErrorInformationNodeViewModel CreateSystemTestNode(ErrorInformation errorInformation, ErrorInformationNodeViewModel parent)
        {
            // "OK" is a placeholder: StatusCheck overwrites it if the group has children. An empty
            // SystemTests list leaves it at "OK".
            var systemInformationViewModel = new ErrorInformationNodeViewModel(SystemTestsName, "", "OK", parent);
            
            var childViewModels = new List<ErrorInformationNodeViewModel>();
            foreach (var systemTestInformation in errorInformation.SystemTests)
            {
                // The leaf is named by the identifier's string form. UpdateErrorStatusTree
                // searches for the same text when a system-test notification arrives.
                var systemTestError = new ErrorInformationNodeViewModel(
                    $"{systemTestInformation.Identifier}",
                    "",
                    ErrorFlagToStatusString(systemTestInformation.ErrorFlags),
                    systemInformationViewModel);
                childViewModels.Add(systemTestError);
            }
            systemInformationViewModel.AddChildNodeViewModels(childViewModels);

            return systemInformationViewModel;
        }
        /// <summary>
        /// Builds three levels under "Asic Information": one "Asic n" node per entry, then the IR
        /// Leds, IR Pds and Asic Errors groups, then their leaves.
        /// </summary>
        private ErrorInformationNodeViewModel CreateAsicInformationNode(ErrorInformation errorInformation, ErrorInformationNodeViewModel parent)
        {
            var asicViewModels = new ErrorInformationNodeViewModel(AsicInformationName, "", "OK", parent);
            // For each asic
            var asicNodes = new List<ErrorInformationNodeViewModel>();
            foreach (var asicInformation in errorInformation.Asics)
            {
                // The node name "Asic {Index}", e.g. "Asic 0", is what UpdateErrorStatusTree
                // rebuilds to find this Asic before searching inside it.
                var asicViewModel = new ErrorInformationNodeViewModel(
                    $"{AsicName} {asicInformation.Index}",
                    "", "OK",
                    asicViewModels);
                // Each helper below appends its group node to this list, so the order of the calls
                // sets the order of the groups under each Asic.
                var asicValues = new List<ErrorInformationNodeViewModel>();

                // AsicInformation->IR Leds
                CreateIrLedNode(asicInformation, asicViewModel, asicValues);

                // AsicInformation->IR Pds
                CreateIrPdNode(asicInformation, asicViewModel, asicValues);

                // AsicInformation->Asic Errors
                CreateAsicErrorDiodeNode(asicInformation, asicViewModel, asicValues);

                asicViewModel.AddChildNodeViewModels(asicValues);
                asicNodes.Add(asicViewModel);
            }

            asicViewModels.AddChildNodeViewModels(asicNodes);

            return asicViewModels;
        }
        /// <summary>
        /// Mirrors CreateAsicInformationNode with two groups per driver: Visible Leds and Visible
        /// Led Errors.
        /// </summary>
        private ErrorInformationNodeViewModel CreateVisibleLedDriverNode(ErrorInformation errorInformation, ErrorInformationNodeViewModel parent)
        {
            var visibleLedDriverViewModels = new ErrorInformationNodeViewModel(VisibleLedDriverInformationName, "", "OK", parent);

            // For each VisibleLedDriver
            var visibleLedDriverNodes = new List<ErrorInformationNodeViewModel>();
            foreach (var visibleLedDriverInformation in errorInformation.VisibleLedDrivers)
            {
                var visibleViewModel = new ErrorInformationNodeViewModel(
                    $"{VisibleLedDriverName} {visibleLedDriverInformation.Index}",
                    "", "OK",
                    visibleLedDriverViewModels);
                // The two helpers append to this list in call order, which fixes the order of the
                // groups under each driver.
                var visibleValues = new List<ErrorInformationNodeViewModel>();

                // VisibleLedDriver->Visible Leds
                CreateVisibleLedNode(visibleViewModel, visibleLedDriverInformation, visibleValues);

                // VisibleLedDriver->Visible Led Errors
                CreateVisibleLedDriverErrorsNode(visibleViewModel, visibleLedDriverInformation, visibleValues);

                visibleViewModel.AddChildNodeViewModels(visibleValues);
                visibleLedDriverNodes.Add(visibleViewModel);
            }

            visibleLedDriverViewModels.AddChildNodeViewModels(visibleLedDriverNodes);

            return visibleLedDriverViewModels;
        }
        /// <summary>
        /// Each leaf's status is a diode string such as "Open:OK, Short:NOK". UpdateErrorStatusTree
        /// later parses and rewrites that string.
        /// </summary>
        private void CreateIrLedNode(AsicInformation asicInformation, ErrorInformationNodeViewModel asicViewModel,
            List<ErrorInformationNodeViewModel> asicValues)
        {
            var asicIrLedViewModel = new ErrorInformationNodeViewModel($"{IrLedsName}", "", "OK", asicViewModel);
            var irLedsViewModels = new List<ErrorInformationNodeViewModel>();
            foreach (var diodeComponentInformation in asicInformation.IrLeds)
            {
                // Named "IR Led {Index}"; an IR Led notification looks up this exact name under
                // the owning Asic node.
                var dioenViewModel = new ErrorInformationNodeViewModel(
                    $"{IrLedName} {diodeComponentInformation.Index}",
                    "",
                    DiodeInformationToStatusString(diodeComponentInformation),
                    asicIrLedViewModel);
                irLedsViewModels.Add(dioenViewModel);
            }

            asicIrLedViewModel.AddChildNodeViewModels(irLedsViewModels);
            asicValues.Add(asicIrLedViewModel);
        }
        /// <summary>
        /// Same as CreateIrLedNode but reads IrPds and names leaves "IR Pd {Index}".
        /// </summary>
        private void CreateIrPdNode(AsicInformation asicInformation, ErrorInformationNodeViewModel asicViewModel,
            List<ErrorInformationNodeViewModel> asicValues)
        {
            var asicIrPdViewModel = new ErrorInformationNodeViewModel($"{IrPdsName}", "", "OK", asicViewModel);
            var irPdsViewModels = new List<ErrorInformationNodeViewModel>();
            foreach (var diodeComponentInformation in asicInformation.IrPds)
            {
                var dioenViewModel = new ErrorInformationNodeViewModel(
                    $"{IrPdName} {diodeComponentInformation.Index}",
                    "",
                    DiodeInformationToStatusString(diodeComponentInformation),
                    asicIrPdViewModel);
                irPdsViewModels.Add(dioenViewModel);
            }

            asicIrPdViewModel.AddChildNodeViewModels(irPdsViewModels);
            asicValues.Add(asicIrPdViewModel);
        }
        /// <summary>
        /// Leaves are named by error identifier and get "OK", "NOK" or "N/A" from their flags,
        /// unlike the diode leaves.
        /// </summary>
        private void CreateAsicErrorDiodeNode(AsicInformation asicInformation, ErrorInformationNodeViewModel asicViewModel,
            List<ErrorInformationNodeViewModel> asicValues)
        {
            var asicErrorsViewModel = new ErrorInformationNodeViewModel($"{AsicErrorsName}", "", "OK", asicViewModel);
            var asicErrorViewModels = new List<ErrorInformationNodeViewModel>();
            foreach (var asicInformationError in asicInformation.AsicInformationErrors)
            {
                var dioenViewModel = new ErrorInformationNodeViewModel(
                    $"{asicInformationError.Identifier}",
                    "",
                    ErrorFlagToStatusString(asicInformationError.ErrorFlags),
                    asicErrorsViewModel);
                asicErrorViewModels.Add(dioenViewModel);
            }

            asicErrorsViewModel.AddChildNodeViewModels(asicErrorViewModels);
            asicValues.Add(asicErrorsViewModel);
        }
        /// <summary>
        /// Leaves are named "Visible Led {Index}" with diode status strings, matching the
        /// LedChannelIndex lookup in UpdateErrorStatusTree.
        /// </summary>
        private void CreateVisibleLedNode(ErrorInformationNodeViewModel visibleViewModel,
            VisibleLedDriverInformation visibleLedDriverInformation, List<ErrorInformationNodeViewModel> visibleValues)
        {
            var visibleLedsViewModel = new ErrorInformationNodeViewModel($"{VisibleLedsName}", "", "OK", visibleViewModel);
            var visibleLedViewModels = new List<ErrorInformationNodeViewModel>();
            foreach (var diodeComponentInformation in visibleLedDriverInformation.VisibleLeds)
            {
                var visibleLedViewModel = new ErrorInformationNodeViewModel(
                    $"{VisibleLedName} {diodeComponentInformation.Index}",
                    "",
                    DiodeInformationToStatusString(diodeComponentInformation),
                    visibleLedsViewModel);
                visibleLedViewModels.Add(visibleLedViewModel);
            }

            visibleLedsViewModel.AddChildNodeViewModels(visibleLedViewModels);
            visibleValues.Add(visibleLedsViewModel);
        }
        /// <summary>
        /// Leaves are named by the driver error identifier. UpdateErrorStatusTree's non-channel
        /// branch finds them by that name under the driver node.
        /// </summary>
        private void CreateVisibleLedDriverErrorsNode(ErrorInformationNodeViewModel visibleViewModel,
            VisibleLedDriverInformation visibleLedDriverInformation, List<ErrorInformationNodeViewModel> visibleValues)
        {
            var visibleErrorsViewModel = new ErrorInformationNodeViewModel($"{VisibleLedErrorsName}", "", "OK", visibleViewModel);
            var visibleErrorViewModels = new List<ErrorInformationNodeViewModel>();
            foreach (var asicInformationError in visibleLedDriverInformation.VisibleLedDriverErrors)
            {
                var visibleErrorViewModel = new ErrorInformationNodeViewModel(
                    $"{asicInformationError.Identifier}",
                    "",
                    ErrorFlagToStatusString(asicInformationError.ErrorFlags),
                    visibleErrorsViewModel);
                visibleErrorViewModels.Add(visibleErrorViewModel);
            }

            visibleErrorsViewModel.AddChildNodeViewModels(visibleErrorViewModels);
            visibleValues.Add(visibleErrorsViewModel);
        }

        /// <summary>
        /// Visits nodes post-order, children first, so each parent is judged on its children's
        /// final statuses. Leaves return immediately and keep their own status.
        /// </summary>
        private void SetStatusForTree(ErrorInformationNodeViewModel errorNode)
        {
            if (errorNode.ChildViewModels.Any() == false)
            {
                return;
            }
            foreach (var viewModel in errorNode.ChildViewModels)
            {
                SetStatusForTree(viewModel);
            }
            StatusCheck(errorNode);
        }
        /// <summary>
        /// CalculateLevel is called on every node, leaves included, before any children are
        /// visited.
        /// </summary>
        private void SetNumberOfParentsOnNodes(ErrorInformationNodeViewModel errorNode)
        {
            errorNode.CalculateLevel();
            if (errorNode.ChildViewModels.Any() == false)
            {
                return;
            }
            foreach (var viewModel in errorNode.ChildViewModels)
            {
                SetNumberOfParentsOnNodes(viewModel);
            }
        }
        /// <summary>
        /// The parent starts as OK and collapsed. Any child whose status contains "N/A" makes it
        /// N/A and expanded, and the first child containing "NOK" makes it NOK and stops the loop.
        /// Example: children "OK", "Open:N/A, Short:OK" give N/A; "N/A", "NOK" give NOK; "Open:N/A,
        /// Short:NOK" alone gives NOK, because both checks run on the same child. An empty leaf
        /// status matches neither and counts as OK.
        /// </summary>
        private void StatusCheck(ErrorInformationNodeViewModel errorNode)
        {
            if (errorNode.ChildViewModels.Any() == false)
            {
                return;
            }
            errorNode.Status = "OK";
            errorNode.IsExpanded = false;
            foreach (var childViewModel in errorNode.ChildViewModels)
            {
                if (childViewModel.Status.Contains("N/A"))
                {
                    errorNode.Status = "N/A";
                    errorNode.IsExpanded = true;
                }
                if (childViewModel.Status.Contains("NOK"))
                {
                    errorNode.Status = "NOK";
                    errorNode.IsExpanded = true;
                    return;
                }
            }
        }
        /// <summary>
        /// Searches depth-first in pre-order from node and returns the first exact name match, or
        /// null. Names like "IR Led 2" repeat across Asics, so callers search from the owning Asic
        /// or driver node to get the right one.
        /// </summary>
        private ErrorInformationNodeViewModel GetNode(string name, ErrorInformationNodeViewModel node)
        {
            if (node.Name.Equals(name))
            {
                return node;
            }

            if (node.ChildViewModels.Any() == false)
            {
                return null;
            }
            foreach (var errorNode in node.ChildViewModels)
            {
                var newNode = GetNode(name, errorNode);
                if (newNode != null)
                {
                    return newNode;
                }
            }

            return null;
        }
        /// <summary>
        /// Patches one leaf from a single notification and then rolls statuses up again. Only one
        /// branch applies, checked in the order Asic, system test, visible LED driver.
        /// </summary>
        private void UpdateErrorStatusTree(ErrorEntry errorEntry)
        {
            var root = errorInformationViewModels.FirstOrDefault();
            if (root == null)
            { // Do not notify if no error information has been received (no tree exists at the moment)
                return;
            }
            if (errorEntry.Asic != null)
            {
                // The Asic node is found first and the component is searched only beneath it, so
                // an equally named leaf under another Asic is never matched.
                var asicNode = GetNode($"{AsicName} {errorEntry.Asic.Index}", root);
                if (errorEntry.Asic.IrLedIndex != null)
                {
                    // IR leds
                    var irLedNode = GetNode($"{IrLedName} {errorEntry.Asic.IrLedIndex}", asicNode);
                    // The current status string is parsed back into diode data and only the
                    // reported field is changed, so the other field is kept. Example: "Open:OK,
                    // Short:OK" plus a qualified Short error becomes "Open:OK, Short:NOK".
                    var diodeComponentInformation = statusStringToDiodeComponentInformation(irLedNode.Status);
                    diodeComponentInformation.Index = (int)errorEntry.Asic.IrLedIndex;

                    // An identifier other than Open or Short changes neither field, but the status
                    // string is still rewritten from the parsed data.
                    if (errorEntry.Asic.AsicError.Identifier == AsicErrors.Open)
                    {
                        diodeComponentInformation.Open = errorEntry.Asic.AsicError.Qualified;
                    }
                    else if(errorEntry.Asic.AsicError.Identifier == AsicErrors.Short)
                    {
                        diodeComponentInformation.Short = errorEntry.Asic.AsicError.Qualified;
                    }
                    irLedNode.Status = DiodeInformationToStatusString(diodeComponentInformation);
                }
                else if (errorEntry.Asic.IrPdIndex != null)
                {
                    // IR pds
                    var irPdNode = GetNode($"{IrPdName} {errorEntry.Asic.IrPdIndex}", asicNode);
                    // Same read-modify-write as the IR Led branch, applied to the matching "IR Pd
                    // n" leaf.
                    var diodeComponentInformation = statusStringToDiodeComponentInformation(irPdNode.Status);

                    if (errorEntry.Asic.AsicError.Identifier == AsicErrors.Open)
                    {
                        diodeComponentInformation.Open = errorEntry.Asic.AsicError.Qualified;
                    }
                    else if(errorEntry.Asic.AsicError.Identifier == AsicErrors.Short)
                    {
                        diodeComponentInformation.Short = errorEntry.Asic.AsicError.Qualified;
                    }
                    irPdNode.Status = DiodeInformationToStatusString(diodeComponentInformation);
                }
                else
                {
                    // For any other Asic error, the leaf is named after the identifier. Passing
                    // true as the first flag means the result is "OK" or "NOK", never "N/A".
                    var errors = GetNode($"{errorEntry.Asic.AsicError.Identifier}", asicNode);
                    // A missing leaf ends the update here, skipping the roll-up and change
                    // notification below.
                    if (errors == null)
                    {   // Do not notify if errors == null (node doesn't exist at the moment)
                        return;
                    }
                    errors.Status = ErrorFlagToStatusString(new ErrorFlags(true, errorEntry.Asic.AsicError.Qualified));
                }
            }
            else if (errorEntry.SystemTest != null)
            {
                // SystemTests
                var systemTest = GetNode($"{SystemTestsName}", root);
                // The search starts from the System Tests group, so only its leaves can match the
                // identifier.
                var flag = GetNode($"{errorEntry.SystemTest.Identifier}", systemTest);
                if (flag == null)
                {   // Do not notify if errors == null (node doesn't exist at the moment)
                    return;
                }
                flag.Status = ErrorFlagToStatusString(errorEntry.SystemTest.ErrorFlags);
            }
            else if (errorEntry.VisibleLedDriver != null)
            {
                // VisibleLedDriver
                var visibleLedDriverNode = GetNode($"{VisibleLedDriverName} {errorEntry.VisibleLedDriver.Index}", root);
                // A channel index means a visible LED diode leaf; without one, the entry refers to
                // a driver-level error leaf.
                if (errorEntry.VisibleLedDriver.LedChannelIndex != null)
                {
                    // visibleLedDriverNode
                    var visibleLedNode = GetNode($"{VisibleLedName} {errorEntry.VisibleLedDriver.LedChannelIndex}", visibleLedDriverNode);
                    // Same read-modify-write of the diode status string as the IR branches,
                    // keeping whichever field was not reported.
                    var diodeComponentInformation = statusStringToDiodeComponentInformation(visibleLedNode.Status);

                    if (errorEntry.VisibleLedDriver.VisibleLedDriverError.Identifier == VisibleLedDriverErrors.Open)
                    {
                        diodeComponentInformation.Open = errorEntry.VisibleLedDriver.VisibleLedDriverError.Qualified;
                    }
                    else if(errorEntry.VisibleLedDriver.VisibleLedDriverError.Identifier == VisibleLedDriverErrors.Short)
                    {
                        diodeComponentInformation.Short = errorEntry.VisibleLedDriver.VisibleLedDriverError.Qualified;
                    }
                    visibleLedNode.Status = DiodeInformationToStatusString(diodeComponentInformation);
                }
                else
                {
                    // Looks up the driver-level error leaf by identifier; Qualified alone decides
                    // between "OK" and "NOK".
                    var errors = GetNode($"{errorEntry.VisibleLedDriver.VisibleLedDriverError.Identifier}", visibleLedDriverNode);
                    if (errors == null)
                    { // Do not notify if errors == null (node doesn't exist at the moment)
                        return;
                    }
                    errors.Status = ErrorFlagToStatusString(new ErrorFlags(true, errorEntry.VisibleLedDriver.VisibleLedDriverError.Qualified));
                }
            }

            // The roll-up runs again from the root so every ancestor of the patched leaf reflects
            // the new status.
            SetStatusForTree(root);
            NotifyPropertyChanged("ErrorInformationViewModels");
        }

        /// <summary>
        /// Not applicable gives "N/A"; otherwise Qualified true gives "NOK" and false gives "OK".
        /// </summary>
        private string ErrorFlagToStatusString(ErrorFlags errorFlag)
        {
            var result = "N/A";
            if (errorFlag.Applicable)
            {
                result = errorFlag.Qualified ? "NOK" : "OK";
            }
            return result;
        }
        /// <summary>
        /// Each part is written only when both its applicable flag and its value are non-null. The
        /// open part ends with ", " as a separator. Examples: both OK gives "Open:OK, Short:OK";
        /// open only gives "Open:OK, "; short only gives "Short:NOK"; nothing set gives "".
        /// </summary>
        private string DiodeInformationToStatusString(DiodeComponentInformation diodeComponentInformation)
        {
            var result = "";
            if (diodeComponentInformation.OpenApplicable != null)
            {
                if (diodeComponentInformation.Open != null)
                {
                    if((bool)diodeComponentInformation.OpenApplicable)
                    {
                        result = ((bool)diodeComponentInformation.Open) ? "Open:NOK, " : "Open:OK, ";
                    }
                    else
                    {
                        result = "Open:N/A, ";
                    }
                }
            }

            if (diodeComponentInformation.ShortApplicable != null)
            {
                if (diodeComponentInformation.Short != null)
                {
                    if((bool) diodeComponentInformation.ShortApplicable)
                    {
                      result += ((bool) diodeComponentInformation.Short) ? "Short:NOK" : "Short:OK";
                    }
                    else
                    {
                        result += "Short:N/A";
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Reverses DiodeInformationToStatusString by checking for each token. Both parts start as
        /// applicable, and each token found sets its field. An "N/A" token also sets the value to
        /// false, so that part is written again when serialized. The tokens don't overlap:
        /// "Open:NOK" does not contain "Open:OK", so the order of the checks does not matter.
        /// </summary>
        private DiodeComponentInformation statusStringToDiodeComponentInformation(string status)
        {
            var fakeDiodeComponentInformation = new DiodeComponentInformation();

            fakeDiodeComponentInformation.OpenApplicable = true;
            fakeDiodeComponentInformation.ShortApplicable = true;

            if (status.Contains("Open:N/A"))
            {
                fakeDiodeComponentInformation.OpenApplicable = false;
                fakeDiodeComponentInformation.Open = false;
            }
            if (status.Contains("Open:OK"))
            {
                fakeDiodeComponentInformation.Open = false;
            }
            if (status.Contains("Open:NOK"))
            {
                fakeDiodeComponentInformation.Open = true;
            }
            if (status.Contains("Short:N/A"))
            {
                fakeDiodeComponentInformation.ShortApplicable = false;
                fakeDiodeComponentInformation.Short = false;
            }
            if (status.Contains("Short:OK"))
            {
                fakeDiodeComponentInformation.Short = false;
            }
            if (status.Contains("Short:NOK"))
            {
                fakeDiodeComponentInformation.Short = true;
            }

            return fakeDiodeComponentInformation;
        }

        /// <summary>
        /// Hooks the three model events after the base subscription; the handlers read Model, so
        /// they depend on it being set.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();
            Model.ErrorInformationChanged += OnErrorInformationChanged;
            Model.ErrorNotificationReceived += OnErrorNotificationReceived;
            Model.DeviceChanged += OnDeviceChanged;
        }
        /// <summary>
        /// Detaches the two error handlers before the base teardown.
        /// </summary>
        protected override void OnUnsubscribeFromModel()
        {
            Model.ErrorInformationChanged -= OnErrorInformationChanged;
            Model.ErrorNotificationReceived -= OnErrorNotificationReceived;
            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// A device change affects only whether WriteThresholdsCommand is enabled.
        /// </summary>
        private void OnDeviceChanged(object sender, EventArgs eventArgs)
        {
            UpdateCommands();
        }
        /// <summary>
        /// Both observable collections are bound to the view, so they are rebuilt on the UI thread.
        /// The tree and the thresholds are rebuilt together from the model's current values.
        /// </summary>
        private void OnErrorInformationChanged(object sender, EventArgs eventArgs)
        {
            InvokeOnUIThread(() =>
            {
                CreateErrorStatusTree(Model.ErrorInformation);
                CreateErrorThresholds(Model.ErrorThresholds);
            });
        }

        /// <summary>
        /// Only the last entry of each thresholds list is shown; with three Asic threshold entries,
        /// index 2 is used. An empty list adds no rows for that kind.
        /// </summary>
        private void CreateErrorThresholds(ErrorThresholds errorThresholds)
        {
            errorThresholdViewModels.Clear();
            if (errorThresholds.AsicsThresholds.Count > 0)
            {
                var lastThresholds = errorThresholds.AsicsThresholds.Count;
                errorThresholdViewModels.Add(new ErrorThresholdViewModel("IR Led Open Threshold", errorThresholds.AsicsThresholds[lastThresholds - 1].IrLedOpenThresholds));
                errorThresholdViewModels.Add(new ErrorThresholdViewModel("IR Led Short Threshold", errorThresholds.AsicsThresholds[lastThresholds - 1].IrLedShortThresholds));
                errorThresholdViewModels.Add(new ErrorThresholdViewModel("IR Pd Open Threshold", errorThresholds.AsicsThresholds[lastThresholds - 1].IrPdOpenThresholds));
                errorThresholdViewModels.Add(new ErrorThresholdViewModel("IR Pd Short Threshold", errorThresholds.AsicsThresholds[lastThresholds - 1].IrPdShortThresholds));
            }
            if (errorThresholds.VisibleLedDriversThresholds.Count > 0)
            {
                var lastThresholds = errorThresholds.VisibleLedDriversThresholds.Count;
                errorThresholdViewModels.Add(new ErrorThresholdViewModel("Visible Led Open Threshold", errorThresholds.VisibleLedDriversThresholds[lastThresholds - 1].VisibleLedOpenThresholds));
                errorThresholdViewModels.Add(new ErrorThresholdViewModel("Visible Led Short Threshold", errorThresholds.VisibleLedDriversThresholds[lastThresholds - 1].VisibleLedShortThresholds));
            }
        }

        /// <summary>
        /// Runs the update on the UI thread because it changes node statuses in the bound tree; the
        /// update does nothing until a tree has been built.
        /// </summary>
        private void OnErrorNotificationReceived(object sender, ErrorNotificationEventArgs e)
        {
            InvokeOnUIThread(() => 
            {
                UpdateErrorStatusTree(e.ErrorNotification.ErrorEntry);
            });
        }
    }
}
