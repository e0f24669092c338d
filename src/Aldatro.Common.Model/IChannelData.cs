using Aldatro.Common.Model.Channels;
using Aldatro.Common.Serialization;

namespace Aldatro.Common.Model
{
    public interface IChannelData : ISerializable
    {
        /// <summary>
        /// There is no setter here; changing the descriptor goes through the separate
        /// IChannelDataInteralOperations.SetFormatDescriptor, while IChannel reports changes
        /// through DataFormatDescriptorChanged.
        /// </summary>
        ChannelDataFormatDescriptor FormatDescriptor {get;}

        /// <summary>Builds a CSV representation of the data sample.</summary>
        /// <param name="timestamp">Value to insert in the 1st field.</param>
        /// <returns>Data converted to CSV.
        /// The 1st field in the CSV <c>timestamp</c> holds the value from the argument.</returns>
        string ToCsv(string timestamp);

        /// <summary>Returns CSV headings matching format produced by <c>ToCsv()</c>.</summary>
        /// <returns>Space-separated text.</returns>
        string ToCsvTitle();
    }
}
