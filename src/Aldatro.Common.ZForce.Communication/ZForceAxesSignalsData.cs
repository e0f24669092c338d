using Aldatro.Common.Serialization;

namespace Aldatro.Common.ZForce.Communication
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Model.Channels;
    using Model.Channels.Data;

    /// <summary>
    /// The signals of a zForce core device by axis: its PD signals or its LED levels.
    /// </summary>
    [Serialization("1.0", "5D0C8E61-3B7A-4F0E-9C2D-7A4B1E6F2C90")]
    public class ZForceAxesSignalsData : AxesSignalsDataBase<ushort, ZForceAxesSignalsData.Axis>
    {
        public ZForceAxesSignalsData()
        {
        }

        /// <summary>
        /// One Axis is made per array, in the order of the arrays.
        /// </summary>
        public ZForceAxesSignalsData(IEnumerable<ushort[]> axes, AxesSignalsFormatDescriptor formatDescriptor)
            : base(axes.Select(samples => new Axis(samples)), formatDescriptor)
        {
        }

        /// <summary>A column per sample, named by its axis and its place on the axis.</summary>
        public override string ToCsvTitle()
        {
            var title = new StringBuilder();
            for (var axis = 0; axis < Axes.Length; axis++)
            {
                for (var sample = 0; sample < Axes[axis].Samples.Length; sample++)
                {
                    // Two axes of three samples each give "0.0;0.1;0.2;1.0;1.1;1.2;", where every
                    // title ends in ';'.
                    title.Append(axis + "." + sample + ";");
                }
            }

            return title.ToString();
        }

        protected override Axis CreateAxis()
        {
            return new Axis();
        }

        public class Axis : SignalsAxisBase<ushort>
        {
            public Axis()
            {
            }

            public Axis(IEnumerable<ushort> samples)
                : base(samples)
            {
            }

            protected override void WriteSamples(ushort[] samples, BinaryWriter writer)
            {
                // The samples are written and read just as ZForceHotspotsSignalsData does, so both
                // data types share one binary sample format.
                ZForceHotspotsSignalsData.Write(samples, writer);
            }

            protected override ushort[] ReadSamples(int sampleCount, BinaryReader reader)
            {
                return ZForceHotspotsSignalsData.Read(sampleCount, reader);
            }
        }
    }
}
