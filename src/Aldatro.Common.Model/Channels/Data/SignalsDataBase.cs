using Aldatro.Common.Model.Channels;
using Aldatro.Common.Serialization;

namespace Aldatro.Common.Model.Channels.Data
{
    /// <summary>
    /// Signals deserialized data base class.
    /// </summary>
    /// <seealso cref="Aldatro.Common.Model.Channels.Data.ChannelDataBase" />
    /// <seealso cref="Aldatro.Common.Model.Channels.Data.ISignalsData" />
    public abstract class SignalsDataBase : ChannelDataBase, ISignalsData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SignalsDataBase"/> class.
        /// </summary>
        protected SignalsDataBase() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignalsDataBase" /> class.
        /// </summary>
        /// <param name="formatDescriptor">The format descriptor.</param>
        protected SignalsDataBase(SignalsFormatDescriptor formatDescriptor) : base(formatDescriptor) { }

        /// <summary>
        /// Gets the format descriptor.
        /// </summary>
        /// <value>The format descriptor.</value>
        public new SignalsFormatDescriptor FormatDescriptor { get { return (SignalsFormatDescriptor)base.FormatDescriptor; } }
    }
}
