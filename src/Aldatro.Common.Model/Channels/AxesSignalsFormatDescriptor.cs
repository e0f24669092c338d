using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aldatro.Common.Serialization;


namespace Aldatro.Common.Model.Channels
{
    /// <summary>
    /// Axis signals channel data format descriptor class.
    /// </summary>
    /// <seealso cref="Aldatro.Common.Model.Channels.SignalsFormatDescriptor" />
    [Serialization("1.0", "B7B00067-23C5-41AE-AF26-E15A1F898E77")]
    public class AxesSignalsFormatDescriptor : SignalsFormatDescriptor
    {
        /// <summary>
        /// Gets the empty instance.
        /// </summary>
        public static AxesSignalsFormatDescriptor Empty { get { return new AxesSignalsFormatDescriptor(Enumerable.Empty<SignalsAxisDescriptor>()); } }

        /// <summary>
        /// Gets descriptors for each axis.
        /// </summary>
        /// <value>
        /// The axis descriptors.
        /// </value>
        public SignalsAxisDescriptor[] AxisDescriptors { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesSignalsFormatDescriptor"/> class.
        /// </summary>
        public AxesSignalsFormatDescriptor() { }


        /// <summary>
        /// Initializes a new instance of the <see cref="AxesSignalsFormatDescriptor"/> class.
        /// </summary>
        /// <param name="axisDescriptors">Axis descriptors.</param>
        public AxesSignalsFormatDescriptor(IEnumerable<SignalsAxisDescriptor> axisDescriptors) :
            base(SignalsFormat.Axes)
        {
            // ToArray copies the sequence, so later changes to the source do not alter the
            // descriptor. A null sequence throws here.
            AxisDescriptors = axisDescriptors.ToArray();
        }

        /// <summary>
        /// Writes serialization content to given writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void WriteContent(BinaryWriter writer)
        {
            base.WriteContent(writer);
            // AxisDescriptors must be set, either by the sequence constructor or by ReadContent.
            // After the parameterless constructor alone it is null. Layout after the base content:
            // Int32 count, then Int32 sample count and Int32 precision per axis. Two axes take 4 +
            // 2 * 8 = 20 bytes.
            writer.Write(AxisDescriptors.Length);

            foreach (var item in AxisDescriptors)
            {
                writer.Write(item.SampleCount);
                writer.Write((int)item.Precision);
            }
        }

        /// <summary>
        /// Reads the serialized content from given reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        protected override void ReadContent(BinaryReader reader)
        {
            // Base content comes first, mirroring the order in WriteContent.
            base.ReadContent(reader);

            var list = new List<SignalsAxisDescriptor>();
            var count = reader.ReadInt32();

            // A negative count is rejected and zero yields an empty array. A count larger than the
            // stream holds ends in an end-of-stream exception from the reader.
            if (count < 0)
            {
                throw new InvalidDataException(string.Format("Invalid axis descriptor count {0}.", count));
            }

            while (count-- != 0)
            {
                var number = reader.ReadInt32();
                // The cast is unchecked, so any Int32 becomes a SamplePrecision value.
                var precision = (SamplePrecision)reader.ReadInt32();
                list.Add(new SignalsAxisDescriptor(number, precision));
            }

            AxisDescriptors = list.ToArray();
        }

        /// <summary>
        /// Internal implementation of <see cref="Equals(object)"/>.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        protected override bool Equals(ChannelDataFormatDescriptor other)
        {
            // The base comparison runs first. The axis descriptors are then compared element by
            // element, so the same axes in a different order are not equal.
            if (!base.Equals(other)) { return false; }
            {
                var that = other as AxesSignalsFormatDescriptor;

                if (that == null) { return false; }

                if (AxisDescriptors.Length != that.AxisDescriptors.Length)
                {
                    return false;
                }

                for (var i = 0; i < AxisDescriptors.Length; i++)
                {
                    if (!AxisDescriptors[i].Equals(that.AxisDescriptors[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
