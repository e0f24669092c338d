/*
 * Decodes a visible LED driver error entry from TLV form into VisibleLedDriverErrorEntryData; this
 * type has no serializer. Context tags 0 and 1 are integers, the entry index and the LED channel
 * index, and tags 2 to 4 are booleans. Children of other classes and unknown tags are skipped, and
 * a repeated tag overwrites the earlier value.
 */
using Aldatro.DeviceInterface.Message.ErrorNotifications;

namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorNotifications
{
    internal class VisibleLedDriverErrorEntry
    {
        internal static VisibleLedDriverErrorEntryData Deserialize(Tlv childTlv)
        {
            var result = new VisibleLedDriverErrorEntryData();
            foreach (var child in childTlv.Children)
            {
                if (child.Identifier.Class != Class.Context)
                {
                    continue;
                }

                switch (child.Identifier.Tag)
                {
                    case 0:
                        result.Index = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                    case 1:
                        result.LedChannelIndex = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                    case 2:
                        // Only a first content byte of 0xFF reads as true. The child must have at
                        // least one byte.
                        result.Open = Tlv.DeserializeBool(child.PrimitiveData);
                        break;
                    case 3:
                        result.Short = Tlv.DeserializeBool(child.PrimitiveData);
                        break;
                    case 4:
                        result.Offline = Tlv.DeserializeBool(child.PrimitiveData);
                        break;
                }
            }

            return result;
        }
    }
}
