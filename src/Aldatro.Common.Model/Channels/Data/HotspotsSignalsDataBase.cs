using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Aldatro.Common.Serialization;
using Aldatro.DeviceInterface.Api.Payloads;

namespace Aldatro.Common.Model.Channels.Data
{
    /// <summary>
    /// Hotspot-based signals deserialized data class.
    /// </summary>
    /// <typeparam name="TSample">The type of the t sample.</typeparam>
    /// <seealso cref="Aldatro.Common.Model.Channels.Data.SignalsDataBase" />
    /// <seealso cref="Aldatro.Common.Model.Channels.IHotspotsSignalsData&lt;TSample&gt;" />
    public abstract class HotspotsSignalsDataBase<TSample> : SignalsDataBase, IHotspotsSignalData<TSample>
    {
        /// <summary>
        /// Writes the samples into given <see cref="BinaryWriter"/> serialization.
        /// </summary>
        /// <param name="samples">The samples.</param>
        /// <param name="writer">The writer.</param>
        protected abstract void WriteSamples(TSample[] samples, BinaryWriter writer);

        /// <summary>
        /// Reads the samples.
        /// </summary>
        /// <param name="sampleCount">The sample count.</param>
        /// <param name="reader">The reader.</param>
        /// <returns></returns>
        protected abstract TSample[] ReadSamples(int sampleCount, BinaryReader reader);

        /// <summary>
        /// Initializes a new instance of the <see cref="HotspotsSignalsDataBase{TSample}"/> class.
        /// This constructor is used by deserialization.
        /// </summary>
        protected HotspotsSignalsDataBase() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HotspotsSignalsDataBase{TSample}" /> class.
        /// </summary>
        /// <param name="samples">The samples.</param>
        /// <param name="formatDescriptor">The format descriptor.</param>
        protected HotspotsSignalsDataBase(IEnumerable<TSample> samples, HotspotsSignalsFormatDescriptor formatDescriptor) :
            base(formatDescriptor)
        {
            // Copies the sequence into an array; a null sequence throws.
            Samples = samples.ToArray();
        }

        /// <summary>
        /// Gets the format descriptor.
        /// </summary>
        /// <value>The format descriptor String.</value>
        public new HotspotsSignalsFormatDescriptor FormatDescriptor
        {
            get { return (HotspotsSignalsFormatDescriptor)base.FormatDescriptor; }
        }

        /// <summary>
        /// Gets the signal samples.
        /// </summary>
        /// <value>
        /// The samples.
        /// </value>
        public TSample[] Samples { get; private set; }

        /// <summary>
        /// Returns CSV-formatted title line.
        /// </summary>
        /// <returns></returns>
        public override string ToCsvTitle()
        {
            // Max throws InvalidOperationException when there are no hotspot descriptors. It
            // counts both indices whatever the direction flags are. If the highest index is 5,
            // there are 6 columns.
            var maxSampleIndex =
                FormatDescriptor.HotspotDescriptors.Max(h => Math.Max(h.SignalIndexBack, h.SignalIndexForward));

            // Slots that no enabled direction fills stay null and come out as a bare ";".
            var headers = new string[maxSampleIndex + 1];

            var append = new Action<HotspotDescriptor, int, HotspotPdDirection>((descriptor, index, direction) => {
                // The header is "X.Y.D": coordinates truncated to int, D the first letter of the
                // direction name. X=3.7, Y=1 with Forward gives "3.1.F".
                headers[index] = $"{(int)descriptor.X}.{(int)descriptor.Y}.{direction.ToString().First()}";
            });

            foreach (var descriptor in FormatDescriptor.HotspotDescriptors)
            {
                // PdDirection is tested as flags, so one hotspot can fill two columns. A later
                // descriptor overwrites an earlier one that has the same index.
                if (descriptor.PdDirection.HasFlag(HotspotPdDirection.Forward))
                {
                    append(descriptor, descriptor.SignalIndexForward, HotspotPdDirection.Forward);
                }

                if (descriptor.PdDirection.HasFlag(HotspotPdDirection.Back))
                {
                    append(descriptor, descriptor.SignalIndexBack, HotspotPdDirection.Back);
                }
            }

            var sb = new StringBuilder();
            foreach (var header in headers)
            {
                sb.Append(header + ";");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts this instance to CSV.
        /// </summary>
        /// <returns></returns>
        public override string ToCsv(string timestamp)
        {
            var sb = new StringBuilder();
            sb.Append(timestamp);
            sb.Append(";");

            foreach (var sample in Samples)
            {
                // The invariant culture keeps numeric output identical across machine locales.
                sb.Append(string.Format(CultureInfo.InvariantCulture, "{0}", sample));
                sb.Append(";");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes the content.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void WriteContent(BinaryWriter writer)
        {
            // Layout: Int32 count, then the samples as written by the subclass. ReadContent
            // expects the count first.
            writer.Write(Samples.Length);
            WriteSamples(Samples, writer);
        }

        /// <summary>
        /// Reads the content.
        /// </summary>
        /// <param name="reader">The reader.</param>
        protected override void ReadContent(BinaryReader reader)
        {
            var count = reader.ReadInt32();

            // Negative counts are rejected. On seekable streams the count may not exceed the
            // remaining bytes, which assumes at least one byte per sample: with 10 bytes left, 11
            // is rejected. Non-seekable streams skip this bound.
            if (count < 0 || (reader.BaseStream.CanSeek && count > reader.BaseStream.Length - reader.BaseStream.Position))
            {
                throw new InvalidDataException(string.Format("Invalid sample count {0}.", count));
            }

            Samples = ReadSamples(count, reader);
        }
    }
}
