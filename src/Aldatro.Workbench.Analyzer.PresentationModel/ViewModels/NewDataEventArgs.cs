/*
 * Event arguments carrying a batch of canvas item view models; the sequence reference is stored as
 * passed, without enumerating it.
 */
using System;
using System.Collections.Generic;


namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public class NewDataEventArgs : EventArgs
    {
        public NewDataEventArgs(IEnumerable<CanvasItemViewModel> items)
        {
            CanvasItems = items;
        }

        public IEnumerable<CanvasItemViewModel> CanvasItems { get; }
    }
}
