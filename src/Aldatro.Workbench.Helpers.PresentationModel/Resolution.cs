/*
 * Holds three nullable values, X, Y and Z, each null until set. It is a Data object whose setters
 * all call NotifyPropertyChanged, like the other message input types.
 */
using Aldatro.Common.PresentationModel;

namespace Aldatro.Workbench.Helpers.PresentationModel
{
    public class Resolution : Data
    {
        private int? x;
        private int? y;
        private int? z;

        public int? X
        {
            get { return x; }
            set 
            { 
                x = value;
                NotifyPropertyChanged();
            }
        }

        public int? Y
        {
            get { return y; }
            set 
            { 
                y = value;
                NotifyPropertyChanged();
            }
        }

        public int? Z
        {
            get { return z; }
            set 
            { 
                z = value;
                NotifyPropertyChanged();
            }
        }
    }
}
