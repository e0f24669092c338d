/*
 * Holds the chosen OperationModes value for an operation mode message, plus a fresh list of every
 * OperationModes value on each read. The section view model rebuilds the message whenever OpMode
 * changes.
 */
using Aldatro.Common.PresentationModel;
using static Aldatro.Workbench.Helpers.Model.MessageGeneratorProjectItem;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aldatro.Workbench.Helpers.PresentationModel
{
    public class OperationMode : Data
    {
        private OperationModes opMode;
        public List<OperationModes> OperationModeValues => Enum.GetValues(typeof(OperationModes)).Cast<OperationModes>().ToList();

        public OperationModes OpMode
        {
            get { return opMode; }
            set 
            { 
                opMode = value;
                NotifyPropertyChanged();
            }
        }

    }
}
