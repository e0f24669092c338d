/*
 * View models for a production-tools workbench: small dialogs for editing settings and entering
 * values, two section-based test documents, the project node and its two kinds of test item.
 * Dialogs either wrap a model object and write edits straight into it (axis settings) or keep
 * their own fields that the caller reads after the dialog closes. The project's context menu
 * creates items by type-id string, and each project-item view model exports a nested factory
 * registered under that same string, which later opens the matching document view model. Most
 * classes are exported as non-shared parts, so every request creates a new instance.
 */
#pragma warning disable 1591

using global::Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;

namespace Aldatro.Workbench.ProductionTools.PresentationModel
{
    namespace ViewModels
    {
        /// <summary>
        /// Dialog that shows an insert command next to a one-line legend of the SQL-style
        /// placeholders it may use, each paired with a readable label.
        /// </summary>
        public class AirSensorProductionModifyInsertCommandDialogViewModel : global::Aldatro.Common.PresentationModel.ViewModels.DialogViewModelBase
        {
            /// <summary>
            /// Maps each placeholder name to its label; it is used only while the constructor
            /// builds the legend string.
            /// </summary>
            private global::System.Collections.Generic.Dictionary<string, string> parameters;
            
            public AirSensorProductionModifyInsertCommandDialogViewModel(string insertCommand) : 
                    base("Database Insert Command")
            {
                InsertCommand = insertCommand;
                parameters = new global::System.Collections.Generic.Dictionary<string, string>();
                parameters.Add("@param1", "Test start time");
                parameters.Add("@param2", "Mcu ID");
                parameters.Add("@param3", "Front light guide lot number");
                parameters.Add("@param4", "End cap serial number");
                parameters.Add("@param5", "Product serial number");
                parameters.Add("@param6", "Chassi lot number");
                parameters.Add("@param7", "Application version");
                parameters.Add("@param8", "Configuration file version");
                parameters.Add("@param9", "Firmware version");
                parameters.Add("@param10", "Test result");
                parameters.Add("@param11", "Test result index");
                parameters.Add("@param12", "Touch Stdev");
                parameters.Add("@param13", "Touch Maxdev");
                // The legend is built by appending "key: label, " for every entry, so it ends with
                // a surplus ", " after the loop.
                Parameters = "";
                foreach (global::System.Collections.Generic.KeyValuePair<string, string> parameter in parameters)
                {
                    Parameters = Parameters + parameter.Key + ": " + parameter.Value + ", ";
                }
                // Drops the final two characters, the trailing ", ". For example "@param13: Touch
                // Maxdev, " becomes "@param13: Touch Maxdev". Thirteen entries are always added
                // above, so the string is never shorter than two characters here.
                Parameters = Parameters.Remove(Parameters.Length - 2);
            }
            
            public string InsertCommand
            {
                get;
                set;
            }
            
            public string Parameters
            {
                get;
                set;
            }
        }
        
        /// <summary>
        /// Edits an AxisSettings model in place: every property reads and writes the wrapped Model
        /// directly, so changes apply even before the dialog is confirmed.
        /// </summary>
        public class AxisSettingsDialogViewModel : global::Aldatro.Common.PresentationModel.ViewModels.DialogViewModelBase<global::Aldatro.Workbench.ProductionTools.Model.AxisSettings>
        {
            public AxisSettingsDialogViewModel(string title, global::Aldatro.Workbench.ProductionTools.Model.AxisSettings settings) : 
                    base(settings, title)
            {
                // The two index properties are declared dependent on each other because the
                // validator compares both; changing either one affects whether the other is valid.
                AddPropertyDependency("FirstSignalIndex", "LastSignalIndex");
                AddPropertyDependency("LastSignalIndex", "FirstSignalIndex");
            }
            
            [global::Aldatro.Common.PresentationModel.ViewModels.PresentablePropertyAttribute("Caption", 0, "", IsRequired=true)]
            public string Caption
            {
                get
                {
                    return Model.Caption;
                }
                set
                {
                    Model.Caption = value;
                    NotifyPropertyChanged("Caption");
                }
            }
            
            [global::Aldatro.Common.PresentationModel.ViewModels.PresentablePropertyAttribute("Axis Index", 1, "", MinValue=0)]
            public int Index
            {
                get
                {
                    return Model.Index;
                }
                set
                {
                    Model.Index = value;
                    NotifyPropertyChanged("Index");
                }
            }
            
