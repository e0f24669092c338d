/*
 * Holds the inputs for an Enable message: the chosen EnableMessage value, an optional sample
 * count, and a list of every EnableMessage value. The section view model sends Samples only when
 * Enable is chosen, using 0 when it is unset.
 */
using Aldatro.Common.PresentationModel;
using static Aldatro.Workbench.Helpers.Model.MessageGeneratorProjectItem;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aldatro.Workbench.Helpers.PresentationModel
{
    public class Enable : Data
    {
        private EnableMessage selectedEnable;
        private int? samples;

        public List<EnableMessage> EnableValues => Enum.GetValues(typeof(EnableMessage)).Cast<EnableMessage>().ToList();

        public EnableMessage SelectedEnable
        {
            get { return selectedEnable; }
            set 
            { 
                selectedEnable = value;
                NotifyPropertyChanged();
            }
        }

        public int? Samples
        {
            get { return samples; }
            set 
            { 
                samples = value;
                NotifyPropertyChanged();
            }
        }
    }
}
