/*
 * Builds a VisibleLedDriverInformationData object from a constructed TLV. It reads context tag 0
 * as the index, tag 1 as the list of visible LEDs and tag 2 as the offline flags.
 */
namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorInformation
{
    using Aldatro.DeviceInterface.Message.ErrorInformation;

    internal class VisibleLedDriverInformation
    {
        internal static VisibleLedDriverInformationData Deserialize(Tlv childTlv)
        {
            var visibleLedDriverInformationData = new VisibleLedDriverInformationData();

            // Children may come in any order. A repeated tag overwrites the value set earlier.
            foreach (var child in childTlv.Children)
            {
                // Non-context children and unknown tags are skipped.
                if (child.Identifier.Class == Class.Context)
                {
                    switch (child.Identifier.Tag)
                    {
                        case 0: // Index
                            // The index is read only from a primitive TLV. Otherwise it keeps its
                            // default of 0.
                            if (!child.Identifier.IsConstructed)
                            {
                                visibleLedDriverInformationData.Index = Tlv.DeserializeInt(child.PrimitiveData);
                            }

                            break;
                        case 1: // VisibleLeds
                            // The LED list must be constructed, and
                            // DiodeComponentInformation.Deserialize turns it into the array.
                            if (child.Identifier.IsConstructed)
                            {
                                visibleLedDriverInformationData.VisibleLeds = DiodeComponentInformation.Deserialize(child);
                            }

                            break;
                        case 2: // Offline
                            // The offline flags must be primitive bits, since ErrorFlags reads the
                            // first two bits.
                            if (!child.Identifier.IsConstructed)
                            {
                                visibleLedDriverInformationData.Offline = ErrorFlags.Deserialize(child);
                            }

                            break;
                    }
                }
            }

            // It is ok to have an empty VisibleLedDriverInformationData
            return visibleLedDriverInformationData;
        }
    }
}
