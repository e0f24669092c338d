/*
 * Decodes an error entry that holds a system test entry, an ASIC entry or a visible LED driver
 * entry, chosen by context tag 0, 1 or 2, into ErrorEntryData. Serialize writes back only the ASIC
 * part.
 */
using System.Collections.Generic;
using System.Linq;

using Aldatro.DeviceInterface.Message.ErrorNotifications;
using Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorInformation;

namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorNotifications
{
    internal class ErrorEntry
    {
        internal static ErrorEntryData Deserialize(Tlv childTlv)
        {
            var result = new ErrorEntryData();
            foreach (var child in childTlv.Children)
            {
                if (child.Identifier.Class != Class.Context)
                {
                    continue;
                }

                switch (child.Identifier.Tag)
                {
                    case 0:
                        // The system test entry is wrapped one level deeper, so only the first
                        // child of the tag 0 TLV is decoded; First throws if that TLV has no
                        // children.
                        result.SystemTest = SystemErrorInformation.Deserialize(child.Children.First());
                        break;
                    case 1:
                        result.Asic = AsicErrorEntry.Deserialize(child);
                        break;
                    case 2:
                        result.VisibleLedDriver = VisibleLedDriverErrorEntry.Deserialize(child);
                        break;
                }
            }

            return result;
        }

        // the ASIC entry; system test and visible LED driver entries are left out
        internal static IEnumerable<Tlv> Serialize(ErrorEntryData data)
        {
            // The leading null takes the first position so that the ASIC entry lands second,
            // matching tag 1 in Deserialize. A null Asic is passed as null rather than serialized.
            return DeviceSetData.Fields(null, data.Asic == null ? null : AsicErrorEntry.Serialize(data.Asic));
        }
    }
}
