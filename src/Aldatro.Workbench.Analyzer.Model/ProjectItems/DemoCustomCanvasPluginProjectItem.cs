/*
 * Demonstration canvas plugin. For each signals frame of unsigned 16-bit samples, it computes the
 * mean over all samples of all axes and keeps the lowest and highest mean seen so far. Data of any
 * other type is ignored and not forwarded. Signals data is passed on to Data listeners through the
 * base OnData after the statistics are updated.
 */
using System.ComponentModel.Composition;
using System.Linq;

using Aldatro.Common.Model;
using Aldatro.Workbench.Framework.Model;

namespace Aldatro.Workbench.Analyzer.Model.ProjectItems
{
    [Export]
    public class DemoCustomCanvasPluginProjectItem : CustomCanvasPluginProjectItemBase
    {
        #region ProjectItemFactory: Factory

        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<DemoCustomCanvasPluginProjectItem>
        {
            public Factory()
            : base(DemoCustomCanvasPluginProjectItem.ProjectItemTypeId, DemoCustomCanvasPluginProjectItem.CurrentVersion)
            {
            }
        }

        #endregion


        public const string CurrentVersion = "1.0";
        public const string ProjectItemTypeId = "demo-custom-canvas-plugin";


        public double? MinAverageSignalValue { get; private set; }
        public double? MaxAverageSignalValue { get; private set; }
        public double? AverageSignalValue { get; private set; }


        #region CustomCanvasPluginProjectItemBase Members

        /// <summary>
        /// Min and max start as null, so the first frame sets both to its mean. For example, frame
        /// means of 10, 7 and 12 leave min 7 and max 12, with AverageSignalValue 12.
        /// </summary>
        protected override void OnData(IChannelData data)
        {
            if (!(data is IAxesSignalsData<ushort> signalsData))
            {
                return;
            }

            this.AverageSignalValue = this.CalculateAverageSignalValue(signalsData);

            if (this.MinAverageSignalValue == null || this.MinAverageSignalValue > this.AverageSignalValue)
            {
                this.MinAverageSignalValue = this.AverageSignalValue;
            }

            if (this.MaxAverageSignalValue == null || this.MaxAverageSignalValue < this.AverageSignalValue)
            {
                this.MaxAverageSignalValue = this.AverageSignalValue;
            }

            base.OnData(data);
        }

        #endregion

        #region API

        /// <summary>
        /// Flattens the samples of every axis into one sequence. LINQ Average throws
        /// InvalidOperationException when that sequence is empty.
        /// </summary>
        private double CalculateAverageSignalValue(IAxesSignalsData<ushort> signalsData)
        {
            return signalsData.Axes.SelectMany(a => a.Samples).Average(s => s);
        }

        #endregion
    }
}
