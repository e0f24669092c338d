/*
 * Presents one FixedLedSummary through read-only pass-through properties. Its export command
 * writes the summary to CSV and then opens Explorer with that file selected.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;


namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    [Export]
    public class FixedLedSummaryViewModel : ComposableViewModelBase<FixedLedSummary>
    {
        public FixedLedSummaryViewModel() : base(null)
        {
            ExportCommand = CreateAsyncCommand(OnExport);
        }


        /// <summary>
        /// A null path from ExportToCsvAsync means no file was produced, so Explorer is not opened.
        /// </summary>
        private async Task OnExport()
        {
            var csvFile = await Model.ExportToCsvAsync();
            if (csvFile == null)
            {
                return;
            }

            // The path is wrapped in quotes so that a path containing spaces stays a single
            // argument to /select.
            var args = @"/select, " + "\"" + csvFile + "\"";
            Process.Start("explorer", args);
        }


        public ICommand ExportCommand { get; }


        /// <summary>
        /// Must run before any property is read, because every property reads Model.
        /// </summary>
        public void Setup(FixedLedSummary summary)
        {
            Model = summary;
        }

        public DateTime Timestamp
        {
            get { return Model.Timestamp; }
        }

        public int SampleCount
        {
            get { return Model.SampleCount; }
        }

        public int LedCount
        {
            get { return Model.LedCount; }
        }

        public int MinValue
        {
            get { return Model.MinValue; }
        }

        public int MaxValue
        {
            get { return Model.MaxValue; }
        }
    }
}
