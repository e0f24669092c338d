/*
 * Colour editor for LEDs that are either on or off. The flag becomes white or black, with a
 * one-byte payload of 255 or 0, and can be read back from a selected LED.
 */
using System.Linq;
using System.Windows.Media;

using Aldatro.Workbench.Diagnostics.Model.ProjectItems;


namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    public class OnOffColorEditorViewModel : ColorEditorViewModel
    {
        private bool color;


        public override string Caption
        {
            get { return "On/Off"; }
        }
        public override LightingLedMode Mode
        {
            get { return LightingLedMode.OnOff; }
        }


        public bool Color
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
        

        public override void GetColorAndBytes(out Color color, out byte[] bytes)
        {
            // True gives 255 for all three channels and the payload; false gives 0.
            byte c = (byte)(Color ? 255 : 0);
            color = System.Windows.Media.Color.FromRgb(c, c, c);
            bytes = new[] { c };
        }


        /// <summary>
        /// Reads back from the last selected LED, where any nonzero red counts as on; for example,
        /// red 40 gives true. It bypasses the setter, so OnColorChanged is not fired.
        /// </summary>
        public override void UpdateColorValueFromSelection(LightingLedViewModel[] selectedViewModelsInTimestampOrder)
        {
            color = selectedViewModelsInTimestampOrder.Last().Color.R != 0;
            
            NotifyPropertyChanged("Color");
        }
    }
}
