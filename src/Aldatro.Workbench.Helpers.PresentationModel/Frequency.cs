/*
 * Holds the nullable Finger and Idle values for a frequency message. Each setter notifies so the
 * section view model rebuilds the message, and unset values are passed on as null.
 */
using Aldatro.Common.PresentationModel;

namespace Aldatro.Workbench.Helpers.PresentationModel
{
    public class Frequency : Data
    {
        private int? finger;
        private int? idle;

        public int? Finger
        {
            get { return finger; }
            set 
            { 
                finger = value;
                NotifyPropertyChanged();
            }
        }

        public int? Idle
        {
            get { return idle; }
            set 
            { 
                idle = value;
                NotifyPropertyChanged();
            }
        }



    }
}