            /// <summary>
            /// Maps to Model.MinSignalIndex; the validator checks it against LastSignalIndex.
            /// </summary>
            [global::Aldatro.Common.PresentationModel.ViewModels.PresentablePropertyAttribute("First Signal Index", 2, "", Validator=typeof(global::Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels.AxisSettingsDialogViewModel.SignalIndexValidator), MinValue=0)]
            public int FirstSignalIndex
            {
                get
                {
                    return Model.MinSignalIndex;
                }
                set
                {
                    Model.MinSignalIndex = value;
                    NotifyPropertyChanged("FirstSignalIndex");
                }
            }
            
            /// <summary>
            /// Maps to Model.MaxSignalIndex and shares its validator with FirstSignalIndex.
            /// </summary>
            [global::Aldatro.Common.PresentationModel.ViewModels.PresentablePropertyAttribute("Last Signal Index", 3, "", Validator=typeof(global::Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels.AxisSettingsDialogViewModel.SignalIndexValidator), MinValue=0)]
            public int LastSignalIndex
            {
                get
                {
                    return Model.MaxSignalIndex;
                }
                set
                {
                    Model.MaxSignalIndex = value;
                    NotifyPropertyChanged("LastSignalIndex");
                }
            }
            
            [global::Aldatro.Common.PresentationModel.ViewModels.PresentablePropertyAttribute("Default Lower Limit", 4, "", MinValue=0)]
            public int DefaulLowertLimit
            {
                get
                {
                    return Model.DefaultLowerLimit;
                }
                set
                {
                    Model.DefaultLowerLimit = value;
                    NotifyPropertyChanged("DefaulLowertLimit");
                }
            }
            
            [global::Aldatro.Common.PresentationModel.ViewModels.PresentablePropertyAttribute("Default Upper Limit", 5, "", MinValue=0)]
            public int DefaulUppertLimit
            {
                get
                {
                    return Model.DefaultUpperLimit;
                }
                set
                {
                    Model.DefaultUpperLimit = value;
                    NotifyPropertyChanged("DefaulUppertLimit");
                }
            }
            
            /// <summary>
            /// MinValue is 1 here, unlike the other numeric fields, so at least one sample is
            /// required.
            /// </summary>
            [global::Aldatro.Common.PresentationModel.ViewModels.PresentablePropertyAttribute("Required Sample Count", 6, "", MinValue=1)]
            public int RequiredSampleCount
            {
                get
                {
                    return Model.RequiredSampleCount;
                }
                set
                {
                    Model.RequiredSampleCount = value;
                    NotifyPropertyChanged("RequiredSampleCount");
                }
            }
            
            /// <summary>
            /// Cross-field check for both signal-index properties; the per-property MinValue only
            /// bounds each value on its own.
            /// </summary>
            private class SignalIndexValidator : global::Aldatro.Common.PresentationModel.ViewModels.PresentablePropertyValidatorBase<int, AxisSettingsDialogViewModel>
            {
                protected override void Validate(AxisSettingsDialogViewModel viewModel, global::System.Collections.Generic.IList<global::Aldatro.Common.PresentationModel.Validation.ValidationItem> items)
                {
                    // Equal indexes pass and only a reversed range fails: first 3 with last 3 is
                    // accepted, first 5 with last 3 adds an error item.
                    if (viewModel.FirstSignalIndex > viewModel.LastSignalIndex)
                    {
                        items.Add(global::Aldatro.Common.PresentationModel.Validation.ValidationItem.Create(viewModel, global::Aldatro.Common.PresentationModel.Validation.ValidationStatus.Error, "First Signal Index must not be greater than Last Signal Index"));
                    }
                }
            }
        }
        
        /// <summary>
        /// Collects the name for a new light guide validation test; the project view model reads
        /// Name after the dialog returns true.
        /// </summary>
        [global::System.ComponentModel.Composition.ExportAttribute()]
        [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.NonShared)]
        public class CreateLightGuideValidationTestDialogViewModel : global::Aldatro.Common.PresentationModel.ViewModels.DialogViewModelBase
        {
            private string name;
            
