using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aldatro.Common.Serialization;

namespace Aldatro.Common.Model.Channels.Data
{
    /// <summary>
    /// Axes-based signals deserialized data class.
    /// </summary>
    /// <typeparam name="TSample">The type of the sample.</typeparam>
    /// <typeparam name="TAxis">The type of the axis.</typeparam>
    /// <seealso cref="Aldatro.Common.Model.Channels.Data.SignalsDataBase" />
    public abstract class AxesSignalsDataBase<TSample, TAxis> : SignalsDataBase, IAxesSignalsData<TSample>
        where TAxis : SignalsAxisBase<TSample>
    {
        /// <summary>
        /// Creates the axis.
        /// </summary>
        /// <returns></returns>
        protected abstract TAxis CreateAxis();

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesSignalsDataBase{TSample, TAxis}"/> class.
        /// This constructor is used by deserialization.
        /// </summary>
        protected AxesSignalsDataBase() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesSignalsDataBase{TSample, TAxis}" /> class.
        /// </summary>
        /// <param name="axes">The axes.</param>
        /// <param name="formatDescriptor">The format descriptor.</param>
        protected AxesSignalsDataBase(IEnumerable<TAxis> axes, AxesSignalsFormatDescriptor formatDescriptor) : base(formatDescriptor)
        {
            // Copies the sequence into an array; a null sequence throws.
            Axes = axes.ToArray();
        }

        /// <summary>
        /// Gets the format descriptor.
        /// </summary>
        /// <value>
        /// The format descriptor.
        /// </value>
        public new AxesSignalsFormatDescriptor FormatDescriptor
        {
            // The cast throws InvalidCastException if the stored descriptor is of another type,
            // and returns null if none is set.
            get { return (AxesSignalsFormatDescriptor)base.FormatDescriptor; }
        }

        /// <summary>
        /// Gets the axes.
        /// </summary>
        /// <value>
        /// The axes.
        /// </value>
        public TAxis[] Axes { get; private set; }

        /// <summary>
        /// Converts this instance to CSV.
        /// </summary>
        /// <returns></returns>
        public override string ToCsv(string timestamp)
        {
            // The timestamp comes first, then every sample of every axis, flattened in axis order,
            // each followed by ';'. For timestamp "t" and axes [1,2],[3] the result is "t;1;2;3;".
            // Samples are formatted with the current culture.
            var sb = new StringBuilder();
            sb.Append(timestamp);
            sb.Append(";");

            foreach (var axis in Axes)
            {
                foreach (var sample in axis.Samples)
                {
                    var str = sample.ToString();
                    sb.Append(str);
                    sb.Append(";");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes the content.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void WriteContent(BinaryWriter writer)
        {
            // Layout: Int32 axis count, then each axis's own content. The format descriptor is not
            // part of this stream.
            writer.Write(Axes.Length);
            foreach (var axis in Axes)
            {
                axis.WriteContent(writer);
            }
        }

        /// <summary>
        /// Reads the content.
        /// </summary>
        /// <param name="reader">The reader.</param>
        protected override void ReadContent(BinaryReader reader)
        {
            var axesCount = reader.ReadInt32();

            // A negative count is rejected; each axis validates its own sample count.
            if (axesCount < 0)
            {
                throw new InvalidDataException(string.Format("Invalid axes count {0}.", axesCount));
            }

            var axes = new List<TAxis>();

            while (axesCount-- != 0)
            {
                // CreateAxis must return a new instance on every call, because each one is filled
                // and kept.
                var axis = CreateAxis();
                axis.ReadContent(reader);
                axes.Add(axis);
            }

            Axes = axes.ToArray();
        }

        /// <summary>
        /// Implementation of <see cref="IAxesSignalsData{TSample}.Axes"/> explicit cast.
        /// </summary>
        ISignalsAxis<TSample>[] IAxesSignalsData<TSample>.Axes
        {
            get
            {
                // Array covariance returns the same array rather than a copy. Storing a different
                // ISignalsAxis implementation into it throws ArrayTypeMismatchException.
                ISignalsAxis<TSample>[] axes = Axes;
                return axes;
            }
        }
    }
}
