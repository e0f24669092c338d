/*
 * Colour editor for monochrome LEDs. An intensity value becomes one grey colour and a one-byte
 * payload, and it can be read back from a selected LED's red channel.
 */
using System.Linq;
using System.Windows.Media;

using Aldatro.Workbench.Diagnostics.Model.ProjectItems;


namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    public class MonochromeColorEditorViewModel : ColorEditorViewModel
    {
        private int color;


        public override string Caption
        {
            get { return "Monochrome"; }
        }
        public override LightingLedMode Mode
        {
            get { return LightingLedMode.Monochrome; }
        }


        public int Color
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


        /// <summary>
        /// The same byte c is used for R, G and B and as the payload. For example, Color 128 gives
        /// grey (128,128,128) and bytes {128}.
        /// </summary>
        public override void GetColorAndBytes(out Color color, out byte[] bytes)
        {
            byte c = (byte)Color;
            color = System.Windows.Media.Color.FromRgb(c, c, c);
            bytes = new []{ c };
        }


        /// <summary>
        /// Takes the red channel of the last, newest selected LED and needs at least one selection.
        /// It writes the field directly, so OnColorChanged is not called, and raises the property
        /// change itself.
        /// </summary>
        public override void UpdateColorValueFromSelection(LightingLedViewModel[] selectedViewModelsInTimestampOrder)
        {
            color = selectedViewModelsInTimestampOrder.Last().Color.R;

            NotifyPropertyChanged("Color");
        }
    }
}