            public CreateLightGuideValidationTestDialogViewModel() : 
                    base("Create Light Guide Validation Test")
            {
            }
            
            [global::Aldatro.Common.PresentationModel.ViewModels.PresentablePropertyAttribute("Name", 0, "", IsRequired=true)]
            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    SetPropertyBackingField(ref name, value, "Name");
                }
            }
        }
        
        /// <summary>
        /// Serial-number entry dialog that, when AutoClose is set, confirms itself shortly after
        /// the value stops changing.
        /// </summary>
        [global::System.ComponentModel.Composition.ExportAttribute()]
        [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.NonShared)]
        public class SerialNumberDialogViewModel : global::Aldatro.Common.PresentationModel.ViewModels.DialogViewModelBase
        {
            private string serialNumber;
            
            /// <summary>
            /// One-shot debounce timer; it is created once in the constructor and restarted on
            /// every change.
            /// </summary>
            private global::System.Timers.Timer closeTimer;
            
            public SerialNumberDialogViewModel() : 
                    base("Serial Number")
            {
                // The interval is 300 ms and AutoReset is false, so each Start produces at most
                // one Elapsed.
                closeTimer = new global::System.Timers.Timer(300d);
                closeTimer.AutoReset = false;
                closeTimer.Elapsed += OnElapsed;
            }
            
            public string SerialNumber
            {
                get
                {
                    return serialNumber;
                }
                set
                {
                    // The value is stored and the change notification raised before the timer is
                    // touched.
                    SetPropertyBackingField(ref serialNumber, value, "SerialNumber");
                    if (AutoClose)
                    {
                        // Stop followed by Start restarts the countdown. With changes arriving 100
                        // ms apart the timer never reaches 300 ms, and OK fires 300 ms after the
                        // last change.
                        closeTimer.Stop();
                        closeTimer.Start();
                    }
                }
            }
            
            public bool AutoClose
            {
                get;
                set;
            }
            
            public string Text
            {
                get;
                set;
            }
            
            /// <summary>
            /// Elapsed of a System.Timers.Timer without a synchronizing object runs on a
            /// thread-pool thread, so OnOk is marshalled to the UI thread.
            /// </summary>
            private void OnElapsed(object sender, global::System.Timers.ElapsedEventArgs e)
            {
                InvokeOnUIThread(() => OnOk());
            }
        }
        
        /// <summary>
        /// Session options dialog. Article-number selection drives the element list and the
        /// threshold, and OK is refused when the chosen element does not belong to the chosen
        /// article number.
        /// </summary>
        [global::System.ComponentModel.Composition.ExportAttribute()]
        [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.NonShared)]
        public class AirSensorProductionSessionOptionsDialogViewModel : global::Aldatro.Common.PresentationModel.ViewModels.DialogViewModelBase
        {
            /// <summary>
            /// The four fields below are written directly in some paths so that dependent updates
            /// run once, from the setter that started them.
            /// </summary>
            private bool usingStandard;
            
            private bool usingMac;
            
            private string selectedArticleNumber;
            
            private string selectedArticleNumberElement;
            
            public AirSensorProductionSessionOptionsDialogViewModel() : 
                    base("Session Options")
            {
            }
            
            /// <summary>
            /// Setting true clears UsingStandard, so the two flags are never both true. Setting
            /// false leaves the other flag as it is, so both may be false.
            /// </summary>
            public bool UsingMac
            {
                get
                {
                    return usingMac;
                }
                set
                {
                    usingMac = value;
                    if (value)
                    {
                        usingStandard = false;
                    }
                    // Every property is re-notified because the other flag's backing field may
                    // have changed without its own setter running.
                    NotifyAllPropertiesChanged();
                }
            }
            
            public bool UsingStandard
            {
                get
                {
                    return usingStandard;
                }
                set
                {
                    usingStandard = value;
                    if (value)
                    {
                        usingMac = false;
                    }
                    NotifyAllPropertiesChanged();
                }
            }
            
            /// <summary>
            /// The caller is expected to fill ConfigurationArticleNumbers before selecting, since
            /// the helpers search that list by name.
            /// </summary>
            public string SelectedArticleNumber
            {
                get
                {
                    return selectedArticleNumber;
                }
                set
                {
                    selectedArticleNumber = value;
                    // Order matters: the element list is rebuilt first, which resets the selected
                    // element, and only then is the threshold looked up from the new element.
                    UpdateArticleNumberElementsList();
                    UpdateThresholdOnArticleNumberChanged();
                    NotifyAllPropertiesChanged();
                }
            }
            
            /// <summary>
            /// Choosing an element can replace SelectedThreshold with that element's threshold
            /// title.
            /// </summary>
            public string SelectedArticleNumberElement
            {
                get
                {
                    return selectedArticleNumberElement;
                }
                set
                {
                    selectedArticleNumberElement = value;
                    UpdateThresholdOnArticleNumberChanged();
                    NotifyAllPropertiesChanged();
                }
            }
            
            /// <summary>
            /// The three list and threshold properties below are plain auto-properties that raise
            /// no notification of their own; they reach the view through NotifyAllPropertiesChanged
            /// in the setters.
            /// </summary>
            public global::System.Collections.Generic.List<string> ArticleNumbers
            {
                get;
                set;
            }
            
            public global::System.Collections.Generic.List<string> ArticleNumberElements
            {
                get;
                set;
            }
            
            public global::System.Collections.Generic.List<global::Aldatro.Workbench.ProductionTools.Model.AirSensorProductionArticleNumber> ConfigurationArticleNumbers
            {
                get;
                set;
            }
            
            public string SelectedThreshold
            {
                get;
                set;
            }
            
            public global::System.Collections.Generic.List<string> Thresholds
            {
                get;
                set;
            }
            
            /// <summary>
            /// Gates UpdateArticleNumberElementsList: only with this set can a composite article
            /// number switch element mode on.
            /// </summary>
            public bool UsingArticleNumbers
            {
                get;
                set;
            }
            
            /// <summary>
            /// Set by UpdateArticleNumberElementsList; while true, threshold updates and OK
            /// validation take the chosen element into account.
            /// </summary>
            public bool UsingArticleNumberElements
            {
                get;
                set;
            }
            
            public bool UsingFirmwareRestriction
            {
                get;
                set;
            }
            
            /// <summary>
            /// Result of the last OK check, for the view to show; it is left unchanged when element
            /// mode is off.
            /// </summary>
            public bool ValidArticleNumberElementSelected
            {
                get;
                set;
            }
            
            /// <summary>
            /// Without element mode OK closes at once. Otherwise it checks that the selected
            /// element name exists in the selected article number's Elements, records the outcome
            /// in ValidArticleNumberElementSelected, and closes only when the element is found.
            /// </summary>
            protected override void OnOk()
            {
                if (UsingArticleNumberElements)
                {
                    var articleNumber = global::System.Linq.Enumerable.First(ConfigurationArticleNumbers, a => a.Name.Equals(selectedArticleNumber));
                    if (!global::System.Linq.Enumerable.Any(articleNumber.Elements, e => e.Name.Equals(selectedArticleNumberElement)))
                    {
                        ValidArticleNumberElementSelected = false;
                        NotifyAllPropertiesChanged();
                        // Returning before base.OnOk keeps the dialog open so the user can correct
                        // the selection.
                        return;
                    }
                    ValidArticleNumberElementSelected = true;
                    NotifyAllPropertiesChanged();
                }
                base.OnOk();
            }
            
            /// <summary>
            /// Only in element mode: looks up the selected article number and element by name and
            /// copies the element's ThresholdTitle into SelectedThreshold. A missing element or a
            /// null or empty title leaves the current threshold as it was.
            /// </summary>
            private void UpdateThresholdOnArticleNumberChanged()
            {
                if (UsingArticleNumberElements)
                {
                    var articleNumber = global::System.Linq.Enumerable.FirstOrDefault(ConfigurationArticleNumbers, a => a.Name.Equals(selectedArticleNumber));
                    var element = global::System.Linq.Enumerable.FirstOrDefault(articleNumber.Elements, e => e.Name.Equals(selectedArticleNumberElement));
                    string threshold = element?.ThresholdTitle;
                    if (!string.IsNullOrEmpty(threshold))
                    {
                        SelectedThreshold = threshold;
                    }
                }
            }
            
            /// <summary>
            /// Switches element mode on only when article numbers are in use and the selected
            /// article number exists, has at least one element and has the Composite format; in any
            /// other case element mode is turned off and ArticleNumberElements keeps its old
            /// contents.
            /// </summary>
            private void UpdateArticleNumberElementsList()
            {
                var articleNumber = global::System.Linq.Enumerable.FirstOrDefault(ConfigurationArticleNumbers, a => a.Name.Equals(selectedArticleNumber));
                if (UsingArticleNumbers && articleNumber != null && articleNumber.Elements.Count > 0 && articleNumber.Format == global::Aldatro.Workbench.ProductionTools.Model.ArticleNumberFormat.Composite)
                {
                    UsingArticleNumberElements = true;
                    ArticleNumberElements = global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.Select(articleNumber.Elements, a => a.Name));
                    // Writes the field rather than the property so the threshold update and
                    // notification are not triggered here; the calling setter runs them next. With
                    // elements A and B, element A becomes selected.
                    selectedArticleNumberElement = global::System.Linq.Enumerable.FirstOrDefault(ArticleNumberElements);
                    return;
                }
                UsingArticleNumberElements = false;
            }
        }
        
        /// <summary>
        /// Limit-factor dialog whose OK stays disabled until the user has set all three values.
        /// </summary>
        [global::System.ComponentModel.Composition.ExportAttribute()]
        [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.NonShared)]
        public class SetLimitFactorDialogViewModel : global::Aldatro.Common.PresentationModel.ViewModels.DialogViewModelBase
        {
            /// <summary>
            /// All three values start at 1, matching the MinValue of their properties.
            /// </summary>
            private int lowerLimitFactor;
            
            private int upperLimitFactor;
            
            private int deviationThreshold;
            
            /// <summary>
            /// Change flags, one per value; each is set by its setter and is never cleared.
            /// </summary>
            private bool changedLower;
            
            private bool changedUpper;
            
            private bool changedThreshold;
            
            public SetLimitFactorDialogViewModel() : 
                    base("Set Limit Factor")
            {
                lowerLimitFactor = 1;
                upperLimitFactor = 1;
                deviationThreshold = 1;
            }
            
            [global::Aldatro.Common.PresentationModel.ViewModels.PresentablePropertyAttribute("Lower Limit factor (%)", 0, "", IsRequired=true, MinValue=1)]
            public int LowerLimitFactor
            {
                get
                {
                    return lowerLimitFactor;
                }
                set
                {
                    SetPropertyBackingField(ref lowerLimitFactor, value, "LowerLimitFactor");
                    // The flag is set even when the new value equals the old one, so any
                    // assignment counts as a change.
                    changedLower = true;
                    // Re-evaluates the OK command so OnCanOk sees the new flag.
                    UpdateCommands();
                }
            }
            
            [global::Aldatro.Common.PresentationModel.ViewModels.PresentablePropertyAttribute("Upper Limit factor (%)", 1, "", IsRequired=true, MinValue=1)]
            public int UpperLimitFactor
            {
                get
                {
                    return upperLimitFactor;
                }
                set
                {
                    SetPropertyBackingField(ref upperLimitFactor, value, "UpperLimitFactor");
                    changedUpper = true;
                    UpdateCommands();
                }
            }
            
            [global::Aldatro.Common.PresentationModel.ViewModels.PresentablePropertyAttribute("Min. percent of median (%)", 2, "", IsRequired=true, MinValue=1)]
            public int DeviationThreshold
            {
                get
                {
                    return deviationThreshold;
                }
                set
                {
                    SetPropertyBackingField(ref deviationThreshold, value, "DeviationThreshold");
                    changedThreshold = true;
                    UpdateCommands();
                }
            }
            
            /// <summary>
            /// OK is enabled only after all three setters have run. Setting lower and upper but not
            /// the threshold keeps it disabled.
            /// </summary>
            protected override bool OnCanOk()
            {
                return changedUpper && changedLower && changedThreshold;
            }
        }
        
        /// <summary>
        /// Dialog that carries an OxyPlot PlotModel for the view to draw; the caller assigns
        /// PlotModel.
        /// </summary>
        [global::System.ComponentModel.Composition.ExportAttribute()]
        [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.NonShared)]
        public class SignalGraphDialogViewModel : global::Aldatro.Common.PresentationModel.ViewModels.DialogViewModelBase
        {
            public SignalGraphDialogViewModel() : 
                    base("Signal Graph")
            {
            }
            
            public global::OxyPlot.PlotModel PlotModel
            {
                get;
                set;
            }
        }
        
        /// <summary>
        /// Document for an air sensor production test item, made of a control-panel section and a
        /// test section.
        /// </summary>
        [global::System.ComponentModel.Composition.ExportAttribute()]
        [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.NonShared)]
        public class AirSensorProductionTestDocumentViewModel : global::Aldatro.Workbench.Framework.PresentationModel.ViewModels.SectionBasedWorkspaceNodeDocumentViewModelBase<global::Aldatro.Workbench.ProductionTools.Model.AirSensorProductionTestProjectItem>
        {
            public AirSensorProductionTestDocumentViewModel() : 
                    base(null, null, null)
            {
            }
            
            /// <summary>
            /// Base initialization runs first, and the sections are created and added only after
            /// it.
            /// </summary>
            protected override void OnInitialized()
            {
                base.OnInitialized();
                AddSectionViewModels(new global::Aldatro.Workbench.Framework.PresentationModel.ViewModels.ISectionViewModel[]
                {
                    CreateSectionViewModel<AirSensorProductionTestControlPanelSectionViewModel>(),
                    CreateSectionViewModel<AirSensorProductionTestSectionViewModel>()
                });
            }
        }
        
        /// <summary>
        /// Document for a light guide validation test, made of control-panel, axes and results
        /// sections.
        /// </summary>
        [global::System.ComponentModel.Composition.ExportAttribute()]
        [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.NonShared)]
        public class LightGuideValidationTestDocumentViewModel : global::Aldatro.Workbench.Framework.PresentationModel.ViewModels.SectionBasedWorkspaceNodeDocumentViewModelBase<global::Aldatro.Workbench.ProductionTools.Model.LightGuideValidationTestProjectItem>
        {
            public LightGuideValidationTestDocumentViewModel() : 
                    base(null, null, null)
            {
            }
            
            protected override void OnInitialized()
            {
                base.OnInitialized();
                AddSectionViewModels(new global::Aldatro.Workbench.Framework.PresentationModel.ViewModels.ISectionViewModel[]
                {
                    CreateSectionViewModel<LightGuideValidationTestControlPanelSectionViewModel>(),
                    CreateSectionViewModel<LightGuideValidationTestAxesSectionViewModel>(),
                    CreateSectionViewModel<LightGuideValidationTestResultsSectionViewModel>()
                });
            }
        }
        
        /// <summary>
        /// Project node for the "prod" project, whose context menu creates the two kinds of test
        /// item.
        /// </summary>
        [global::Aldatro.Workbench.Framework.PresentationModel.Attributes.ProjectId("prod")]
        [global::Aldatro.Workbench.Framework.PresentationModel.Attributes.ProjectTitle("Production Tools")]
        [global::System.ComponentModel.Composition.ExportAttribute()]
        [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.NonShared)]
        public class ProductionToolsProjectViewModel : global::Aldatro.Workbench.Framework.PresentationModel.ViewModels.ProjectViewModelBase<global::Aldatro.Workbench.ProductionTools.Model.ProductionToolsProject>
        {
            /// <summary>
            /// Adds an "Add" submenu to the top "add" category before the base menu items. The
            /// light-guide entry is asynchronous because it first shows a dialog.
            /// </summary>
            protected override void OnPopulateContextMenu(global::Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu.IContextMenuBuilder contextMenu)
            {
                contextMenu.ForCategory("add", global::Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu.ContextMenuCategoryArea.Top, addCategory =>
                {
                    addCategory.AddMenuItem("Add", subMenu =>
                    {
                        subMenu
                            .AddAsyncMenuItem("New Light Guide Validation Test", OnAddLightGuideValidationTest, null, null)
                            .AddMenuItem("New Air Sensor Production Test", OnAddAirSensorProductionTest, null, null);
                    });
                });
                base.OnPopulateContextMenu(contextMenu);
            }
            
            /// <summary>
            /// Shows the name dialog, and on confirmation creates an "lg-test-item" named after the
            /// entered Name. The using block disposes the dialog view model whether or not an item
            /// was created.
            /// </summary>
            private async global::System.Threading.Tasks.Task OnAddLightGuideValidationTest()
            {
                using (CreateLightGuideValidationTestDialogViewModel dialogViewModel = ViewModelFactory.CreateViewModel<CreateLightGuideValidationTestDialogViewModel>(null))
                {
                    // A false result means the dialog was not confirmed; no item is created.
                    if (!await DialogServices.ShowDialog(dialogViewModel, "Test Settings", true, false, "OK"))
                    {
                        return;
                    }
                    // The id string must match the one registered by
                    // LightGuideValidationTestProjectItemViewModel's Factory.
                    CreateProjectItemAndViewModel("lg-test-item", dialogViewModel.Name, true);
                }
            }
            
            /// <summary>
            /// Creates the item at once with a fixed title; its id string must match
            /// AirSensorProductionTestProjectItemViewModel's Factory.
            /// </summary>
            private void OnAddAirSensorProductionTest()
            {
                CreateProjectItemAndViewModel("air-sensor-production-item", "Air Sensor Production Test", true);
            }
        }
        
        /// <summary>
        /// Tree node for an air sensor production test item; opening it creates an
        /// AirSensorProductionTestDocumentViewModel.
        /// </summary>
        [global::System.ComponentModel.Composition.ExportAttribute()]
        [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.NonShared)]
        public class AirSensorProductionTestProjectItemViewModel : global::Aldatro.Workbench.Framework.PresentationModel.ViewModels.ProjectItemViewModelBase<global::Aldatro.Workbench.ProductionTools.Model.AirSensorProductionTestProjectItem, global::Aldatro.Workbench.ProductionTools.Model.ProductionToolsProject>
        {
            public override global::System.Uri SmallIconUri
            {
                get
                {
                    return CreatePackUri("Assets/Images/prod.small.png");
                }
            }
            
            protected override global::Aldatro.Workbench.Framework.PresentationModel.ViewModels.IDocumentViewModel CreateDocumentViewModel()
            {
                return CreateDocumentViewModel<AirSensorProductionTestDocumentViewModel>();
            }
            
            /// <summary>
            /// Exported under the factory interface so the workbench can find it by the id passed
            /// to base, the same id the project view model uses when creating the item.
            /// </summary>
            [global::System.ComponentModel.Composition.ExportAttribute(typeof(global::Aldatro.Workbench.Framework.PresentationModel.IProjectItemViewModelFactory))]
            private class Factory : global::Aldatro.Workbench.Framework.PresentationModel.ProjectItemViewModelFactoryBase<AirSensorProductionTestProjectItemViewModel>
            {
                public Factory() : 
                        base("air-sensor-production-item", null)
                {
                }
            }
        }
        
        /// <summary>
        /// Tree node for a light guide validation test item; opening it creates a
        /// LightGuideValidationTestDocumentViewModel.
        /// </summary>
        [global::System.ComponentModel.Composition.ExportAttribute()]
        [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.NonShared)]
        public class LightGuideValidationTestProjectItemViewModel : global::Aldatro.Workbench.Framework.PresentationModel.ViewModels.ProjectItemViewModelBase<global::Aldatro.Workbench.ProductionTools.Model.LightGuideValidationTestProjectItem, global::Aldatro.Workbench.ProductionTools.Model.ProductionToolsProject>
        {
            public override global::System.Uri SmallIconUri
            {
                get
                {
                    return CreatePackUri("Assets/Images/lg.small.png");
                }
            }
            
            protected override global::Aldatro.Workbench.Framework.PresentationModel.ViewModels.IDocumentViewModel CreateDocumentViewModel()
            {
                return CreateDocumentViewModel<LightGuideValidationTestDocumentViewModel>();
            }
            
            /// <summary>
            /// Registers this item view model under "lg-test-item", the id used by
            /// OnAddLightGuideValidationTest.
            /// </summary>
            [global::System.ComponentModel.Composition.ExportAttribute(typeof(global::Aldatro.Workbench.Framework.PresentationModel.IProjectItemViewModelFactory))]
            private class Factory : global::Aldatro.Workbench.Framework.PresentationModel.ProjectItemViewModelFactoryBase<LightGuideValidationTestProjectItemViewModel>
            {
                public Factory() : 
                        base("lg-test-item", null)
                {
                }
            }
        }
    }
}
#pragma warning restore 1591
