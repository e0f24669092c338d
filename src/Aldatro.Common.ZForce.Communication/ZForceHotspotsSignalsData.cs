/*
 * Serializes hotspot signal samples as 16-bit unsigned values. The base class hands the sample
 * array to WriteSamples and asks ReadSamples for a given number of samples. Both pass straight
 * through to the internal static Write and Read, which other classes of the assembly can also
 * call. The parameterless constructor lets the serializer create an instance before reading its
 * content into it.
 */
using Aldatro.Common.Serialization;

namespace Aldatro.Common.ZForce.Communication
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Model.Channels;
    using Model.Channels.Data;

    [Serialization("1.0", "E41862EE-87C9-4616-A17D-DD3DC3905163")]
    public class ZForceHotspotsSignalsData : HotspotsSignalsDataBase<ushort>
    {
        public ZForceHotspotsSignalsData()
        {
        }

        public ZForceHotspotsSignalsData(IEnumerable<ushort> samples, HotspotsSignalsFormatDescriptor formatDescriptor)
            : base(samples, formatDescriptor)
        {
        }

        /// <summary>The samples in CSV, without the timestamp field that <see cref="HotspotsSignalsDataBase{TSample}.ToCsv(string)"/> starts with.</summary>
        public string ToCsv()
        {
            // Each sample gets its own trailing separator, so samples 3 and 7 give "3;7;", and no
            // samples give an empty string.
            return string.Concat(Samples.Select(sample => sample + ";"));
        }

        protected override void WriteSamples(ushort[] samples, BinaryWriter writer)
        {
            Write(samples, writer);
        }

        protected override ushort[] ReadSamples(int sampleCount, BinaryReader reader)
        {
            return Read(sampleCount, reader);
        }

        // the samples as 16-bit values, as the axes of ZForceAxesSignalsData write them too
        internal static void Write(ushort[] samples, BinaryWriter writer)
        {
            foreach (var sample in samples)
            {
                writer.Write(sample);
            }
        }

        /// <summary>
        /// Reads exactly sampleCount two-byte values, in the order Write wrote them. Neither method
        /// stores the count, so the caller must supply it. A stream that ends early makes
        /// ReadUInt16 throw.
        /// </summary>
        internal static ushort[] Read(int sampleCount, BinaryReader reader)
        {
            var samples = new ushort[sampleCount];
            for (var i = 0; i < sampleCount; i++)
            {
                samples[i] = reader.ReadUInt16();
            }

            return samples;
        }
    }
}
