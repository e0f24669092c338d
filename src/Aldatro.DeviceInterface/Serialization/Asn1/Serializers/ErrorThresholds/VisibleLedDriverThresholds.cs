/*
 * Converts the thresholds for one visible LED driver between TLV form and
 * VisibleLedDriverThresholdsData. Tag 0 is the driver identifier, a primitive integer. Tags 1 and
 * 2 hold the open and short thresholds, each a constructed TLV handled by Thresholds. It has the
 * same shape as AsicThresholds, with two groups instead of four.
 */
using System.Collections.Generic;

using Aldatro.DeviceInterface.Message.ErrorThresholds;

namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorThresholds
{
    internal class VisibleLedDriverThresholds
    {
        internal static VisibleLedDriverThresholdsData Deserialize(Tlv childTlv)
        {
            // Non-context children and unknown tags are ignored, and a repeated tag overwrites the
            // earlier value.
            var result = new VisibleLedDriverThresholdsData();

            foreach (var child in childTlv.Children)
            {
                if (child.Identifier.Class != Class.Context)
                {
                    continue;
                }

                switch (child.Identifier.Tag)
                {
                    case 0:
                        result.VisibleLedDriverIdentifier = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                    case 1:
                        result.VisibleLedOpenThresholds = Thresholds.Deserialize(child);
                        break;
                    case 2:
                        result.VisibleLedShortThresholds = Thresholds.Deserialize(child);
                        break;
                }
            }

            return result;
        }

        internal static IEnumerable<Tlv> Serialize(VisibleLedDriverThresholdsData visibleLedDriverThresholds)
        {
            var tlvs = new List<Tlv>();

            // The identifier is always written, even when it is zero, and is marked primitive
            // because the identifier default is constructed.
            tlvs.Add(new Tlv(new TlvIdentifier(Class.Context, 0, false),
                             Tlv.SerializeInt(visibleLedDriverThresholds.VisibleLedDriverIdentifier)));

            // A null group is omitted, so the output holds one to three TLVs in tag order.
            if (visibleLedDriverThresholds.VisibleLedOpenThresholds != null)
            {
                tlvs.Add(new Tlv(
                             new TlvIdentifier(Class.Context, 1),
                             Thresholds.Serialize(visibleLedDriverThresholds.VisibleLedOpenThresholds)));
            }

            if (visibleLedDriverThresholds.VisibleLedShortThresholds != null)
            {
                tlvs.Add(new Tlv(
                             new TlvIdentifier(Class.Context, 2),
                             Thresholds.Serialize(visibleLedDriverThresholds.VisibleLedShortThresholds)));
            }

            return tlvs;
        }
    }
}
