/*
 * Mirrors a lighting device's LEDs as selectable view models and lets three color editors push
 * colors and a global intensity down to the model. An LED whose selection flips calls back into
 * the section. The section then recomputes the selected set and enables only the editor whose mode
 * is the single mode shared by that set, handing it the matching LEDs in selection order. A color
 * change in an editor is written to the selected LEDs of that editor's mode, both to their view
 * models and through Model.SetLedColors. OnSubscribeToModel must run first, since it creates the
 * editors and LED view models that every later handler relies on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    [Export]
    public class LightingLedsSectionViewModel : DiagnosticsControlPanelDeviceSectionViewModel<LightingControlProjectItem>
    {
        private bool hasValidSelection;
        /// <summary>
        /// Scale factor applied to displayed LED colors and passed to SetLedColors; the default 1
        /// leaves colors unscaled.
        /// </summary>
        private double globalIntensity = 1;

        private readonly ObservableCollection<LightingLedViewModel> ledViewModels = new ObservableCollection<LightingLedViewModel>();
        private ColorEditorViewModel[] colorEditorViewModels;
        /// <summary>
        /// Starts empty, so an editor change before any selection matches no LED and sends nothing
        /// to the model.
        /// </summary>
        private LightingLedViewModel[] selectedLedViewModels = new LightingLedViewModel[0];

        protected LightingLedsSectionViewModel() : base("LEDs")
        {
        }

        public bool HasValidSelection
        {
            get
            {
                return hasValidSelection;
            }
            set
            {
                SetPropertyBackingField(ref hasValidSelection, value, OnGlobalIntensityChanged);
            }
        }

        public double GlobalIntensity
        {
            get
            {
                return globalIntensity;
            }
            set
            {
                SetPropertyBackingField(ref globalIntensity, value, OnGlobalIntensityChanged);
            }
        }

        /// <summary>
        /// Each LED view model subscribes in Setup so it can refresh its intensity-scaled display
        /// color.
        /// </summary>
        public event EventHandler GlobalIntensityChanged;

        /// <summary>
        /// Null until OnSubscribeToModel has run.
        /// </summary>
        public IEnumerable<ColorEditorViewModel> ColorEditorViewModels
        {
            get
            {
                return colorEditorViewModels;
            }
        }

        public IEnumerable<LightingLedViewModel> LedViewModels
        {
            get
            {
                return ledViewModels;
            }
        }

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            // Fresh editor instances on every subscribe; the ColorChanged handlers below are
            // attached only to these instances.
            colorEditorViewModels = new ColorEditorViewModel[]
            {
                new RgbColorEditorViewModel(),
                new MonochromeColorEditorViewModel(),
                new OnOffColorEditorViewModel()
            };
            SetupLeds();

            Model.LedsChanged += OnLedsChanged;

            foreach (var colorEditorViewModel in colorEditorViewModels)
            {
                // Each loop iteration has its own variable, so each handler applies its own
                // editor, and a user edit only reaches the selected LEDs.
                colorEditorViewModel.ColorChanged += (e, args) =>
                {
                    SetLedsFromEditorValue(colorEditorViewModel, true);
                };
                // Initial push: the editor's current value goes to every LED of its mode, selected
                // or not, so view models and device start in agreement.
                SetLedsFromEditorValue(colorEditorViewModel, false);
            }
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.LedsChanged -= OnLedsChanged;

            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// The argument is not used; the selection is rebuilt by scanning all LED view models.
        /// </summary>
        internal void NotifyLedSelectionChanged(LightingLedViewModel lightingLedViewModel)
        {
            selectedLedViewModels = ledViewModels.Where(vm => vm.IsSelected).ToArray();

            var modes = new HashSet<LightingLedMode>(
                selectedLedViewModels
                .GroupBy(vm => vm.Model.Mode)
                .Select(g => g.Key)
            );

            // True only for exactly one distinct mode: no selection gives 0, and a mix of RGB and
            // On/Off LEDs gives 2, both false.
            HasValidSelection = (modes.Count() == 1);

            foreach (var colorEditorViewModel in colorEditorViewModels)
            {
                // With a valid selection, exactly one editor, the one whose Mode equals the shared
                // mode, becomes available.
                colorEditorViewModel.IsAvailable = HasValidSelection && modes.Contains(colorEditorViewModel.Mode);

                if (colorEditorViewModel.IsAvailable)
                {
                    // Sorted oldest to newest by selection time, so the editor can take the most
                    // recently picked LED from the end.
                    var vms = selectedLedViewModels
                        .Where(vm => vm.Model.Mode == colorEditorViewModel.Mode)
                        .OrderBy(vm => vm.SelectionChangedTimestamp);

                    colorEditorViewModel.UpdateColorValueFromSelection(vms.ToArray());
                }
            }
        }

        void OnLedsChanged(object sender, EventArgs eventArgs)
        {
            SetupLeds();
        }

        private void SetupLeds()
        {
            InvokeOnUIThread(() =>
            {
                // Rebuilds the whole list in Model.Leds order, both at subscribe time and whenever
                // the model reports its LED set changed.
                ledViewModels.Clear();

                foreach (var led in Model.Leds)
                {
                    // Setup links the new view model back to this section so its selection changes
                    // reach NotifyLedSelectionChanged.
                    var viewModel = ViewModelFactory.CreateViewModel<LightingLedViewModel>(vm => { vm.Setup(this, led); });
                    ledViewModels.Add(viewModel);
                }
            });
        }

        private void SetLedsFromEditorValue(ColorEditorViewModel colorEditorViewModel, bool onlySelected)
        {
            System.Windows.Media.Color color;
            byte[] bytes;
            colorEditorViewModel.GetColorAndBytes(out color, out bytes);

            ApplyColorValuesToLeds(colorEditorViewModel.Mode, color, bytes, onlySelected);
        }

        private void ApplyColorValuesToLeds(LightingLedMode mode, Color color, byte[] colorBytes, bool onlySelected)
        {
            // ToArray takes a snapshot of the observable collection before filtering.
            IEnumerable<LightingLedViewModel> ledViewModelSequence = onlySelected ? selectedLedViewModels : ledViewModels.ToArray();
            var modeLedViewModels = ledViewModelSequence
                .Where(vm => vm.Model.Mode == mode)
                .ToArray();

            foreach (var vm in modeLedViewModels)
            {
                vm.Color = color;
            }

            var indices = modeLedViewModels
                .Select(vm => vm.Model.Index)
                .ToArray();

            // Skips the model call when no targeted LED has this mode.
            if (modeLedViewModels.Any())
            {
                // Color bytes go out unscaled; the intensity travels as a separate factor.
                Model.SetLedColors(indices, colorBytes, (float)GlobalIntensity);
            }
        }

        private void OnGlobalIntensityChanged()
        {
            GlobalIntensityChanged.Raise(this);

            byte[] bytes = null;
            // The payload width follows the model's mode: three full-scale bytes for RGB, one
            // otherwise, sent with an empty index array.
            if (Model.LightingLedMode == LightingLedMode.Rgb)
            {
                bytes = new byte[] { 255, 255, 255 };
            }
            else
            {
                bytes = new byte[] { 255 };
            }

            Model.SetLedColors(new int[] {}, bytes, (float)GlobalIntensity);
        }
    }

    /// <summary>
    /// NonShared makes each CreateViewModel call return a separate instance, one per LED.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class LightingLedViewModel : ComposableViewModelBase<LightingLed>
    {
        private bool isSelected;
        private System.Windows.Media.Color color;

        protected LightingLedViewModel() : base(null)
        {
        }

        public void Setup(LightingLedsSectionViewModel sectionViewModel, LightingLed led)
        {
            SectionViewModel = sectionViewModel;
            Model = led;

            // Keeps ColorModifiedByGlobalIntensity in step when the section's intensity changes.
            SectionViewModel.GlobalIntensityChanged += (e, args) =>
            {
                NotifyPropertyChanged(nameof(ColorModifiedByGlobalIntensity));
            };
        }

        public LightingLedsSectionViewModel SectionViewModel { get; set; }

        public double X
        {
            get
            {
                return Model.X;
            }
        }

        public double Y
        {
            get
            {
                return Model.Y;
            }
        }

        public string ModeString
        {
            get
            {
                switch (Model.Mode)
                {
                    case LightingLedMode.Rgb:
                        {
                            return "RGB";
                        }

                    case LightingLedMode.Monochrome:
                        {
                            return "Monochrome";
                        }

                    case LightingLedMode.OnOff:
                        {
                            return "On/Off";
                        }
                }

                // Any mode other than the three handled ones throws.
                throw new Exception(string.Format("Unexpected mode: {0}", Model.Mode));
            }
        }

        public string ColorString
        {
            get
            {
                switch (Model.Mode)
                {
                    case LightingLedMode.Rgb:
                        {
                            // For example, (255,128,0) gives "255,128,0"; Monochrome shows R
                            // alone, and On/Off shows "On" for any nonzero R.
                            return string.Format("{0},{1},{2}", Color.R, Color.G, Color.B);
                        }

                    case LightingLedMode.Monochrome:
                        {
                            return Color.R.ToString();
                        }

                    case LightingLedMode.OnOff:
                        {
                            return (Color.R == 0) ? "Off" : "On";
                        }
                }

                throw new Exception(string.Format("Unexpected mode: {0}", Model.Mode));
            }
        }

        public System.Windows.Media.Color Color
        {
            get
            {
                return color;
            }
            set
            {
                SetPropertyBackingField(ref color, value);
                // ColorString and ColorModifiedByGlobalIntensity derive from Color, so every
                // property is re-notified.
                NotifyAllPropertiesChanged();
            }
        }

        public System.Windows.Media.Color ColorModifiedByGlobalIntensity
        {
            get
            {
                // Each channel is multiplied and truncated: R=200 at intensity 0.5 gives 100.
                var gi = SectionViewModel.GlobalIntensity;
                return System.Windows.Media.Color.FromRgb(
                    (byte)(Color.R * gi),
                    (byte)(Color.G * gi),
                    (byte)(Color.B * gi)
                );
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                SetPropertyBackingField(ref isSelected, value, OnIsSelectedChanged);
            }
        }

        public DateTime SelectionChangedTimestamp { get; private set; }

        private void OnIsSelectedChanged()
        {
            // Stamped before notifying the section, which sorts by this value to find the latest
            // selection.
            SelectionChangedTimestamp = DateTime.UtcNow;
            SectionViewModel.NotifyLedSelectionChanged(this);
        }
    }

    /// <summary>
    /// Base for per-mode color editors: Mode ties an editor to one LED mode, and GetColorAndBytes
    /// yields both the display color and the byte payload sent to the model.
    /// </summary>
    public abstract class ColorEditorViewModel : ViewModelBase
    {
        private bool isAvailable;

        public event EventHandler ColorChanged;
        public abstract string Caption { get; }
        public abstract LightingLedMode Mode { get; }

        public bool IsAvailable
        {
            get
            {
                return isAvailable;
            }
            set
            {
                SetPropertyBackingField(ref isAvailable, value);
            }
        }

        protected void OnColorChanged()
        {
            ColorChanged.Raise(this);
        }

        public abstract void GetColorAndBytes(out System.Windows.Media.Color color, out byte[] bytes);
        public abstract void UpdateColorValueFromSelection(LightingLedViewModel[] selectedViewModelsInTimestampOrder);
    }

    public class RgbColorEditorViewModel : ColorEditorViewModel
    {
        System.Windows.Media.Color color;

        public override string Caption
        {
            get
            {
                return "RGB";
            }
        }

        public override LightingLedMode Mode
        {
            get
            {
                return LightingLedMode.Rgb;
            }
        }

        public System.Windows.Media.Color Color
        {
            get
            {
                return color;
            }
            set
            {
                SetPropertyBackingField(ref color, value, OnColorChanged);
            }
        }

        public override void GetColorAndBytes(out System.Windows.Media.Color color,
            out byte[] bytes)
        {
            color = Color;
            // Three bytes in R, G, B order, matching the three-byte RGB payload used for global
            // intensity.
            bytes = new byte[] {Color.R, Color.G, Color.B};
        }

        public override void UpdateColorValueFromSelection(
            LightingLedViewModel[] selectedViewModelsInTimestampOrder)
        {
            // Writes the backing field directly so ColorChanged is not raised, and loading a
            // selection does not push colors back onto the LEDs. Last needs a non-empty array,
            // which the caller ensures by calling only for an available editor.
            color = selectedViewModelsInTimestampOrder.Last().Color;
            NotifyPropertyChanged(nameof(Color));
        }
    }
}
