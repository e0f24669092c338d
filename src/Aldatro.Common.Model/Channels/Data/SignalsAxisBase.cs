using System.IO;
using System.Linq;

namespace Aldatro.Common.Model.Channels.Data
{
    /// <summary>
    /// Signal content axis class.
    /// </summary>
    /// <typeparam name="TSample">The type of the sample.</typeparam>
    public abstract class SignalsAxisBase<TSample> : ISignalsAxis<TSample>
    {
        /// <summary>
        /// Writes the samples into given <see cref="BinaryWriter"/> serialization.
        /// </summary>
        /// <param name="samples">The samples.</param>
        /// <param name="writer">The writer.</param>
        protected abstract void WriteSamples(TSample[] samples, BinaryWriter writer);

        /// <summary>
        /// Creates and reads the samples from givens reader.
        /// </summary>
        /// <param name="sampleCount">The sample count.</param>
        /// <param name="reader">The reader.</param>
        /// <returns></returns>
        protected abstract TSample[] ReadSamples(int sampleCount, BinaryReader reader);

        /// <summary>
        /// Constructor used by serialization.
        /// </summary>
        protected SignalsAxisBase() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignalsAxisBase{TSample}"/> class.
        /// </summary>
        /// <param name="samples">The samples.</param>
        protected SignalsAxisBase(System.Collections.Generic.IEnumerable<TSample> samples)
        {
            // Copies the sequence; a null sequence throws. After the parameterless constructor,
            // Samples stays null until ReadContent runs.
            Samples = samples.ToArray();
        }

        /// <summary>
        /// Gets the samples.
        /// </summary>
        /// <value>
        /// The samples.
        /// </value>
        public TSample[] Samples { get; private set; }

        /// <summary>
        /// Writes the content.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public virtual void WriteContent(BinaryWriter writer)
        {
            // Layout: Int32 sample count, then the samples in the subclass encoding. The reader
            // relies on the count coming first.
            writer.Write(Samples.Length);
            WriteSamples(Samples, writer);
        }

        /// <summary>
        /// Reads the content.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public virtual void ReadContent(BinaryReader reader)
        {
            var count = reader.ReadInt32();

            // A negative count is rejected. On a seekable stream the count is capped by the
            // remaining bytes: at Position 100 of Length 104, at most 4 samples pass.
            if (count < 0 || (reader.BaseStream.CanSeek && count > reader.BaseStream.Length - reader.BaseStream.Position))
            {
                throw new InvalidDataException(string.Format("Invalid sample count {0}.", count));
            }

            Samples = ReadSamples(count, reader);
        }
    }
}
