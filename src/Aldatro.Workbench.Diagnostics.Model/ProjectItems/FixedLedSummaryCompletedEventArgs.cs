/*
 * Carries a finished fixed-LED summary to the handlers of a completion event.
 */
using System;

namespace Aldatro.Workbench.Diagnostics.Model.ProjectItems
{
    public class FixedLedSummaryCompletedEventArgs : EventArgs
    {
        public FixedLedSummaryCompletedEventArgs(FixedLedSummary summary)
        {
            Summary = summary;
        }

        public FixedLedSummary Summary { get; }
    }
}
